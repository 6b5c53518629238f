/*
 * Plain record linking a file extension to a program identifier, a description and an executable
 * path.
 */
namespace Garnelix
{
    public class FileAssociation
    {
        public string Extension { get; set; }
        public string ProgId { get; set; }
        public string FileTypeDescription { get; set; }
        public string ExecutableFilePath { get; set; }
    }
}

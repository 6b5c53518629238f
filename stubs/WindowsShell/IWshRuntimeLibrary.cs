/*
 * Stand-in for the Windows Script Host shortcut object (COM "Windows Script Host Object Model",
 * interop namespace IWshRuntimeLibrary): WshShell.CreateShortcut gives an IWshShortcut whose
 * fields the caller sets and whose Save writes them to the shortcut path, in the plain format of
 * ShortcutFile.cs that the Shell32 stand-in reads back.
 */
using System;
using WindowsShell;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// The shortcut at pathLink. An existing shortcut there is opened with its fields; otherwise
        /// the fields start empty with a normal window (1). Nothing is written until Save.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink, ShortcutFile.Load(pathLink) ?? new ShortcutFile());
        }
    }

    internal sealed class WshShortcut : IWshShortcut
    {
        private readonly string fullName;
        private readonly ShortcutFile file;

        public WshShortcut(string fullName, ShortcutFile file)
        {
            this.fullName = fullName;
            this.file = file;
        }

        public string Description { get { return file.Description; } set { file.Description = value; } }
        public string TargetPath { get { return file.TargetPath; } set { file.TargetPath = value; } }
        public string Arguments { get { return file.Arguments; } set { file.Arguments = value; } }
        public string IconLocation { get { return file.IconLocation; } set { file.IconLocation = value; } }
        public string WorkingDirectory { get { return file.WorkingDirectory; } set { file.WorkingDirectory = value; } }
        public int WindowStyle { get { return file.WindowStyle; } set { file.WindowStyle = value; } }

        /// <summary>Writes the shortcut; its folder must exist.</summary>
        public void Save()
        {
            file.Save(fullName);
        }
    }
}

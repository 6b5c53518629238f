/*
 * Stand-in for the Windows shell objects (COM "Microsoft Shell Controls and Automation", interop
 * namespace Shell32) over the file system: Shell.NameSpace opens a folder, Folder.Items lists it,
 * a FolderItem tells whether it is a shortcut and gives its ShellLinkObject, read from the plain
 * format of ShortcutFile.cs that the IWshRuntimeLibrary stand-in writes. Folder2.Self is the
 * folder's own item, whose Name can be read and set (a rename on disk).
 */
using System;
using System.IO;
using WindowsShell;

namespace Shell32
{
    public class Shell
    {
        /// <summary>
        /// The folder at the path vDir, or null when no such folder exists (as with the shell).
        /// The folder is also a Folder2, so callers may cast it to reach Self.
        /// </summary>
        public Folder NameSpace(object vDir)
        {
            string path = vDir as string;
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return null;
            return new Folder2(path);
        }
    }

    public class Folder
    {
        internal readonly string path;

        internal Folder(string path)
        {
            this.path = path;
        }

        public FolderItems Items()
        {
            return new FolderItems(path);
        }
    }

    public class Folder2 : Folder
    {
        internal Folder2(string path) : base(path) { }

        /// <summary>The folder's own item.</summary>
        public FolderItem Self
        {
            get { return new FolderItem(path); }
        }
    }

    public class FolderItems
    {
        private readonly string folder;

        internal FolderItems(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The item with the file name index (a shortcut is named with its .lnk), or null when the
        /// folder holds none.
        /// </summary>
        public FolderItem Item(object index)
        {
            string name = index as string;
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
            string path = Path.Combine(folder, name);
            return File.Exists(path) || Directory.Exists(path) ? new FolderItem(path) : null;
        }
    }

    public class FolderItem
    {
        private string path;

        internal FolderItem(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The name the shell shows: a shortcut's name without its .lnk, any other item's file or
        /// folder name. Setting it renames the item in its folder (a shortcut keeps its .lnk).
        /// </summary>
        public string Name
        {
            get
            {
                string name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
                return IsLink ? Path.GetFileNameWithoutExtension(name) : name;
            }
            set
            {
                string trimmed = path.TrimEnd(Path.DirectorySeparatorChar);
                string parent = Path.GetDirectoryName(trimmed);
                if (string.IsNullOrEmpty(parent)) throw new IOException("The root folder " + path + " cannot be renamed.");
                string target = Path.Combine(parent, IsLink ? value + Path.GetExtension(trimmed) : value);
                if (Directory.Exists(trimmed)) Directory.Move(trimmed, target);
                else File.Move(trimmed, target);
                path = target;
            }
        }

        /// <summary>True when the item is a shortcut file.</summary>
        public bool IsLink
        {
            get { return ShortcutFile.IsShortcut(path); }
        }

        /// <summary>The shortcut's link object, or null when the item is not a shortcut.</summary>
        public object GetLink
        {
            get
            {
                ShortcutFile shortcut = ShortcutFile.Load(path);
                return shortcut == null ? null : new ShellLinkObject(shortcut);
            }
        }
    }

    public class ShellLinkObject
    {
        private readonly ShortcutFile shortcut;

        internal ShellLinkObject(ShortcutFile shortcut)
        {
            this.shortcut = shortcut;
        }

        public string Description { get { return shortcut.Description; } }
        public string Path { get { return shortcut.TargetPath; } }
        public string WorkingDirectory { get { return shortcut.WorkingDirectory; } }
        public string Arguments { get { return shortcut.Arguments; } }
    }
}

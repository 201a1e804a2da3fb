// Stand-in for NiceIO's NPath, written from the game's calls, not the original source:
// an immutable file-system path with the file and folder operations the game uses, done with System.IO.
using System;
using System.IO;
using System.Linq;

namespace NiceIO
{
    public class NPath
    {
        private readonly string path;

        public NPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            this.path = path;
        }

        public static implicit operator string(NPath path)
        {
            return path == null ? null : path.path;
        }

        public override string ToString()
        {
            return path;
        }

        public string FileName
        {
            get { return Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)); }
        }

        public string FileNameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension(FileName); }
        }

        public NPath Combine(string append)
        {
            return new NPath(Path.Combine(path, append));
        }

        public bool FileExists()
        {
            return File.Exists(path);
        }

        public bool DirectoryExists()
        {
            return Directory.Exists(path);
        }

        // Creates this folder (and its parents); an existing folder is fine.
        public NPath CreateDirectory()
        {
            Directory.CreateDirectory(path);
            return this;
        }

        // A new, empty folder with a unique name starting with the prefix, in the system's temporary folder.
        public static NPath CreateTempDirectory(string prefix)
        {
            string tempRoot = Path.GetTempPath();
            while (true)
            {
                NPath candidate = new NPath(Path.Combine(tempRoot, prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 8)));
                if (!candidate.FileExists() && !candidate.DirectoryExists())
                {
                    return candidate.CreateDirectory();
                }
            }
        }

        // Copies this file, or this folder with everything in it, to dest (parent folders are created).
        public NPath Copy(NPath dest)
        {
            if (FileExists())
            {
                string parent = Path.GetDirectoryName(Path.GetFullPath(dest));
                Directory.CreateDirectory(parent);
                File.Copy(path, dest, true);
                return dest;
            }
            if (!DirectoryExists())
            {
                throw new FileNotFoundException("Cannot copy " + path + ": it does not exist", path);
            }
            dest.CreateDirectory();
            foreach (string file in Directory.GetFiles(path))
            {
                new NPath(file).Copy(dest.Combine(Path.GetFileName(file)));
            }
            foreach (string directory in Directory.GetDirectories(path))
            {
                new NPath(directory).Copy(dest.Combine(Path.GetFileName(directory)));
            }
            return dest;
        }

        // Deletes this file, or this folder with everything in it; it has to exist.
        public void Delete()
        {
            if (FileExists())
            {
                File.Delete(path);
            }
            else if (DirectoryExists())
            {
                Directory.Delete(path, true);
            }
            else
            {
                throw new FileNotFoundException("Cannot delete " + path + ": it does not exist", path);
            }
        }

        public void DeleteIfExists()
        {
            if (FileExists() || DirectoryExists())
            {
                Delete();
            }
        }

        // The files in this folder, and with recurse those in all its subfolders.
        public NPath[] Files(bool recurse = false)
        {
            return Directory.GetFiles(path, "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(file => new NPath(file))
                .ToArray();
        }
    }
}

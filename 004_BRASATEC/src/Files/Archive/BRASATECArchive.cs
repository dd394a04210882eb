using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace BRASATEC.Files.Archive
{
    /// <summary>
    /// A file that holds other files (its members): a zip archive whose members are worked on as
    /// files in a working folder of the archive's own. Open unpacks the archive there; members are
    /// added, written and deleted there; Save packs the folder back into the archive file; Dispose
    /// removes the folder. Member names are plain file names.
    /// </summary>
    public class BRASATECArchive : IDisposable
    {
        private readonly string _file;
        private readonly string _workingFolder;

        private BRASATECArchive(string file)
        {
            _file = file;
            _workingFolder = Path.Combine(Path.GetTempPath(), "BRASATEC", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_workingFolder);
        }

        /// <summary>
        /// A new archive with no members. Nothing is written to the file until Save.
        /// </summary>
        public static BRASATECArchive Create(string file)
        {
            return new BRASATECArchive(file);
        }

        public static BRASATECArchive Open(string file)
        {
            var archive = new BRASATECArchive(file);
            using (var zip = new ZipArchive(File.OpenRead(file), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    using (var source = entry.Open())
                    using (var target = File.Create(archive.GetWorkingPath(entry.Name)))
                    {
                        source.CopyTo(target);
                    }
                }
            }
            return archive;
        }

        /// <summary>
        /// The names of the members.
        /// </summary>
        public IList<string> FileList => Directory.GetFiles(_workingFolder).Select(Path.GetFileName).ToList();

        /// <summary>
        /// The path of the working file that holds a member, whether or not the member exists yet.
        /// </summary>
        public string GetWorkingPath(string memberName)
        {
            return Path.Combine(_workingFolder, memberName);
        }

        /// <summary>
        /// Adds a copy of a file as a member. A member of the same name is replaced, unless
        /// confirmReplace is given and answers false to the question it is passed.
        /// </summary>
        public void AddFile(string file, string memberName, Func<string, bool> confirmReplace = null)
        {
            string target = GetWorkingPath(memberName);
            if (confirmReplace != null && File.Exists(target) &&
                !confirmReplace($"The archive already holds '{memberName}'. Replace it?"))
            {
                return;
            }
            File.Copy(file, target, true);
        }

        /// <summary>
        /// Adds text as a member, replacing a member of the same name.
        /// </summary>
        public void AddFile(string memberName, string contents, Encoding encoding)
        {
            File.WriteAllText(GetWorkingPath(memberName), contents, encoding);
        }

        /// <summary>
        /// A new, empty member (replacing one of the same name), open for writing.
        /// </summary>
        public Stream CreateFile(string memberName)
        {
            return File.Create(GetWorkingPath(memberName));
        }

        /// <summary>
        /// The text of a member.
        /// </summary>
        public string ExtractFile(string memberName)
        {
            return File.ReadAllText(GetWorkingPath(memberName));
        }

        public void DeleteFile(string memberName)
        {
            File.Delete(GetWorkingPath(memberName));
        }

        /// <summary>
        /// Writes the members to the archive file. The archive is packed beside the file first, so
        /// a failure leaves the file as it was.
        /// </summary>
        public void Save()
        {
            string packed = _file + ".tmp";
            using (var zip = new ZipArchive(File.Create(packed), ZipArchiveMode.Create))
            {
                foreach (string path in Directory.GetFiles(_workingFolder))
                {
                    // Members that a provider holds open are still read.
                    using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var target = zip.CreateEntry(Path.GetFileName(path)).Open())
                    {
                        source.CopyTo(target);
                    }
                }
            }

            if (File.Exists(_file))
            {
                File.Delete(_file);
            }
            File.Move(packed, _file);
        }

        /// <summary>
        /// Removes the working folder. It is also called from finalizers, so a member still held
        /// open elsewhere leaves the folder behind in the temporary folder instead of throwing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Directory.Delete(_workingFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

// Stand-in for Chilkat.Zip (a commercial zip library, not served): the members Utilities.zip and
// unzip call, over System.IO.Compression. UnlockComponent accepts no code and unlocks nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Chilkat
{
    /// <summary>
    /// Keeps a zip path and queued files between calls: OpenZip then UnzipInto extracts, NewZip,
    /// AppendFiles then WriteZipAndClose build; failures leave the message in LastErrorText.
    /// </summary>
    public class Zip
    {
        private string zipPath;
        private readonly List<string[]> entries = new List<string[]>();

        public string LastErrorText { get; private set; } = "";

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "No unlock code is accepted by this stand-in.";
            return false;
        }

        public bool OpenZip(string path)
        {
            // Only the path is kept and its existence checked, so a file that is not a zip fails
            // later, in UnzipInto, not here as it does in Chilkat.
            zipPath = path;
            if (File.Exists(path)) return true;
            LastErrorText = "File not found: " + path;
            return false;
        }

        /// <summary>Extracts every entry under dir; the count, or -1 on failure.</summary>
        public int UnzipInto(string dir)
        {
            try
            {
                int count = 0;
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.Combine(dir, entry.FullName);
                        if (entry.FullName.EndsWith("/")) { Directory.CreateDirectory(target); continue; }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                        count++;
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return -1;
            }
        }

        public bool NewZip(string path)
        {
            zipPath = path;
            entries.Clear();
            return true;
        }

        /// <summary>Queues the files matching the pattern (a folder and a file mask), with subfolders when recurse.</summary>
        public bool AppendFiles(string pattern, bool recurse)
        {
            string dir = Path.GetDirectoryName(pattern);
            if (string.IsNullOrEmpty(dir)) dir = ".";
            if (!Directory.Exists(dir)) { LastErrorText = "Folder not found: " + dir; return false; }
            string baseDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(pattern),
                recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                string full = Path.GetFullPath(file);
                entries.Add(new[] { full, full.Substring(baseDir.Length).Replace(Path.DirectorySeparatorChar, '/') });
            }
            return true;
        }

        public bool WriteZipAndClose()
        {
            try
            {
                if (File.Exists(zipPath)) File.Delete(zipPath);
                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                    foreach (string[] entry in entries)
                        archive.CreateEntryFromFile(entry[0], entry[1]);
                entries.Clear();
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return false;
            }
        }
    }
}

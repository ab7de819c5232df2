using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AutoHistory
{
    public static class HistoryManager
    {
        /// <summary>
        /// Adds the file to the history.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        public static void AddFile(string sourceFile)
        {
            FileInfo fi = new FileInfo(sourceFile);

            string historyPath = GetHistoryPath(fi);

            // The suffix is the DateTime.ToBinary value as a long. Recover, open and delete
            // rebuild the same name from that long, so the formatting must stay identical
            // everywhere.
            string newFile = Path.Combine(historyPath, fi.Name + "." + DateTime.Now.ToBinary().ToString());
            // Overwrite is allowed, so two saves that get the same suffix keep only the later
            // copy.
            fi.CopyTo(newFile, true);

            // Runs after the copy so the new version counts toward the limit.
            CleanupHistory(sourceFile);
        }

        /// <summary>
        /// Recovers the file from history.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="timestamp">The timestamp.</param>
        public static void RecoverFile(string sourceFile, long timestamp)
        {
            FileInfo originalFile = new FileInfo(sourceFile);
            string historyPath = GetHistoryPath(originalFile);

            string historyFileName = Path.Combine(historyPath, originalFile.Name + "." + timestamp.ToString());
            FileInfo historyFile = new FileInfo(historyFileName);

            historyFile.CopyTo(originalFile.FullName, true);
        }

        /// <summary>
        /// Opens the file from history (using file association on the OS)
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="timestamp">The timestamp.</param>
        public static void OpenFile(string sourceFile, long timestamp)
        {
            // Opens a temp copy rather than the stored version, so edits in the opened program
            // never touch the history.
            Process.Start(GetFilename(sourceFile, timestamp));
        }

        /// <summary>
        /// Gets the filename, copies history documents to your temp-directory and returns the temp-location
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns></returns>
        public static string GetFilename(string sourceFile, long timestamp)
        {
            FileInfo originalFile = new FileInfo(sourceFile);
            string historyPath = GetHistoryPath(originalFile);

            string historyFileName = Path.Combine(historyPath, originalFile.Name + "." + timestamp.ToString());
            string tempPath = Path.GetTempPath();

            
            FileInfo historyFile = new FileInfo(historyFileName);
            // Keeps the extension last so the file association still applies, for example
            // "report.docx" with timestamp 123 becomes "report123.docx".
            string newFilename = Path.GetFileNameWithoutExtension(originalFile.Name) + timestamp.ToString() + originalFile.Extension;
            // Overwrites, so opening the same version again replaces the earlier temp copy.
            historyFile = historyFile.CopyTo(Path.Combine(tempPath, newFilename), true);

            return historyFile.FullName;
        }

        /// <summary>
        /// Deletes all files matching the specified criteria.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="timestamps">The timestamps.</param>
        public static void DeleteFiles(string sourceFile, long[] timestamps)
        {
            FileInfo originalFile = new FileInfo(sourceFile);
            string historyPath = GetHistoryPath(originalFile);

            foreach (long timestamp in timestamps)
            {
                string fileToDelete = Path.Combine(historyPath, originalFile.Name + "." + timestamp.ToString());
                // File.Delete does not throw for a file that is already gone, so stale timestamps
                // are ignored.
                File.Delete(fileToDelete);
            }
        }

        /// <summary>
        /// Gets the history list.
        /// </summary>
        /// <param name="sourceFile">The original file</param>
        /// <returns>List of HistoryFiles</returns>
        public static List<HistoryFile> GetHistoryList(string sourceFile)
        {
            FileInfo originalFile = new FileInfo(sourceFile);

            string historyPath = GetHistoryPath(originalFile);

            List<HistoryFile> files = new List<HistoryFile>();
            // Matches the file name plus a dot, which keeps "a.txt" and "a.doc" apart when they
            // share one global subfolder.
            foreach (string file in Directory.GetFiles(historyPath, originalFile.Name + ".*", SearchOption.TopDirectoryOnly))
            {
                // Skips the copies of a file named like this one plus an extension, such as "a.txt.bak".
                if (!String.Equals(Path.GetFileNameWithoutExtension(file), originalFile.Name, StringComparison.OrdinalIgnoreCase)) continue;
                files.Add(new HistoryFile(sourceFile, file));
            }

            return files;
        }

        /// <summary>
        /// Cleanups the history. Keeps Settings.Instance.MaxHistoryFiles amount of history file and deletes the rest.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        private static void CleanupHistory(string sourceFile)
        {
            int max = Settings.Instance.MaxHistoryFiles;
            // Zero or negative means no limit.
            if (max < 1) return;

            List<HistoryFile> files = GetHistoryList(sourceFile);

            if (files.Count <= max) return;

            // Newest first. The first max entries are kept and the rest are deleted, for example
            // max 3 with 5 copies removes the 2 oldest.
            var sortedFiles = files.OrderByDescending(of => of.Date);

            int i = 0;
            foreach (HistoryFile file in sortedFiles)
            {
                i++;
                if (i <= max) continue;

                HistoryManager.DeleteFiles(sourceFile, new[] { file.Timestamp });
            }
        }

        /// <summary>
        /// Creates the folder on demand, so even listing or reading makes it exist. Global copies
        /// go under the file's folder path and then a subfolder named after the file without its
        /// extension, for example "C:\docs\a.txt" under "C\docs\a", and local copies go into a
        /// sibling ".AutoHistory" folder.
        /// </summary>
        internal static string GetHistoryPath(FileInfo fileInfo)
        {
            string historyPath = String.Empty;

            if (Settings.Instance.UseGlobalHistoryLocation)
            {
                // The file's folder path, root included, keeps files of one name in different folders apart.
                string root = Path.GetPathRoot(fileInfo.DirectoryName);
                string folder = Path.Combine(root.Replace(":", String.Empty).Trim('\\', '/'), fileInfo.DirectoryName.Substring(root.Length));
                historyPath = Path.Combine(Settings.Instance.GlobalHistoryLocation, folder, Path.GetFileNameWithoutExtension(fileInfo.FullName));
            }
            else
            {
                const string historyFolder = ".AutoHistory";
                historyPath = Path.Combine(fileInfo.DirectoryName, historyFolder);
            }

            if (!Directory.Exists(historyPath))
            {
                DirectoryInfo newFolder = Directory.CreateDirectory(historyPath);

                // hide .autohistory folder
                if (!Settings.Instance.UseGlobalHistoryLocation)
                    newFolder.Attributes |= FileAttributes.Hidden | FileAttributes.System;

                // refresh is needed to get the dir. stats updated. If you don't do this the first history file won't be saved
                // because lastWrite on the new folder is not updated
                newFolder.Refresh();
            }

            return historyPath;
        }
    }
}

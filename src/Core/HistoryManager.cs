namespace AutoHistory.Core
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;

	public static class HistoryManager
	{
		#region Public methods

		/// <summary>
		/// Adds the given file to its history repository.
		/// </summary>
		/// <param name="sourceFile"></param>
		public static void AddFile(string sourceFile)
		{
			// Get the given file.
			var source = new FileInfo(sourceFile);

			// Get history location for it.
			string directory = GetHistoryPath(source);

			// Copy it into the history folder.
			string history = Path.Combine(directory, source.Name + "." + DateTime.Now.ToBinary().ToString());
			// The timestamp comes from DateTime.Now.ToBinary(), so two copies with the same binary
			// value overwrite each other.
			source.CopyTo(history, true);

			// Clean up the history for that file.
			CleanupHistory(sourceFile);
		}

		/// <summary>
		/// Recovers the stored version of the given file with the given timestamp.
		/// </summary>
		/// <param name="sourceFile"></param>
		public static void RecoverFile(string sourceFile, long timestamp)
		{
			// Get the existing history file
			var source = new FileInfo(sourceFile);
			string directory = GetHistoryPath(source);
			string filename = Path.Combine(directory, source.Name + "." + timestamp.ToString());
			var stored = new FileInfo(filename);

			// Copy it over the existing file to recover it
			stored.CopyTo(source.FullName, true);
		}

		public static void OpenFile(string sourceFile, long timestamp)
		{
			// Opens the temporary copy, not the stored one, so edits never reach the history
			// folder.
			Process.Start(GetFilename(sourceFile, timestamp));
		}

		public static string GetFilename(string sourceFile, long timestamp)
		{
			// Get the existing history file
			var source = new FileInfo(sourceFile);
			string directory = GetHistoryPath(source);
			string filename = Path.Combine(directory, source.Name + "." + timestamp.ToString());

			// Copy the file to a temporary location
			string tempDir = Path.GetTempPath();
			var stored = new FileInfo(filename);
			// The timestamp goes into the name to keep copies of different versions apart in the
			// temp folder.
			string tempName = Path.GetFileNameWithoutExtension(source.Name) + timestamp.ToString() + source.Extension;
			stored = stored.CopyTo(Path.Combine(tempDir, tempName), true);

			return stored.FullName;
		}

		public static void DeleteFiles(string sourceFile, long[] timestamps)
		{
			// Get the existing history file
			var source = new FileInfo(sourceFile);
			string directory = GetHistoryPath(source);

			foreach (long timestamp in timestamps)
			{
				string filename = Path.Combine(directory, source.Name + "." + timestamp.ToString());
				File.Delete(filename);
			}
		}

		public static List<HistoryFile> GetHistoryList(string sourceFile)
		{
			// Get the existing history file
			var info = new FileInfo(sourceFile);
			string directory = GetHistoryPath(info);
			var list = new List<HistoryFile>();
			// The pattern also matches files whose names only start with this name plus a dot, such
			// as the copies of "a.txt.bak" for "a.txt"; those are skipped.
			foreach (string file in Directory.GetFiles(directory, info.Name + ".*", SearchOption.TopDirectoryOnly))
			{
				if (!string.Equals(Path.GetFileNameWithoutExtension(file), info.Name, StringComparison.OrdinalIgnoreCase)) { continue; }
				list.Add(new HistoryFile(sourceFile, file));
			}
			return list;
		}

		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Deletes the oldest backup files if there are too many.
		/// </summary>
		/// <param name="sourceFile"></param>
		static void CleanupHistory(string sourceFile)
		{
			int max = Settings.Instance.MaxHistoryFiles;
			// Zero or a negative limit keeps every copy.
			if (max < 1) { return; }

			List<HistoryFile> fileList = HistoryManager.GetHistoryList(sourceFile);
			if (fileList.Count <= max) { return; }

			// Find the X oldest entries
			var query = fileList.OrderByDescending(of => of.Date);
			int ct = 0;
			foreach (var historyFile in query)
			{
				ct++;
				if (ct > max)
				{
					// Deletes one file per call; DeleteFiles repeats the history-path lookup each
					// time.
					HistoryManager.DeleteFiles(sourceFile, new long[] { historyFile.Timestamp });
				}
			}
		}

		internal static string GetHistoryPath(FileInfo fileInfo)
		{
			string history = string.Empty;
			
			if (Settings.Instance.UseGlobalHistoryLocation)
			{
				// The whole folder path, with the root as a plain name ("C:\" becomes "C"), keeps files of
				// one name in different folders apart.
				string root = Path.GetPathRoot(fileInfo.DirectoryName);
				string folder = Path.Combine(root.Replace(":", string.Empty).Trim('\\', '/'), fileInfo.DirectoryName.Substring(root.Length));
				history = Path.Combine(Settings.Instance.GlobalHistoryLocation, Path.Combine(folder, Path.GetFileNameWithoutExtension(fileInfo.FullName)));
			}
			else
			{
				string historyFolder = ".AutoHistory";
				history = Path.Combine(fileInfo.DirectoryName, historyFolder);
			}

			// Create location if it doesn't exist
			if (false == Directory.Exists(history))
			{
				var di = Directory.CreateDirectory(history);
				// Only the beside-the-file folder is hidden; the shared folder stays visible.
				if (false == Settings.Instance.UseGlobalHistoryLocation)
					di.Attributes |= FileAttributes.Hidden | FileAttributes.System;
				
				di.Refresh();
			}

			return history;
		}

		#endregion Private methods
	}
}

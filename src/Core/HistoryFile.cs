/*
 * Describes one stored copy of a source file, reading its timestamp from the copy's last
 * extension.
 */
namespace AutoHistory.Core
{
	using System;
	using System.IO;

	public class HistoryFile
	{
		public string SourceFile { get; set; }
		public string File { get; set; }
		public long Timestamp { get; set; }

		public HistoryFile(string sourceFile, string historyFile)
		{
			this.SourceFile = sourceFile;
			this.File = historyFile;
			// A non-numeric extension makes long.Parse throw a FormatException.
			this.Timestamp = long.Parse(Path.GetExtension(historyFile).TrimStart('.'));
		}

		public DateTime Date
		{
			get { return DateTime.FromBinary(Timestamp); }
		}
	}
}

/*
 * Holds a source file path and a history file whose extension stores a numeric timestamp, which is
 * parsed in the constructor and exposed as a DateTime.
 */
using System;
using System.IO;

namespace AutoHistory
{
    public class HistoryFile
    {
        public string SourceFile { get; set; }

        public string File { get; set; }

        public long Timestamp { get; set; }

        public HistoryFile(string sourceFile, string historyFile)
        {
            this.SourceFile = sourceFile;
            this.File = historyFile;
            // For "notes.txt.123", the extension ".123" becomes 123; a missing or non-numeric
            // extension makes long.Parse throw.
            this.Timestamp = long.Parse(Path.GetExtension(historyFile).TrimStart('.'));            
        }

        public DateTime Date
        {
            get
            {
                // Reads Timestamp as DateTime.ToBinary output, not as plain ticks or Unix seconds.
                return DateTime.FromBinary(Timestamp);
            }
        }
    }
}

using System;
using AutoHistory;

namespace Example
{
    // Saves the current version of the file named on the command line and lists its stored versions.
    static class Program
    {
        static void Main(string[] args)
        {
            HistoryManager.AddFile(args[0]);

            foreach (HistoryFile version in HistoryManager.GetHistoryList(args[0]))
                Console.WriteLine("{0}  {1}", version.Timestamp, version.Date);
        }
    }
}

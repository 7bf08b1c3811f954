// A short example of FileController: finds the file links of a web page, downloads the first into the
// isolated store with its percentages, and lists the stored files.
using System;
using System.Collections.Generic;
using System.Threading;
using FileController;

namespace Files
{
    class Program
    {
        /// <summary>
        /// Exit codes: 2 for wrong usage, 1 when the search finds nothing or the download misses
        /// its minute, 0 otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Files <page URL>");
                return 2;
            }
            // One event serves both waits: either search event sets it, and it is reset before the
            // download starts.
            var done = new ManualResetEventSlim();
            List<Deuce<Deuce<string, FileAssociations>, string>> found = null;
            var searcher = new FileSearcher(new Uri(args[0]));
            searcher.ServerResult += files => { found = files; done.Set(); };
            searcher.ServerMessage += message => { Console.WriteLine(message); done.Set(); };
            searcher.Find();
            done.Wait();
            // Either search event ends the wait, so found is still null when only ServerMessage
            // fired.
            if (found == null || found.Count == 0) return 1;
            foreach (var file in found)
                Console.WriteLine(file.One.One + " (" + file.One.Two + ") " + file.Two);

            var first = found[0];
            var downloader = new FileDownloader();
            // Without this reset, the Set left over from the search would end the download wait at
            // once.
            done.Reset();
            downloader.PercentageUpdate += (sender, e) => Console.WriteLine(first.One.One + ": " + downloader.Progress + "%");
            downloader.DownloadComplete += (sender, e) => done.Set();
            downloader.DownloadFile(first.Two, first.One.One, first.One.Two);
            // Unlike the search wait, this one is limited to a minute, and Wait gives false when
            // the minute runs out.
            if (!done.Wait(TimeSpan.FromMinutes(1)))
            {
                Console.WriteLine("The download did not complete within a minute.");
                return 1;
            }
            foreach (var file in FileManager.GetFiles(""))
                Console.WriteLine("stored: " + file);
            return 0;
        }
    }
}

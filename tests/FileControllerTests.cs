/*
 * Exercises the file controller in several parts. FileSearcher finds file links on a page served
 * by the local WebServer. FileDownloader writes files into the isolated store while keeping
 * progress entries in ApplicationSettings. ValidFiles maps extensions to associations and icons,
 * and FileManager handles folders, files, images and paths, alongside the serializer helpers and
 * Deuce pairs. Each instance opens its own web server and store handle and disposes both; several
 * tests restart IsolatedStorageSettings so that what they check must have been stored rather than
 * just held in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using FileController;
using Xunit;

namespace Tests
{
    public class FileControllerTests : IDisposable
    {
        readonly WebServer web = new WebServer();
        readonly IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

        public void Dispose()
        {
            web.Dispose();
            store.Dispose();
        }

        /// <summary>
        /// Seeding Random with the count makes Bytes(n) return the same bytes on every call, so a
        /// later Bytes(900) can be compared with a download or cut down to a partial file.
        /// </summary>
        static byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            new Random(count).NextBytes(bytes);
            return bytes;
        }

        void Write(string file, byte[] content)
        {
            using (var stream = store.CreateFile(file)) stream.Write(content, 0, content.Length);
        }

        byte[] Read(string file)
        {
            using (var stream = store.OpenFile(file, FileMode.Open)) return stream.ReadToEnd();
        }

        static FileDetails Entry(string source)
        {
            // Returns null when no progress entry has that source.
            return ApplicationSettings.GetFileSettings().CurrentProgress.FirstOrDefault(d => d.PathFrom == source);
        }

        [Fact]
        public void SearcherFindsFileLinksAndResolvesRelativeOnes()
        {
            // The page holds a relative href, an absolute href into another folder and a bare file
            // name in parentheses, and all three must be found.
            web.Files["/docs/index.html"] = Encoding.UTF8.GetBytes("<p><a href=\"files/report.pdf\">report</a> <a href='" + web.Address + "music/song.mp3'>song</a> (x.txt) <b>end</b></p>");
            var results = new List<Deuce<Deuce<string, FileAssociations>, string>>();
            var done = new ManualResetEventSlim();
            var searcher = new FileSearcher(new Uri(web.Address + "docs/index.html"));
            searcher.ServerResult += files => { results = files; done.Set(); };
            searcher.Find();
            Assert.True(done.Wait(10000));
            // Each result is ((name, association), address), flattened into one string for
            // comparison. Relative names resolve against the page's folder, docs/.
            var found = results.Select(r => r.One.One + " " + r.One.Two + " " + r.Two).ToList();
            Assert.Equal(3, found.Count);
            Assert.Contains("report.pdf Storage " + web.Address + "docs/files/report.pdf", found);
            Assert.Contains("song.mp3 Audio " + web.Address + "music/song.mp3", found);
            Assert.Contains("x.txt Text " + web.Address + "docs/x.txt", found);

            // a page that ends with a link's extension
            web.Files["/docs/end.html"] = Encoding.UTF8.GetBytes("files: 'a.txt");
            done.Reset();
            searcher = new FileSearcher(new Uri(web.Address + "docs/end.html"));
            searcher.ServerResult += files => { results = files; done.Set(); };
            searcher.Find();
            Assert.True(done.Wait(10000));
            Assert.Equal(web.Address + "docs/a.txt", Assert.Single(results).Two);
        }

        [Fact]
        public void SearcherReportsAnAddressThatFails()
        {
            string message = null;
            bool result = false;
            var done = new ManualResetEventSlim();
            var searcher = new FileSearcher(new Uri(web.Address + "missing.html"));
            searcher.ServerMessage += m => { message = m; done.Set(); };
            searcher.ServerResult += files => result = true;
            searcher.Find();
            Assert.True(done.Wait(10000));
            // A failing address raises ServerMessage naming that address, and ServerResult is
            // never raised.
            Assert.Equal("Unable to find any results at the URL: " + web.Address + "missing.html", message);
            Assert.False(result);
        }

        [Fact]
        public void DownloaderWritesTheFileWithPercentagesAndKeepsTheEntry()
        {
            byte[] content = Bytes(1000);
            web.Files["/a.bin"] = content;
            var downloader = new FileDownloader();
            var percentages = new List<int>();
            var done = new AutoResetEvent(false);
            // PercentageUpdate reports Progress as an integer percentage. The four expected values
            // fix how often it reports and how it rounds for a 1000-byte file, ending at 100.
            downloader.PercentageUpdate += (s, e) => percentages.Add(downloader.Progress);
            downloader.DownloadComplete += (s, e) => done.Set();
            downloader.DownloadFile(web.Address + "a.bin", "a.bin", FileAssociations.Storage);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new[] { 25, 51, 76, 100 }, percentages);
            Assert.Equal(content, FileManager.GetFileStream("a.bin").ReadToEnd());
            var entry = Entry(web.Address + "a.bin");
            Assert.Equal(1000, entry.ProcessedLength);
            // The entry records the full length and a recent download time.
            Assert.True(entry.DateDownloaded > DateTime.Now.AddMinutes(-1));

            // the same source and target again: the stored entry is reused
            new FileDownloader().DownloadFile(web.Address + "a.bin", "a.bin", FileAssociations.Video);
            Thread.Sleep(500);
            Assert.Single(ApplicationSettings.GetFileSettings().CurrentProgress, d => d.PathFrom == web.Address + "a.bin");
            Assert.Equal(FileAssociations.Storage, Entry(web.Address + "a.bin").FileAssociation);
        }

        [Fact]
        public void DownloaderResumesAndTakesAResponseWithoutLength()
        {
            var downloader = new FileDownloader();
            var done = new AutoResetEvent(false);
            downloader.DownloadComplete += (s, e) => done.Set();
            web.Files["/n.bin"] = Bytes(700);
            // The server sends this file chunked, without a Content-Length, and the download must
            // still complete in full.
            web.Chunked.Add("/n.bin");
            downloader.DownloadFile(web.Address + "n.bin", "n.bin", FileAssociations.Storage);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(Bytes(700), Read("n.bin"));

            // a saved entry with 300 bytes on disk goes on after them, on the same instance
            web.Files["/r.bin"] = Bytes(900);
            Write("r.bin", Bytes(900).Take(300).ToArray());
            // The saved entry and the 300-byte partial file make the download resume after those
            // bytes instead of starting over. The same downloader instance takes this second file.
            ApplicationSettings.AddFileDetails(new FileDetails { PathFrom = web.Address + "r.bin", PathTo = "r.bin", Length = 900, ProcessedLength = 300 });
            downloader.DownloadFile(web.Address + "r.bin", "r.bin", FileAssociations.Storage);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(Bytes(900), Read("r.bin"));
            Assert.Equal(900, Entry(web.Address + "r.bin").ProcessedLength);
            // Progress on the entry reaches 100 once all 900 bytes are written.
            Assert.Equal(100, Entry(web.Address + "r.bin").Progress);
        }

        [Fact]
        public void DownloaderCancelsByUserOrSystem()
        {
            web.Files["/u.bin"] = web.Files["/s.bin"] = Bytes(600);
            // A user cancel removes both the progress entry and the partial file.
            new FileDownloader { UserCancel = true }.DownloadFile(web.Address + "u.bin", "u.bin", FileAssociations.Storage);
            Device.WaitFor(() => Entry(web.Address + "u.bin") == null);
            Assert.False(store.FileExists("u.bin"));

            // A system cancel keeps the partial file and its entry. The sleep checks that neither
            // is removed later.
            new FileDownloader { SystemCancel = true }.DownloadFile(web.Address + "s.bin", "s.bin", FileAssociations.Storage);
            Device.WaitFor(() => store.FileExists("s.bin"));
            Thread.Sleep(500);
            Assert.True(store.FileExists("s.bin"));
            Assert.NotNull(Entry(web.Address + "s.bin"));
        }

        [Fact]
        public void DownloaderReportsErrors()
        {
            string output = Device.Output(() =>
            {
                // A missing file is reported through a message box, which shows up in the captured
                // output.
                new FileDownloader().DownloadFile(web.Address + "none.bin", "none.bin", FileAssociations.Storage);
                Thread.Sleep(1000);
            });
            Assert.Contains("[MessageBox] File not found", output);

            // a file that cannot be written is reported, not taken for downloaded
            web.Files["/w.bin"] = Bytes(600);
            var downloader = new FileDownloader();
            string message = null;
            bool complete = false;
            downloader.DownloadComplete += (s, e) => complete = true;
            downloader.ServerMessage += m => message = m;
            // The target folder does not exist, so writing fails: ServerMessage is raised,
            // DownloadComplete is not, and DateDownloaded keeps its MinValue.
            downloader.DownloadFile(web.Address + "w.bin", "nofolder/w.bin", FileAssociations.Storage);
            Device.WaitFor(() => message != null);
            Assert.False(complete);
            Assert.Equal(DateTime.MinValue, Entry(web.Address + "w.bin").DateDownloaded);
        }

        [Fact]
        public void ProgressEntriesAreKeptOncePerSourceAndLastAfterRestart()
        {
            // Sources are matched ignoring case. The second add creates no new entry, the update
            // reaches it through a lowercase path, and the remove finds two.txt by TWO.txt, so
            // after the restart one entry with progress 40 remains.
            ApplicationSettings.AddFileDetails(new FileDetails { PathFrom = "http://x/One.txt", PathTo = "one.txt" });
            ApplicationSettings.AddFileDetails(new FileDetails { PathFrom = "HTTP://X/one.TXT", PathTo = "other.txt" });
            ApplicationSettings.UpdateFileDetails(new FileDetails { PathFrom = "http://x/one.txt", PathTo = "one.txt", Progress = 40 });
            ApplicationSettings.AddFileDetails(new FileDetails { PathFrom = "http://x/two.txt", PathTo = "two.txt" });
            ApplicationSettings.RemoveFileDetails(new FileDetails { PathFrom = "http://x/TWO.txt" });
            IsolatedStorageSettings.Restart();
            var entries = ApplicationSettings.GetFileSettings().CurrentProgress.Where(d => d.PathFrom.StartsWith("http://x/", StringComparison.OrdinalIgnoreCase)).ToList();
            Assert.Single(entries);
            Assert.Equal(40, entries[0].Progress);
        }

        [Fact]
        public void DropBoxCredentialsReadBackAndAreEmptyWhenUnset()
        {
            // Unset credentials read as empty strings, and set values survive a restart of the
            // settings store.
            Assert.Equal("", ApplicationSettings.DropBoxUser);
            Assert.Equal("", ApplicationSettings.DropBoxPassword);
            ApplicationSettings.DropBoxUser = "user";
            ApplicationSettings.DropBoxPassword = "secret word";
            IsolatedStorageSettings.Restart();
            Assert.Equal("user", ApplicationSettings.DropBoxUser);
            Assert.Equal("secret word", ApplicationSettings.DropBoxPassword);
        }

        [Fact]
        public void AssociationsDefaultIgnoreCaseAndChange()
        {
            Assert.Contains(new FileAssociation(".ZIP"), ValidFiles.GetFileAssociation());
            // Extension lookup ignores case: Song.Mp3 maps to Audio, and an unknown extension
            // falls back to Storage with the default icon.
            Assert.Equal(FileAssociations.Audio, ValidFiles.GetAssociation("dir/Song.Mp3").Association);
            var unknown = ValidFiles.GetAssociation("notes.xyz");
            Assert.Equal(FileAssociations.Storage, unknown.Association);
            Assert.Equal(Icons.Default, unknown.Icon);

            ValidFiles.AddFileAssociation(new FileAssociation(".XYZ", FileAssociations.Text, Icons.TXT));
            // An add that differs only in case is ignored, so .xyz keeps Text.
            // UpdateFileAssociation replaces the stored association.
            ValidFiles.AddFileAssociation(new FileAssociation(".xyz", FileAssociations.Video, Icons.AVI));
            Assert.Equal(FileAssociations.Text, ValidFiles.GetAssociation("notes.xyz").Association);
            ValidFiles.UpdateFileAssociation(new FileAssociation(".xyz", FileAssociations.Image, Icons.PNG));
            Assert.Equal(Icons.PNG, ValidFiles.GetAssociation("notes.xyz").Icon);

            ApplicationSettings.AddFileDetails(new FileDetails { PathFrom = "http://y/notes.xyz", PathTo = "notes.xyz", FileAssociation = FileAssociations.Storage });
            // Rebuilding rewrites stored progress entries from the current table, so the Storage
            // entry becomes Image. Removing by the upper-case extension then falls back to the
            // default icon.
            ValidFiles.ReBuildFileAssociations();
            Assert.Equal(FileAssociations.Image, Entry("http://y/notes.xyz").FileAssociation);
            ValidFiles.RemoveFileAssociation(new FileAssociation(".XYZ"));
            Assert.Equal(Icons.Default, ValidFiles.GetAssociation("notes.xyz").Icon);
        }

        [Fact]
        public void ManagerHandlesFolders()
        {
            // Shared, AdData and TSTheme are kept out of the root listing, while Docs appears in
            // it.
            foreach (var folder in new[] { "Shared", "AdData", "TSTheme", "Docs", "Old" }) FileManager.CreateDirectory(folder);
            var root = FileManager.GetDirectories("");
            Assert.Contains("Docs", root);
            Assert.DoesNotContain("Shared", root);
            Assert.DoesNotContain("AdData", root);
            Assert.DoesNotContain("TSTheme", root);

            FileManager.CreateDirectory("Docs/Sub");
            // Folder paths passed for listing end in a slash, and the listing gives bare names.
            Assert.Equal(new[] { "Sub" }, FileManager.GetDirectories("Docs/"));
            FileManager.RenameDirectory("Docs/Sub", "Docs/Renamed");
            Assert.Equal(new[] { "Renamed" }, FileManager.GetDirectories("Docs/"));
            // A folder that still holds a file, here a __ thumbnail, is deleted together with its
            // contents.
            Write("Old/__thumb.png", Bytes(10));
            FileManager.DeleteDirectory("Old");
            Assert.False(store.DirectoryExists("Old"));
        }

        [Fact]
        public void ManagerSavesListsMovesAndDeletesFiles()
        {
            FileManager.CreateDirectory("fm");
            FileManager.CreateDirectory("fm/in");
            FileManager.SaveFile("fm/a.txt", new MemoryStream(Bytes(2500)));
            Write("fm/__a.txt", Bytes(5));
            Write("fm/cid.txt", Bytes(5));
            Write("fm/in/b.txt", Bytes(1999));
            // Files starting with __ and cid.txt are left out of the listing. GenerateFileStats
            // starts from a zero pair, and the test expects (2, 3) for this folder tree.
            Assert.Equal(new[] { "a.txt" }, FileManager.GetFiles("fm/"));
            var stats = FileManager.GenerateFileStats("fm/", new Deuce<int, long>(0, 0));
            Assert.Equal(2, stats.One);
            Assert.Equal(3, stats.Two);

            // Moving a file also removes its __ companion.
            FileManager.MoveFile("fm/a.txt", "fm/in/c.txt");
            Assert.False(store.FileExists("fm/a.txt"));
            Assert.False(store.FileExists("fm/__a.txt"));
            Assert.Equal(Bytes(2500), FileManager.GetFileStream("fm/in/c.txt").ReadToEnd());
            FileManager.DeleteFile("fm/in/c.txt");
            Assert.Equal(new[] { "b.txt" }, FileManager.GetFiles("fm/in/"));
            // GetFileStream returns null for a missing file.
            Assert.Null(FileManager.GetFileStream("fm/in/c.txt"));

            // moving or saving over a longer file keeps none of its old bytes; a failed save says so
            Write("fm/in/long.txt", Bytes(3000));
            Write("fm/in/d.txt", Bytes(20));
            // Moving or saving onto a longer file leaves exactly the new bytes, so the target is
            // truncated. Saving into a missing folder throws.
            FileManager.MoveFile("fm/in/d.txt", "fm/in/long.txt");
            Assert.Equal(Bytes(20), Read("fm/in/long.txt"));
            FileManager.SaveFile("fm/in/long.txt", new MemoryStream(Bytes(10)));
            Assert.Equal(Bytes(10), Read("fm/in/long.txt"));
            Assert.ThrowsAny<Exception>(() => FileManager.SaveFile("nofolder/x.txt", new MemoryStream(Bytes(10))));
        }

        [Fact]
        public void ManagerLoadsImagesAndWritesJpegThumbnails()
        {
            FileManager.CreateDirectory("pics");
            Write("pics/wide.png", Device.Png(800, 400));
            // An 800x400 image gives a 200x100 icon, keeping the two-to-one ratio. It also leaves
            // a __ thumbnail that begins with the JPEG start-of-image bytes, and a missing image
            // gives a null icon.
            Assert.Equal(800, FileManager.GetImageFile("pics/wide.png").PixelWidth);
            var icon = FileManager.GetImageIcon("pics/wide.png");
            Assert.Equal(200, icon.PixelWidth);
            Assert.Equal(100, icon.PixelHeight);
            using (var thumb = store.OpenFile("pics/__wide.png", FileMode.Open))
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { (byte)thumb.ReadByte(), (byte)thumb.ReadByte() });
            Assert.Null(FileManager.GetImageIcon("pics/none.png"));
        }

        [Fact]
        public void ManagerCombinesPaths()
        {
            // Combine drops a lone root slash. WebCombine resolves a name, even one with a leading
            // slash, against the page's folder rather than the host root. UpPath keeps a trailing
            // slash and returns an empty string at the top level.
            Assert.Equal("", FileManager.Combine("/", ""));
            Assert.Equal("a/b", FileManager.Combine("a", "b"));
            Assert.Equal("http://h/x/y/f.pdf", FileManager.WebCombine("http://h/x/y/page.html", "/f.pdf"));
            Assert.Equal("http://h/x/f.pdf", FileManager.WebCombine("http://h/x/", "f.pdf"));
            Assert.Equal("a/b/", FileManager.UpPath("a/b/c"));
            Assert.Equal("", FileManager.UpPath("a"));
        }

        [Fact]
        public void SerializerHelpersAndDeuce()
        {
            var association = new FileAssociation(".abc", FileAssociations.Video, Icons.AVI);
            // A FileAssociation survives a round trip through the serializer helpers with its
            // extension and icon intact.
            var back = DataContractSerializerHelpers.Deserialize<FileAssociation>(DataContractSerializerHelpers.Serialize(association));
            Assert.Equal(".abc", back.Extention);
            Assert.Equal(Icons.AVI, back.Icon);

            var a = new Deuce<int, string>(2, "x");
            // Equals and the hash look at both values, ordering at One alone
            Assert.True(a.Equals(new Deuce<int, string>(2, "x")));
            Assert.Equal(a.GetHashCode(), new Deuce<int, string>(2, "x").GetHashCode());
            Assert.False(a.Equals(new Deuce<int, string>(2, "y")));
            var list = new List<Deuce<int, string>> { a, new Deuce<int, string>(1, "z") };
            // Sorting by One puts (1, "z") first, and pairs with equal One compare as zero
            // whatever Two holds.
            list.Sort();
            Assert.Equal(1, list[0].One);
            Assert.Equal(0, a.CompareTo(new Deuce<int, string>(2, "other")));
            // Two default-built pairs are equal, hash alike and print as an empty string.
            var empty = new Deuce<string, string>();
            Assert.True(empty.Equals(new Deuce<string, string>()));
            Assert.Equal(empty.GetHashCode(), new Deuce<string, string>().GetHashCode());
            Assert.Equal("", empty.ToString());
        }
    }
}

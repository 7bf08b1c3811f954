/*
 * Runs the Dropbox client against a local DropBoxServer that serves a temporary folder, and points
 * DropBoxManager's API, content and authorize addresses at it. Each test signs in through LogIn,
 * which drives the OAuth steps in the order the manager needs: Login raises OAuthRequired with an
 * authorize address, an HTTP request approves it, and LoginContinue finishes the exchange and
 * raises UserLogedIn. Results arrive through events, so the tests wait on reset events with a
 * ten-second limit. The last test checks OAuthBase's signature on fixed inputs without using the
 * server.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows;
using DropBox;
using FileController;
using FileController.DropBox;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class DropBoxTests : IDisposable
    {
        /// <summary>
        /// A folder unique to each test instance, so tests never see each other's files. It holds
        /// readme.txt at the root, plus Docs with a.txt and an empty Sub.
        /// </summary>
        readonly string folder = Path.Combine(Setup.DataHome, "dropbox-" + Guid.NewGuid().ToString("N"));
        readonly DropBoxServer server;

        public DropBoxTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Docs", "Sub"));
            File.WriteAllText(Path.Combine(folder, "readme.txt"), "read me");
            File.WriteAllText(Path.Combine(folder, "Docs", "a.txt"), "alpha");
            server = new DropBoxServer(folder);
            // All three addresses are static, so every manager created afterwards talks to this
            // test's server.
            DropBoxManager.ApiAddress = DropBoxManager.ContentAddress = DropBoxManager.AuthorizeAddress = server.Address;
        }

        public void Dispose() { server.Dispose(); }

        /// <summary>Signs in as a person would: the app asks, the person approves in the browser, the app goes on.</summary>
        static DropBoxManager LogIn(Action<string> onAuthorizeAddress = null)
        {
            var manager = new DropBoxManager { Dispatch = Deployment.Current.Dispatcher };
            string address = null;
            var asked = new ManualResetEventSlim();
            var loggedIn = new ManualResetEventSlim();
            // Handlers are attached before Login so that none of the events it raises can be
            // missed.
            manager.OAuthRequired += (path, obj) => { address = path; asked.Set(); };
            manager.UserLogedIn += (sender, e) => loggedIn.Set();
            manager.Login();
            Assert.True(asked.Wait(10000));
            // The callback sees the authorize address before it is approved.
            if (onAuthorizeAddress != null) onAuthorizeAddress(address);
            using (var browser = new HttpClient())
                browser.GetAsync(address).Result.EnsureSuccessStatusCode();
            manager.LoginContinue();
            Assert.True(loggedIn.Wait(10000));
            return manager;
        }

        [Fact]
        public void LoginAsksForAuthorizationThenStoresTheAccessToken()
        {
            // Starting from an empty token shows that the sign-in stores a new one.
            ApplicationSettings.DropBoxToken = "";
            string authorize = null;
            var manager = LogIn(address => authorize = address);
            Assert.StartsWith(server.Address + "/1/oauth/authorize?oauth_token=", authorize);
            Assert.Equal(authorize, manager.OAuthURL);
            Assert.True(manager.LoggedIn);
            Assert.NotEqual("", ApplicationSettings.DropBoxSecret);
            // The stored access token does not appear in the authorize address, so it is not the
            // request token that was approved.
            Assert.DoesNotContain(ApplicationSettings.DropBoxToken, authorize);
        }

        [Fact]
        public void MetaDataListsTheRootAndASubfolder()
        {
            var manager = LogIn();
            string[] directories = null, files = null;
            // AutoResetEvent clears itself on each wait, so every WaitOne below waits for a new
            // MetaDataRecieved.
            var received = new AutoResetEvent(false);
            manager.MetaDataRecieved += (d, f, m) => { directories = d; files = f; received.Set(); };
            // The root is requested with an empty path and a subfolder with a trailing slash. Each
            // answer lists only the folders and files of its own folder.
            manager.GetMetaData("", false);
            Assert.True(received.WaitOne(10000));
            Assert.Equal(new[] { "Docs" }, directories);
            Assert.Equal(new[] { "readme.txt" }, files);
            manager.GetMetaData("Docs/", false);
            Assert.True(received.WaitOne(10000));
            Assert.Equal(new[] { "Sub" }, directories);
            Assert.Equal(new[] { "a.txt" }, files);

            // a folder name that the address escapes, and a size past 32 bits
            Directory.CreateDirectory(Path.Combine(folder, "My Docs"));
            File.WriteAllText(Path.Combine(folder, "My Docs", "b.txt"), "beta");
            // The space in the folder name must survive being placed in the request address.
            manager.GetMetaData("My Docs", false);
            Assert.True(received.WaitOne(10000));
            Assert.Equal(new[] { "b.txt" }, files);
            // A size of three billion is past the range of int, so MetadataResponse.bytes must
            // hold a long.
            Assert.Equal(3000000000L, JsonConvert.DeserializeObject<MetadataResponse>("{\"bytes\": 3000000000}").bytes);
        }

        [Fact]
        public void MetaHandsTheRequestOnAndFillsItsLists()
        {
            // The returned manager is not kept: DropBoxMeta works from the sign-in state that
            // LogIn leaves behind.
            LogIn();
            var meta = new DropBoxMeta();
            var directories = meta.Directories;
            var received = new ManualResetEventSlim();
            meta.MetaDataRecieved += (d, f, m) => received.Set();
            meta.GetMetaData("Docs", true);
            Assert.True(received.Wait(10000));
            // Directories is filled in place, so a reference taken before the request sees the new
            // names. Currentpath takes the requested path.
            Assert.Same(directories, meta.Directories);
            Assert.Equal(new[] { "Sub" }, meta.Directories);
            Assert.Equal(new[] { "a.txt" }, meta.Files);
            Assert.Equal("Docs", meta.Currentpath);
        }

        [Fact]
        public void DownloadWritesTheFileIntoTheStore()
        {
            var manager = LogIn();
            var done = new ManualResetEventSlim();
            manager.DownloadComplete += (sender, e) => done.Set();
            // The file lands in the isolated store under the same relative path it has on the
            // server.
            manager.DownloadFile("Docs/a.txt");
            Assert.True(done.Wait(10000));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile("Docs/a.txt", FileMode.Open)))
                Assert.Equal("alpha", reader.ReadToEnd());
        }

        [Fact]
        public void UploadPutsTheFileOnTheServer()
        {
            var manager = LogIn();
            var done = new ManualResetEventSlim();
            manager.UploadComplete += (sender, e) => done.Set();
            // An empty folder uploads to the server root, and a name containing a space is kept as
            // given.
            manager.UploadFile("", "new file.txt", Encoding.UTF8.GetBytes("uploaded"));
            Assert.True(done.Wait(10000));
            Assert.Equal("uploaded", File.ReadAllText(Path.Combine(folder, "new file.txt")));
        }

        [Fact]
        public void FailuresRaiseMessage()
        {
            string message = null;
            var said = new AutoResetEvent(false);
            var manager = LogIn();
            // AutoResetEvent means each wait below needs a new Message.
            manager.Message += m => { message = m; said.Set(); };
            manager.GetMetaData("Missing", false);
            Assert.True(said.WaitOne(10000));
            Assert.Equal("Error reading folder.", message);
            manager.DownloadFile("missing.txt");
            Assert.True(said.WaitOne(10000));
            Assert.Equal("An error has occurred downloading the file, please try again later", message);
            // the request token was used up by the sign-in, so this exchange is refused
            manager.LoginContinue();
            Assert.True(said.WaitOne(10000));
            Assert.Equal("Unable to connect to the internet at this time, please try again later", message);

            // Without a stored secret the upload is refused before any request is made: WaitOne(0)
            // passes because Message was raised before UploadFile returned.
            ApplicationSettings.DropBoxSecret = "";
            manager.UploadFile("", "x.txt", new byte[1]);
            Assert.True(said.WaitOne(0));
            Assert.Equal("You must set up a dropbox account in the settings before you can upload a file.", message);

            // With the server gone, even the first sign-in step reports the connection message.
            server.Dispose();
            manager.Login();
            Assert.True(said.WaitOne(10000));
            Assert.Equal("Unable to connect to the internet at this time, please try again later", message);
        }

        [Fact]
        public void OAuthSignatureMatchesSpecificationExample()
        {
            string url, parameters;
            // Fixed keys, secrets, timestamp and nonce make the HMAC-SHA1 signature deterministic.
            // The normalized URL drops the query, and the parameter string merges query and OAuth
            // parameters sorted by name.
            string signature = new OAuthBase().GenerateSignature(new Uri("http://photos.example.net/photos?file=vacation.jpg&size=original"),
                "dpf43f3p2l4k3l03", "kd94hf93k423kf44", "nnpp935s01sl7vtp", "pfkkdhi9sl3r4s00", "GET", "1191242096", "kllo9940pd9333jh",
                OAuthBase.SignatureTypes.HMACSHA1, out url, out parameters);
            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", signature);
            Assert.Equal("http://photos.example.net/photos", url);
            Assert.Equal("file=vacation.jpg&oauth_consumer_key=dpf43f3p2l4k3l03&oauth_nonce=kllo9940pd9333jh&oauth_signature_method=HMAC-SHA1&oauth_timestamp=1191242096&oauth_token=nnpp935s01sl7vtp&oauth_version=1.0&size=original", parameters);
        }
    }
}

/*
 * Talks to the Dropbox version 1 HTTP API with OAuth 1.0 signed query strings to sign in, list
 * folders, download files into isolated storage and upload files. Sign-in has two steps. Login
 * fetches a request token and raises OAuthRequired with an authorize URL. After the user approves,
 * LoginContinue exchanges that token for an access token kept in ApplicationSettings, and
 * GenerateRequest signs every later call with it. Each operation starts an asynchronous
 * HttpWebRequest and finishes in a callback that parses the reply and raises an event, while most
 * failures surface as Message text. Downloads and uploads finish through Dispatch, and shared
 * fields hold the current folder and file, so replies are matched to the latest call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Threading;

using FileController.DropBox;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FileController
{
    public class DropBoxManager
    {
        #region Class Variables

        /// <summary>
        /// Consumer credentials passed to every signature; Login and LoginContinue also put the key
        /// itself in the query string.
        /// </summary>
        string ApiKey = "YOUR_DROPBOX_APP_KEY";
        string ApiSecret = "YOUR_DROPBOX_APP_SECRET";

        /// <summary>
        /// Both are set by LoginCallback: the authorize page address and the return address it is
        /// given; both are empty before then.
        /// </summary>
        string oAuthURL = "";
        string oAuthCompleteURL = "";
        /// <summary>
        /// Request token and secret saved by LoginCallback and needed by LoginContinue to sign the
        /// access-token exchange; before Login completes they are empty strings.
        /// </summary>
        string oAuthToken = "";
        string oAuthTokenSecret = "";

        private Dictionary<string, string[]> dbDirCache = new Dictionary<string, string[]>();
        private Dictionary<string, string[]> dbFileCache = new Dictionary<string, string[]>();
        /// <summary>
        /// A path found here is not fetched again by GetMetaData unless refresh is true, and in
        /// that case no MetaDataRecieved event follows.
        /// </summary>
        private Dictionary<string, bool> dbCacheCheck = new Dictionary<string, bool>();


        #endregion

        #region Properties

        public bool LoggedIn
        {
            // True once LoginContinueCallback has stored an access token in ApplicationSettings.
            get { return !string.IsNullOrEmpty(ApplicationSettings.DropBoxToken); }
        }
            
        public string OAuthURL
        {
            get { return oAuthURL; }
        }

        public string OAuthCompleteURL
        {
            get { return oAuthCompleteURL; }
        }

        /// <summary>
        /// Must be set before a download or upload finishes, because their completion work is
        /// posted through it to the UI thread.
        /// </summary>
        public Dispatcher Dispatch { get; set; }

        /// <summary>
        /// The service addresses; a host may point them at another server, such as one on this machine.
        /// </summary>
        public static string ApiAddress { get; set; } = "https://api.dropbox.com";
        /// <summary>
        /// These are static, so one change redirects every manager instance; file transfers use
        /// ContentAddress, the other calls use ApiAddress, and AuthorizeAddress only forms the
        /// sign-in page link.
        /// </summary>
        public static string ContentAddress { get; set; } = "https://api-content.dropbox.com";
        public static string AuthorizeAddress { get; set; } = "https://www.dropbox.com";
        #endregion

        #region Events

        /// <summary>
        /// Raised from LoginCallback with the authorize URL the user must visit; LoginContinue is
        /// meant to be called after the user approves there.
        /// </summary>
        public event OAuthHandler OAuthRequired;
        protected virtual void OnOAuthRequired(string path, DropBoxManager obj)
        {
            if (OAuthRequired != null)
            {
                OAuthRequired(path, obj);
            }
        }

        public event EventHandler UserLogedIn;
        protected virtual void OnUserLogedIn(object sender, EventArgs e)
        {
            if (UserLogedIn != null)
            {
                UserLogedIn(sender, e);
            }
        }

        /// <summary>
        /// Raised on the thread that completes the web request, not through Dispatch, so handlers
        /// that touch UI need to marshal themselves.
        /// </summary>
        public event MetaDataHandler MetaDataRecieved;
        protected virtual void OnMetaDataRecieved(string[] Directories, string[] Files, DropBoxManager Manager)
        {
            if (MetaDataRecieved != null)
            {
                MetaDataRecieved(Directories, Files, Manager);
            }
        }

        public event EventHandler DownloadComplete;
        protected virtual void OnDownloadComplete(object sender, EventArgs e)
        {
            if (DownloadComplete != null)
            {
                DownloadComplete(sender, e);
            }
        }

        public event EventHandler UploadComplete;
        protected virtual void OnUploadComplete(object sender, EventArgs e)
        {
            if (UploadComplete != null)
            {
                UploadComplete(sender, e);
            }
        }

        /// <summary>
        /// Carries user-facing failure text from the request callbacks; like MetaDataRecieved, it
        /// is raised on the callback's thread.
        /// </summary>
        public event MessageHandler Message;
        protected void OnMessage(string message)
        {
            if (Message != null)
            {
                Message(message);
            }
        }

        #endregion

        #region OAuth Methods

        /// <summary>
        /// First sign-in step: signs a request-token GET with only the consumer credentials, since
        /// no token exists yet, and puts every OAuth parameter plus the signature in the query
        /// string.
        /// </summary>
        public void Login()
        {
            Uri baseUrl = new Uri(ApiAddress + "/1/oauth/request_token");
            OAuthBase oauthHandler = new OAuthBase();

            string nonce = oauthHandler.GenerateNonce();
            string timeStamp = oauthHandler.GenerateTimeStamp();
            string parameters;
            string authHeader;
            string signature = oauthHandler.GenerateSignature(baseUrl, ApiKey, ApiSecret, string.Empty, string.Empty, "GET", timeStamp, nonce, OAuthBase.SignatureTypes.HMACSHA1, out parameters, out authHeader);
            // Encoded so characters in the signature cannot break the query string.
            signature = HttpUtility.UrlEncode(signature);

            StringBuilder header = new StringBuilder(baseUrl.ToString());
            header.AppendFormat("?oauth_consumer_key={0}&", ApiKey);
            header.AppendFormat("oauth_nonce={0}&", nonce);
            header.AppendFormat("oauth_timestamp={0}&", timeStamp);
            header.AppendFormat("oauth_signature_method={0}&", "HMAC-SHA1");
            header.AppendFormat("oauth_version={0}&", "1.0");
            header.AppendFormat("oauth_signature={0}", signature);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(header.ToString()));
            request.Method = "Get";
            // Returns at once; the outcome arrives in LoginCallback as either OAuthRequired or a
            // Message.
            request.BeginGetResponse(new AsyncCallback(LoginCallback), request);
        }

        private void LoginCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
                WebResponse response = request.EndGetResponse(ar);

                string responseText = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                // Position, not name, picks the values: the second pair gives the token and the
                // first the secret, so "oauth_token_secret=s1&oauth_token=t1" yields token t1 and
                // secret s1. A reply with fewer than two pairs throws and ends in the message
                // below.
                string[] pairs = responseText.Split('&');
                oAuthToken = pairs[1].Substring(pairs[1].IndexOf('=') + 1);
                oAuthTokenSecret = pairs[0].Substring(pairs[0].IndexOf('=') + 1);
                // The authorize link carries the request token and a fixed callback address, and
                // that same address is stored in OAuthCompleteURL.
                responseText = String.Format("oauth_token={0}&oauth_callback={1}", oAuthToken, Uri.EscapeUriString("http://www.oauth-return.example"));
                string oAuthUrl = AuthorizeAddress + "/1/oauth/authorize?" + responseText;
                oAuthCompleteURL = "http://www.oauth-return.example";
                oAuthURL = oAuthUrl;
                OnOAuthRequired(oAuthUrl, this);
            }
            catch (Exception e)
            {
                OnMessage("Unable to connect to the internet at this time, please try again later");
            }
        }

        /// <summary>
        /// Second sign-in step: must follow a completed LoginCallback and the user's approval; it
        /// signs with the request token and secret and asks for the access token.
        /// </summary>
        public void LoginContinue()
        {
            string url = ApiAddress + "/1/oauth/access_token";
            OAuthBase oauthHandler = new OAuthBase();

            string nonce = oauthHandler.GenerateNonce();
            string timeStamp = oauthHandler.GenerateTimeStamp();
            string parameters;
            string authHeader;
            string signature = oauthHandler.GenerateSignature(new Uri(url), ApiKey, ApiSecret, oAuthToken, oAuthTokenSecret, "GET", timeStamp, nonce, OAuthBase.SignatureTypes.HMACSHA1, out parameters, out authHeader);
            signature = HttpUtility.UrlEncode(signature);

            StringBuilder header = new StringBuilder(url);
            header.AppendFormat("?oauth_consumer_key={0}&", ApiKey);
            header.AppendFormat("oauth_token={0}&", oAuthToken);
            header.AppendFormat("oauth_nonce={0}&", nonce);
            header.AppendFormat("oauth_timestamp={0}&", timeStamp);
            header.AppendFormat("oauth_signature_method={0}&", "HMAC-SHA1");
            header.AppendFormat("oauth_version={0}&", "1.0");
            header.AppendFormat("oauth_signature={0}", signature);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(header.ToString());
            request.Method = "Get";
            request.BeginGetResponse(new AsyncCallback(LoginContinueCallback), request);
        }

        private void LoginContinueCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
                WebResponse response = request.EndGetResponse(ar);

                StreamReader responseStream = new StreamReader(response.GetResponseStream());
                string responseString = responseStream.ReadToEnd();
                response.Close();
                string[] pairs = responseString.Split('&');
                // Same position rule as LoginCallback; a failed exchange ends in the same message.
                ApplicationSettings.DropBoxToken = pairs[1].Substring(pairs[1].IndexOf('=') + 1);
                ApplicationSettings.DropBoxSecret = pairs[0].Substring(pairs[0].IndexOf('=') + 1);
                // Fires only after both access values are saved in ApplicationSettings, which
                // LoggedIn and GenerateRequest read; like the other callbacks, it runs on the
                // callback's thread.
                OnUserLogedIn(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                OnMessage("Unable to connect to the internet at this time, please try again later");
            }
        }

        #endregion

        #region MetaData Methods

        /// <summary>
        /// Overwritten by each GetMetaData call, even one stopped by the cache check, so any reply
        /// still in flight for an earlier path is then discarded.
        /// </summary>
        string currentpath = null;
        public void GetMetaData(string path, bool refresh)
        {
            // One trailing slash is removed so "Photos/" and "Photos" give the same key and the
            // same URL; a null or empty path is kept as is.
            if (!string.IsNullOrEmpty(path) && path.EndsWith("/")) path = path.Substring(0, path.Length - 1);
            currentpath = path;

            if (!dbCacheCheck.ContainsKey(path) || refresh)
            {
                // The path is appended unencoded; Uri escapes characters such as spaces, which
                // MetaDataCallback later unescapes before comparing.
                Uri metaUri = new Uri(ApiAddress + "/1/metadata/dropbox/" + path);

                // GenerateRequest signs with the stored access token, so this needs a finished
                // login.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(GenerateRequest(metaUri)));
                request.Method = "Get";
                request.BeginGetResponse(new AsyncCallback(MetaDataCallback), request);
            }
        }

        private void MetaDataCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;

                WebResponse response = request.EndGetResponse(ar);

                StreamReader responseStream = new StreamReader(response.GetResponseStream());

                string responseString = responseStream.ReadToEnd();
                response.Close();

                JObject metaData = JObject.Parse(responseString);
                // Only the "contents" array is read; each entry's is_dir picks its list, and
                // GetName keeps the last path segment, so "/Photos/a.jpg" is listed as "a.jpg".
                JArray md = (JArray)metaData["contents"];

                List<string> Files = new List<string>();
                List<string> Directories = new List<string>();

                foreach(JToken item in md)
                {
                    if((bool)item["is_dir"])
                    {
                        Directories.Add(GetName((string)item["path"]));
                    }
                    else
                    {
                        Files.Add(GetName((string)item["path"]));
                    }
                }

                // Recovers the folder from the request URL by removing the query and the fixed prefix,
                // and unescaping what is left.
                // A reply for an older path is dropped so slow answers cannot overwrite a newer
                // listing.
                string lookupDirectory = request.RequestUri.AbsoluteUri.Substring(0, request.RequestUri.AbsoluteUri.IndexOf("?"));
                // For example, a request ending "/1/metadata/dropbox/My%20Docs?oauth_..." gives
                // "My Docs", which is compared with the trimmed path stored by GetMetaData.
                lookupDirectory = Uri.UnescapeDataString(lookupDirectory.Replace(ApiAddress + "/1/metadata/dropbox/", ""));
                if (currentpath.Equals(lookupDirectory))
                {
                    OnMetaDataRecieved(Directories.ToArray(), Files.ToArray(), this);
                }
            }
            catch (Exception e)
            {
                OnMessage("Error reading folder.");
            }
        }

        #endregion

        #region ContentHandling

        string currentFile = null;
        /// <summary>
        /// The same string is the Dropbox path in the URL and the isolated-storage path written on
        /// completion; currentFile holds it, so only one download should be in flight at a time.
        /// </summary>
        public void DownloadFile(string file)
        {
            currentFile = file;
            // The path goes through UpperCaseUrlEncode before it is placed in the URL and signed.
            Uri contentUri = new Uri(ContentAddress + "/1/files/dropbox/" + UpperCaseUrlEncode(file));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(GenerateRequest(contentUri)));
            request.Method = "Get";
            request.BeginGetResponse(new AsyncCallback(DownloadFileCallback), request);
        }

        private void DownloadFileCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;

                WebResponse response = request.EndGetResponse(ar);

                using (Stream responseStream = response.GetResponseStream())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        byte[] buffer = new byte[1024];
                        int count;

                        // Copies the response in 1024-byte chunks until Read returns 0; the last
                        // Write of zero bytes adds nothing.
                        do
                        {
                            count = responseStream.Read(buffer, 0, buffer.Length);
                            memoryStream.Write(buffer, 0, count);
                        } while (count > 0);

                        DownloadCompleted(memoryStream.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                OnMessage("An error has occurred downloading the file, please try again later");
            }
        }

        private void DownloadCompleted(byte[] content)
        {
            // The storage work and the DownloadComplete event run on the Dispatch thread; the
            // callback thread returns as soon as this is queued.
            Dispatch.BeginInvoke(() =>
            {
                try
                {
                    using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The parent folder is created first so CreateFile has a place to write;
                        // CreateFile replaces any existing file of that name.
                        if (!iso.DirectoryExists(Path.GetDirectoryName(currentFile)))
                        {
                            iso.CreateDirectory(Path.GetDirectoryName(currentFile));
                        }
                        
                        using (IsolatedStorageFileStream isof = iso.CreateFile(currentFile))
                        {
                            isof.Write(content, 0, content.Length);
                        }
                        // Cleared only after a successful write; on failure it stays set, and the
                        // user sees a message box instead of the Message event.
                        currentFile = null;
                    }

                    OnDownloadComplete(this, EventArgs.Empty);
                }
                catch
                {
                    MessageBox.Show("An error has occurred downloading the file, please try again later");
                }
            });
        }

        public void UploadFile(string path, string filename, byte[] content)
        {
            // Needs a stored access secret; without one it reports through Message and sends
            // nothing.
            if (string.IsNullOrWhiteSpace(ApplicationSettings.DropBoxSecret))
            {
                OnMessage("You must set up a dropbox account in the settings before you can upload a file.");
                return;
            }

            Uri contentUri = new Uri(ContentAddress + "/1/files_put/dropbox/" + UpperCaseUrlEncode(filename));
            // Signed for PUT to match request.Method, because OAuth 1.0 includes the HTTP method
            // in the signature.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(GenerateRequest(contentUri, "PUT")));
            request.Method = "PUT";
            // The body is written in UploadFileRequestCallback; the request and the bytes travel
            // together as the async state.
            request.BeginGetRequestStream(UploadFileRequestCallback, new Deuce<HttpWebRequest, byte[]>(request, content));
        }

        private void UploadFileRequestCallback(IAsyncResult ar)
        {
            try
            {
                Deuce<HttpWebRequest, byte[]> de = (Deuce<HttpWebRequest, byte[]>)ar.AsyncState;
                // The using block closes the request stream before BeginGetResponse, so the body
                // is complete when the response is requested.
                using (Stream requestStream = de.One.EndGetRequestStream(ar))
                {
                    requestStream.Write(de.Two, 0, de.Two.Length);
                }

                de.One.BeginGetResponse(new AsyncCallback(UploadFileCallback), de.One);
            }
            catch (Exception e)
            {
                OnMessage("Error uploading file.");
            }
        }

        private void UploadFileCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;

                WebResponse response = request.EndGetResponse(ar);

                StreamReader responseStream = new StreamReader(response.GetResponseStream());

                string responseString = responseStream.ReadToEnd();
                response.Close();
                responseString = responseString ?? "";

                // Any reply that arrives without an exception counts as success; UploadComplete is
                // then raised on the Dispatch thread with a null sender.
                Dispatch.BeginInvoke(() =>
                {
                    OnUploadComplete(null, EventArgs.Empty);
                });
            }
            catch (Exception e)
            {
                OnMessage("Error uploading file.");
            }
        }

        private void UploadCompleted(bool value)
        {
            if (value)
            {
                OnUploadComplete(null, EventArgs.Empty);
            }
            else
            {
                MessageBox.Show("upload failed");
            }
        }
        #endregion

        private string GetName(string item)
        {
            return Path.GetFileName(item);
        }

        //Used to build the OAuth-signed URL for a request.
        private string GenerateRequest(Uri uri, string Method = "GET")
        {
            OAuthBase handler = new OAuthBase();

            string nonce = handler.GenerateNonce();
            string timeStamp = handler.GenerateTimeStamp();

            string normalizedUrl, normalizedRequestParameters;
            // Unlike Login, this signs with the stored access token and secret; Method must equal
            // the method the caller sets on the request.
            string signature = handler.GenerateSignature(uri,
                ApiKey, ApiSecret, ApplicationSettings.DropBoxToken, ApplicationSettings.DropBoxSecret, Method, timeStamp, nonce, OAuthBase.SignatureTypes.HMACSHA1, out normalizedUrl, out normalizedRequestParameters);

            signature = HttpUtility.UrlEncode(signature);

            // The result is the normalized URL, a '?', the normalized parameters, then
            // "&oauth_signature=" and the encoded signature.
            return normalizedUrl + "?" + normalizedRequestParameters + "&oauth_signature=" + signature;
        }

        /// <summary>
        /// Runs HttpUtility.UrlEncode, then upper-cases the two characters after each '%' and turns
        /// any remaining '+', '(' and ')' into %20, %28 and %29.
        /// </summary>
        private string UpperCaseUrlEncode(string s)
        {
            char[] temp = HttpUtility.UrlEncode(s).ToCharArray();
            // Stops two short of the end so temp[i + 2] stays in range; for example, "%2f" becomes
            // "%2F".
            for (int i = 0; i < temp.Length - 2; i++)
            {
                if (temp[i] == '%')
                {
                    temp[i + 1] = char.ToUpper(temp[i + 1]);
                    temp[i + 2] = char.ToUpper(temp[i + 2]);
                }
            }

            System.Text.StringBuilder tempsb = new System.Text.StringBuilder(new string(temp));

            Dictionary<string, string> encodeValues = new Dictionary<string, string>()
            {
                {"+", "%20"},
                {"(", "%28"},
                {")", "%29"}
            };

            // These replacements run after the upper-casing pass, and the escapes they insert
            // already use upper-case digits.
            foreach (string key in encodeValues.Keys)
            {
                tempsb.Replace(key, encodeValues[key]);
            }
            return tempsb.ToString();
        }
    }
}

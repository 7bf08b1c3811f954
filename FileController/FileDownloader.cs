/*
 * Downloads one file over HTTP into isolated storage and can resume from a byte count saved in the
 * application settings. DownloadFile finds or adds a FileDetails entry in the settings'
 * CurrentProgress list. DownloadFileDo starts the asynchronous request, and the callback copies
 * the response in 256-byte chunks, skipping bytes already saved and appending the rest. After each
 * written chunk it updates the entry's progress and hands it to ApplicationSettings. The Pause,
 * UserCancel and SystemCancel flags are checked between chunks, and the finally block chooses
 * between deleting, keeping or completing the entry. CurrentFile, currentLength and
 * previousProgress are single fields, so an instance tracks one file at a time.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace FileController
{
    public class FileDownloader
    {
        /// <summary>
        /// Entry being downloaded. DownloadFileDo sets it and both completion handlers read and
        /// update it, so starting another download on the same instance replaces it.
        /// </summary>
        private FileDetails CurrentFile;
        /// <summary>
        /// Bytes of the current file on disk; each download starts it from the entry's processed
        /// length.
        /// </summary>
        private long currentLength;
        /// <summary>
        /// Highest whole percentage reported so far. PercentageUpdate fires only when Progress
        /// rises above it, so each percent is announced at most once.
        /// </summary>
        public int previousProgress;

        /// <summary>
        /// While true, the copy loop sleeps in 100 ms steps after a chunk is read and before it is
        /// written, keeping the response and file open.
        /// </summary>
        public bool Pause { get; set; }
        /// <summary>
        /// Ends the copy loop, then deletes the partial file and removes its entry, and raises no
        /// event.
        /// </summary>
        public bool UserCancel { get; set; }
        /// <summary>
        /// Ends the copy loop but keeps the partial file and saves its entry, so a later
        /// DownloadFile call for the same paths resumes it.
        /// </summary>
        public bool SystemCancel { get; set; }

        /// <summary>
        /// Whole percent of the file on disk, floored from currentLength over CurrentFile.Length.
        /// </summary>
        public int Progress { get; private set; }

        #region Events

        public event EventHandler DownloadComplete;

        /// <summary>
        /// Raised only after the copy ends with no cancel and no error, once DateDownloaded has
        /// been saved.
        /// </summary>
        protected void OnCopyComplete(object sender, EventArgs e)
        {
            if (DownloadComplete != null)
                DownloadComplete(sender, e);
        }

        public event EventHandler PercentageUpdate;

        protected void OnPercentageUpdate(object sender, EventArgs e)
        {
            if (PercentageUpdate != null)
                PercentageUpdate(sender, e);
        }

        /// <summary>
        /// Carries the exception message when reading or writing fails during a copy.
        /// </summary>
        public event ServerMessagehandler ServerMessage;

        protected void OnServerMessage(string message)
        {
            if (ServerMessage != null)
                ServerMessage(message);
        }
        #endregion

        /// <summary>
        /// An entry is reused only when both PathFrom and PathTo match, ignoring case; its
        /// ProcessedLength then decides where the copy resumes. Without a match, a new entry with
        /// the given association is added.
        /// </summary>
        public void DownloadFile(string file, string location, FileAssociations fa)
        {
            FileSettings settings = ApplicationSettings.GetFileSettings();
            foreach (FileDetails fs in settings.CurrentProgress)
            {
                if (fs.PathFrom.Equals(file, StringComparison.OrdinalIgnoreCase) && fs.PathTo.Equals(location, StringComparison.OrdinalIgnoreCase))
                {
                    DownloadFileDo(fs);
                    return;
                }
            }

            FileDetails details = new FileDetails();
            details.PathFrom = file;
            details.PathTo = location;
            details.FileAssociation = fa;
            
            settings.CurrentProgress.Add(details);

            // Writes the settings back under the "FileProgress" key so the new entry is kept; a
            // reused entry is already in the list and is not written here.
            IsolatedStorageSettings.ApplicationSettings["FileProgress"] = settings;
            DownloadFileDo(details);
        }


        /// <summary>
        /// CurrentFile and currentLength are set before the request so the callback continues
        /// counting from the bytes already saved.
        /// </summary>
        private void  DownloadFileDo(FileDetails fp)
        {
 	        CurrentFile = fp;
            currentLength = fp.ProcessedLength;
            HttpWebRequest request = WebRequest.Create(new Uri(fp.PathFrom)) as HttpWebRequest;
            
            request.BeginGetResponse(new AsyncCallback(DownloadFileCallback), request);
        }

        /// <summary>
        /// BeginGetResponse calls this off the UI thread, which is why the message box is posted
        /// through the Dispatcher.
        /// </summary>
        private void DownloadFileCallback(IAsyncResult r)
        {
            WebResponse response = null;
            try
            {
                // Any failure getting the response shows a message and returns without touching
                // the entry or raising DownloadComplete or ServerMessage.
                response = (r.AsyncState as System.Net.HttpWebRequest).EndGetResponse(r) as HttpWebResponse;
            }
            catch (Exception)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show("File not found"));
                return;
            }
            IsolatedStorageFileStream myfile = null;
            string error = null;
            Stream stream = response.GetResponseStream();
            try
            {
                // A length of zero is taken to mean not yet known, so the server's ContentLength
                // is used; that value is -1 when the server sends none.
                if (CurrentFile.Length == 0)
                {
                    CurrentFile.Length = response.ContentLength;
                }

                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // With saved bytes the file is opened for append, so the new bytes follow the
                    // old ones; otherwise a new file is created.
                    if (CurrentFile.ProcessedLength > 0)
                    {
                        myfile = myIsolatedStorage.OpenFile(CurrentFile.PathTo, System.IO.FileMode.Append);
                    }
                    else
                    {
                        myfile = myIsolatedStorage.CreateFile(CurrentFile.PathTo);
                    }

                    // offset stays 0 throughout. read is the chunk size, and totalRead counts only
                    // this session's bytes, while currentLength also includes earlier sessions.
                    int offset = 0;
                    int read = 256;
                    long totalRead = 0;
                    int count;

                    byte[] buffer = new byte[read];
                    // Skips the bytes already saved so they are not written twice. A network stream
                    // cannot seek, so there they are read and dropped.
                    if (CurrentFile.ProcessedLength > 0 && stream.CanSeek)
                        stream.Seek(CurrentFile.ProcessedLength, SeekOrigin.Begin);
                    else
                    {
                        long skip = CurrentFile.ProcessedLength;
                        while (skip > 0 && (count = stream.Read(buffer, offset, (int)Math.Min(read, skip))) > 0)
                            skip -= count;
                    }

                    // A read of zero bytes means the response is finished and ends the copy.
                    while ((count = stream.Read(buffer, offset, read)) > 0)
                    {
                        // Blocks the callback's thread, not the caller's, until Pause is cleared.
                        while (Pause)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        // The check follows the read, so the chunk just read is dropped and
                        // ProcessedLength stays at the last written byte.
                        if (UserCancel || SystemCancel)
                            break;

                        myfile.Write(buffer, offset, count);
                        totalRead += count;
                        currentLength += count;

                        // Example: 512 bytes on disk of 2,000 gives 25.6, floored to 25.
                        Progress = (int)Math.Floor(((double)currentLength / CurrentFile.Length) * 100);
                        if (Progress > previousProgress)
                        {
                            previousProgress = Progress;
                            OnPercentageUpdate(this, new EventArgs());
                        }

                        // Shrinks the final read to the bytes left. Example: length 1,000 and 900
                        // read gives 100. An unknown length (-1) leaves the read size as it is.
                        if (CurrentFile.Length >= 0 && CurrentFile.Length - totalRead <= buffer.Length)
                        {
                            read = (int)(CurrentFile.Length - totalRead);
                        }

                        // The entry is handed to UpdateFileDetails after every chunk, so
                        // ProcessedLength always matches the bytes written and a later run can
                        // resume from there.
                        CurrentFile.Progress = Progress;
                        CurrentFile.ProcessedLength = currentLength;
                        ApplicationSettings.UpdateFileDetails(CurrentFile);
                    }
                }
            }
            catch (Exception x)
            {
                // A read or write error keeps the partial file and its entry, as a system cancel
                // does, and is reported through ServerMessage once the file is closed.
                error = x.Message;
            }
            finally
            {
                // Both streams are closed before the cancel handling below, so the file is no
                // longer open when it may be deleted.
                if (myfile != null)
                {
                    myfile.Close();
                }

                if (stream != null)
                {
                    stream.Close();
                }

                // A user cancel outranks an error: the file and entry go away and ServerMessage is
                // not raised.
                if (UserCancel)
                {
                    using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (myIsolatedStorage.FileExists(CurrentFile.PathTo))
                        {
                            myIsolatedStorage.DeleteFile(CurrentFile.PathTo);
                        }
                        ApplicationSettings.RemoveFileDetails(CurrentFile);
                    }
                }
                else
                {
                    // A system cancel saves the entry without raising any event; an error saves it
                    // and then reports the message.
                    if (SystemCancel || error != null)
                    {
                        ApplicationSettings.UpdateFileDetails(CurrentFile);
                        if (error != null)
                            OnServerMessage(error);
                    }
                    else
                    {
                        // Reached on normal completion only.
                        CurrentFile.DateDownloaded = DateTime.Now;
                        // The entry is saved with its date before DownloadComplete fires, so
                        // handlers see the finished state.
                        ApplicationSettings.UpdateFileDetails(CurrentFile);
                        OnCopyComplete(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Copies a WebClient percentage into the entry without saving it.
        /// </summary>
        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            CurrentFile.Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Same chunked copy as DownloadFileCallback but fed by a WebClient result. On error it
        /// removes the entry instead of showing a message, and it takes an unknown length from the
        /// stream's Length instead of ContentLength.
        /// </summary>
        void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ApplicationSettings.RemoveFileDetails(CurrentFile);
                return;
            }
            IsolatedStorageFileStream myfile = null;
            string error = null;
            Stream stream = e.Result;
            try
            {
                if (CurrentFile.Length == 0)
                {
                    CurrentFile.Length = e.Result.Length;
                }
                
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (CurrentFile.ProcessedLength > 0)
                    {
                        myfile = myIsolatedStorage.OpenFile(CurrentFile.PathTo, System.IO.FileMode.Append);
                    }
                    else
                    {
                        myfile = myIsolatedStorage.CreateFile(CurrentFile.PathTo);    
                    }
                    
                    int offset = 0;
                    int read = 256;
                    long totalRead = 0;
                    int count;

                    byte[] buffer = new byte[read];
                    if (CurrentFile.ProcessedLength > 0 && stream.CanSeek)
                        stream.Seek(CurrentFile.ProcessedLength, SeekOrigin.Begin);
                    else
                    {
                        long skip = CurrentFile.ProcessedLength;
                        while (skip > 0 && (count = stream.Read(buffer, offset, (int)Math.Min(read, skip))) > 0)
                            skip -= count;
                    }

                    while ((count = stream.Read(buffer, offset, read)) > 0)
                    {
                        while (Pause)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        if (UserCancel || SystemCancel)
                            break;

                        myfile.Write(buffer, offset, count);
                        totalRead += count;
                        currentLength += count;

                        Progress = (int)Math.Floor(((double)currentLength / CurrentFile.Length) * 100);
                        if (Progress > previousProgress)
                        {
                            previousProgress = Progress;
                            OnPercentageUpdate(this, new EventArgs());
                        }

                        if (CurrentFile.Length >= 0 && CurrentFile.Length - totalRead <= buffer.Length)
                        {
                            read = (int)(CurrentFile.Length - totalRead);
                        }

                        CurrentFile.Progress = Progress;
                        CurrentFile.ProcessedLength = currentLength;
                        ApplicationSettings.UpdateFileDetails(CurrentFile);
                    }
                }
            }
            catch (Exception x)
            {
                // The error keeps the partial file and entry and is reported in the finally block,
                // as in DownloadFileCallback.
                error = x.Message;
            }
            finally
            {
                if (myfile != null)
                {
                    myfile.Close();
                }

                if (stream != null)
                {
                    stream.Close();
                }

                if (UserCancel)
                {
                    using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (myIsolatedStorage.FileExists(CurrentFile.PathTo))
                        {
                            myIsolatedStorage.DeleteFile(CurrentFile.PathTo);
                        }

                        ApplicationSettings.RemoveFileDetails(CurrentFile);
                    }
                }
                else
                {
                    if (SystemCancel || error != null)
                    {
                        ApplicationSettings.UpdateFileDetails(CurrentFile);
                        if (error != null)
                            OnServerMessage(error);
                    }
                    else
                    {
                        // Normal completion stamps the date, saves the entry, then raises
                        // DownloadComplete.
                        CurrentFile.DateDownloaded = DateTime.Now;
                        ApplicationSettings.UpdateFileDetails(CurrentFile);
                        OnCopyComplete(this, new EventArgs());
                    }
                }
            }
        }
    }
}

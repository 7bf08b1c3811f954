/*
 * Keeps the latest folder listing fetched through a private DropBoxManager. The path passed to
 * GetMetaData waits in a field until the manager's event fires. When it fires, the path becomes
 * Currentpath alongside the new Directories and Files, and the event is passed on to this object's
 * subscribers.
 */
using System.Collections.Generic;
using AppCore;


namespace FileController
{
    public class DropBoxMeta
    {
        public event MetaDataHandler MetaDataRecieved;
        protected virtual void OnMetaDataRecieved(string[] Directories, string[] Files, object Manager)
        {
            if (MetaDataRecieved != null)
                MetaDataRecieved(Directories, Files, Manager);
        }

        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string UserToken { get; set; }
        public string UserSecret { get; set; }
        public string Currentpath { get; set; }

        public List<string> Directories { get; private set; }
        public List<string> Files { get; private set; }


        DropBoxManager manager = new DropBoxManager();
        /// <summary>
        /// Holds the path of the latest GetMetaData call until its results arrive; a second call
        /// before then replaces it.
        /// </summary>
        string requestedPath;

        public DropBoxMeta()
        {
            Directories = new List<string>();
            Files = new List<string>();
            // Subscribing in the constructor routes every listing the manager reports through
            // manager_MetaDataRecieved for this object's lifetime.
            manager.MetaDataRecieved += manager_MetaDataRecieved;
        }

        /// <summary>
        /// Hands the request on to a DropBoxManager; its listing refills Directories and Files, sets
        /// Currentpath and raises MetaDataRecieved.
        /// </summary>
        public void GetMetaData(string path, bool refresh)
        {
            requestedPath = path;
            manager.GetMetaData(path, refresh);
        }

        void manager_MetaDataRecieved(string[] directories, string[] files, object Manager)
        {
            // Clearing first leaves only this listing in the lists, and they are filled before the
            // event is raised so subscribers can read them; AddRange throws ArgumentNullException
            // on a null array.
            Directories.Clear();
            Directories.AddRange(directories);
            Files.Clear();
            Files.AddRange(files);
            Currentpath = requestedPath;
            OnMetaDataRecieved(directories, files, Manager);
        }


    }
}

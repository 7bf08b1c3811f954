using System.Collections.Generic;
using AppCore;


namespace FileController
{
    public class DropBoxMeta
    {
        public event MetaDataHandler MetaDataRecieved;
        /// <summary>
        /// Raised with the directory and file names of a listing plus the manager object; nothing
        /// is raised when no handler is attached.
        /// </summary>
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

        /// <summary>
        /// The lists are created once in the constructor and only their contents change, so callers
        /// may hold the references.
        /// </summary>
        public List<string> Directories { get; private set; }
        public List<string> Files { get; private set; }


        public DropBoxMeta()
        {
            Directories = new List<string>();
            Files = new List<string>();
        }

        /// <summary>
        /// Empty body: no listing is fetched and MetaDataRecieved is never raised from here.
        /// </summary>
        public void GetMetaData(string path, bool refresh)
        {

        }


    }
}

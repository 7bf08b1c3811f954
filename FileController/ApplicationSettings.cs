/*
 * Keeps file-progress records and four account strings in the application's isolated-storage
 * settings. All FileDetails records sit in one FileSettings object under the "FileProgress" key.
 * Add, update and remove each read that object through GetFileSettings, change its CurrentProgress
 * list, write it back and save. Those three steps run under one shared lock so concurrent edits
 * don't overwrite each other's list. Each string property maps to its own key and is saved as soon
 * as it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using AppCore;

namespace FileController
{
    public class ApplicationSettings
    {
        /// <summary>
        /// Serializes the read-change-save sequences in AddFileDetails, UpdateFileDetails and
        /// RemoveFileDetails.
        /// </summary>
        private static object SettingsLock = new object();

        //Get the current file settings file from isolated storage
        public static FileSettings GetFileSettings()
        {
            //Get the current file list if one exists.
            FileSettings fileSettings = null;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<FileSettings>("FileProgress", out fileSettings);
            // TryGetValue leaves null when the key is absent, so first use yields an empty
            // FileSettings rather than null; nothing is stored until a caller writes it back.
            if (fileSettings == null)
                fileSettings = new FileSettings();
            return fileSettings;
        }

        public static void SetFileSettings(FileSettings fs)
        {
            IsolatedStorageSettings.ApplicationSettings["FileProgress"] = fs;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public static void AddFileDetails(FileDetails fp)
        {
            lock (SettingsLock)
            {
                FileSettings fileSettings = GetFileSettings();
                // IndexOf matches through FileDetails' Equals, so a record already present is not
                // added twice, though the settings are still written and saved.
                if (fileSettings.CurrentProgress.IndexOf(fp) < 0)
                    fileSettings.CurrentProgress.Add(fp);
                IsolatedStorageSettings.ApplicationSettings["FileProgress"] = fileSettings;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public static void UpdateFileDetails(FileDetails fp)
        {  
            lock(SettingsLock) 
            {
                FileSettings fileSettings = GetFileSettings();
                // Replaces the matching entry in place; fp must already be in the list, because
                // IndexOf returns -1 otherwise and indexing with -1 throws
                // ArgumentOutOfRangeException.
                fileSettings.CurrentProgress[fileSettings.CurrentProgress.IndexOf(fp)] = fp;
                IsolatedStorageSettings.ApplicationSettings["FileProgress"] = fileSettings;
                IsolatedStorageSettings.ApplicationSettings.Save(); 
            }
        }
        
        public static void RemoveFileDetails(FileDetails fp)
        {
            lock (SettingsLock)
            {
                FileSettings fileSettings = GetFileSettings();
                // Remove does nothing when no entry equals fp, yet the unchanged settings are
                // still saved.
                fileSettings.CurrentProgress.Remove(fp);
                IsolatedStorageSettings.ApplicationSettings["FileProgress"] = fileSettings;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }


        /// <summary>
        /// Application Settings
        /// </summary>
        public static string DropBoxUser
        {
            get
            {
                // A missing key makes the indexer throw KeyNotFoundException, and a stored null
                // throws on ToString; both land in the catch, so an unset value reads as an empty
                // string.
                try
                {
                    return IsolatedStorageSettings.ApplicationSettings["DropBoxUser"].ToString();
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                // Save runs on every set, so each value reaches storage at once instead of waiting
                // for a batch write.
                IsolatedStorageSettings.ApplicationSettings["DropBoxUser"] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
        public static string DropBoxPassword
        {
            get
            {
                try
                {
                    return IsolatedStorageSettings.ApplicationSettings["DropBoxPassword"].ToString();
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings["DropBoxPassword"] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public static string DropBoxToken
        {
            get
            {
                try
                {
                    return IsolatedStorageSettings.ApplicationSettings["DropBoxToken"].ToString();
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings["DropBoxToken"] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        public static string DropBoxSecret
        {
            get
            {
                try
                {
                    return IsolatedStorageSettings.ApplicationSettings["DropBoxSecret"].ToString();
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings["DropBoxSecret"] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
    }
}

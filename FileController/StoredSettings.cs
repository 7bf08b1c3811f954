/*
 * Holds the list of file transfers in progress. Each FileDetails records a source and destination
 * path, a total and processed length, a progress value, a date and a category. FileDetails
 * instances compare equal by source path alone, ignoring case under the current culture. List
 * lookups such as Contains or IndexOf therefore find an entry by where it came from, whatever its
 * destination.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using AppCore;


namespace FileController
{
    public class FileSettings
    {
        /// <summary>
        /// Starts empty, so CurrentProgress is not null unless a caller assigns null through the
        /// setter.
        /// </summary>
        private List<FileDetails> currentProgress = new List<FileDetails>();

        /// <summary>
        /// Progress List, controlls all files being downloaded
        /// </summary>
        public List<FileDetails> CurrentProgress
        {
            get { return currentProgress; }
            set { currentProgress = value; }
        }
    }

    public class FileDetails
    {
        int progress = 0;

        public string PathFrom { get; set; }

        public string PathTo { get; set; }

        public long Length { get; set; }

        public long ProcessedLength { get; set; }

        public int Progress { get { return progress; } set { progress = value; } }

        public DateTime DateDownloaded { get; set; }
        
        public FileAssociations FileAssociation { get; set; }
        

        /// <summary>
        /// Only PathFrom decides equality. Two entries with the same source path but different
        /// destinations, lengths or progress count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is FileDetails)
	        {
                if (PathFrom.Equals(((FileDetails)obj).PathFrom, StringComparison.CurrentCultureIgnoreCase))
                    return true;
                else
                    return false;
	        }
            else
                return false;
            
        }
        public override int GetHashCode()
        {
            // Hashes PathFrom ignoring case, as Equals compares it. A null PathFrom throws in both
            // Equals and GetHashCode.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(PathFrom);
        }
    }
}

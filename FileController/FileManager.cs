/*
 * Wraps the application's isolated storage for the rest of the program. It lists directories and
 * files, hiding support files and thumbnails, and it saves, moves and deletes files, loads images,
 * builds thumbnails, totals file statistics and combines paths. Each method opens its own store
 * handle and disposes it before returning; only GetFileStream hands an open stream back to its
 * caller. Directory paths end with "/" and the root is the empty string, so names from
 * GetDirectories and GetFiles can be appended straight to the directory they came from. A
 * thumbnail lives beside its image as "__" plus the image's name, and DeleteFile, MoveFile,
 * DeleteDirectory and GetImageIcon all follow that naming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace FileController
{
    public class FileManager
    {
        /// <summary>
        /// At the root, hides folders created by other components. Any storage error yields an
        /// empty array.
        /// </summary>
        public static string[] GetDirectories(string currentDir)
        {
            string[] dirs;
            try
            {
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (string.IsNullOrEmpty(currentDir))
                    {
                        // With no pattern the store lists only the directories at its root, so
                        // this branch never walks down into subfolders.
                        var dirs_raw = myIsolatedStorage.GetDirectoryNames();
                        List<string> new_dir = new List<string>();
                        if (dirs_raw != null)
                        {
                            foreach (string d in dirs_raw)
                            {
                                // These are exact, case-sensitive matches, so a folder with one of
                                // these names in a different case is still listed.
                                if (d != "Shared" && d != "_AdDuplex" && d != "AdData" && d != "TSTheme")
                                {
                                    new_dir.Add(d);
                                }
                            }
                        }
                        dirs = new_dir.ToArray();

                    }
                    else
                    {
                        // Storage searches use wildcard patterns, so the path is expected to end
                        // with "/".
                        dirs = myIsolatedStorage.GetDirectoryNames(currentDir + "*");
                    }

                }
            }
            catch
            {
                // Covers failures in opening the store as well as patterns the store rejects.
                dirs = new string[0];
            }
            return dirs;
            
        }

        public static void CreateDirectory(string directory)
        {
            // Null or empty means the root, which always exists.
            if (string.IsNullOrEmpty(directory))
                return;
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                myIsolatedStorage.CreateDirectory(directory);
            }
            
        }

        public static void DeleteDirectory(string directory)
        {
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (myIsolatedStorage.DirectoryExists(directory))
                {
                    // Only thumbnail files starting with "__" are deleted, so the directory delete
                    // fails if other files remain.
                    var files = myIsolatedStorage.GetFileNames(directory + "/*");
                    foreach(string file in files)
                    {
                        if (file.StartsWith("__"))
                        {
                            myIsolatedStorage.DeleteFile(directory + "/" + file);
                        }
                    }
                    // Subdirectories are not removed first, so they must already be gone for this
                    // delete to succeed.
                    myIsolatedStorage.DeleteDirectory(directory);
                }
            }
        }

        public static void RenameDirectory(string directory, string dest)
        {
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // A source that does not exist is ignored silently.
                    if (myIsolatedStorage.DirectoryExists(directory))
                    {
                        myIsolatedStorage.MoveDirectory(directory, dest);
                    }
                }
                catch (Exception x)
                {
                    // Rethrowing keeps the original exception and stack, so a failed move, such as
                    // onto an existing name, reaches the caller.
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Hides thumbnails and the named support files. Any error yields an empty array.
        /// </summary>
        public static string[] GetFiles(string directory)
        {
            try
            {
                List<string> _return = new List<string>();
                string[] return_files = null;
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (string.IsNullOrEmpty(directory))
                    {
                        return_files = myIsolatedStorage.GetFileNames();
                    }
                    else
                    {
                        // As in GetDirectories, the directory must end with "/" for the pattern to
                        // list its contents.
                        return_files = myIsolatedStorage.GetFileNames(directory + "*");
                    }
                }

                if (return_files != null)
                {
                    // The store is already disposed here; only the name array is filtered.
                    foreach (string file in return_files)
                    {
                        // Every name starting with "__" is dropped, not only thumbnails, and the
                        // other exclusions match whole names exactly and are case-sensitive.
                        if (!file.StartsWith("__") && file != "google.cache" && file != "google.statistics" && file != "AdRotatorSettings" && file != "cid.txt")
                        {
                            _return.Add(file);
                        }
                    }
                }

                return _return.ToArray();
            }
            catch (Exception)
            {
            }
            return new string[0];
        }

        public static void SaveFile(string filename, Stream file)
        {
            try
            {

                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Create truncates an existing file, so none of its old bytes remain.
                    using (file)
                    using (IsolatedStorageFileStream myfile = myIsolatedStorage.OpenFile(filename, System.IO.FileMode.Create))
                    {
                        // The whole source is held in one array before writing, so memory use
                        // grows with the file size.
                        byte[] bytes = StreamHelper.ReadToEnd(file);
                        myfile.Write(bytes, 0, bytes.Length);
                        file.Close();
                        myfile.Close();
                    }
                }
            }
            catch
            {
                // The caller learns that the file was not saved.
                throw;
            }
            
        }

        public static void DeleteFile(string file)
        {
            try
            {
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (myIsolatedStorage.FileExists(file))
                    {
                        // A missing file is skipped without error, and its thumbnail is then left
                        // in place.
                        myIsolatedStorage.DeleteFile(file);

                        // Thumbnails sit beside their image as "__" plus the file name, and are
                        // removed along with it.
                        string imagename = Path.GetDirectoryName(file) + "/__" + Path.GetFileName(file);
                        if (myIsolatedStorage.FileExists(imagename))
                        {
                            myIsolatedStorage.DeleteFile(imagename);
                        }

                    }
                }
            }
            catch (Exception x)
            {
                throw;
            }
        }

        public static void MoveFile(string source, string dest)
        {
            try
            {
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing source returns without touching the destination.
                    if (!myIsolatedStorage.FileExists(source))
                        return;
                    using (IsolatedStorageFileStream sourceFile = myIsolatedStorage.OpenFile(source, System.IO.FileMode.Open))
                    // Copies and then deletes the source, which also removes the source's
                    // thumbnail. Create truncates an existing destination.
                    using (IsolatedStorageFileStream myfile = myIsolatedStorage.OpenFile(dest, System.IO.FileMode.Create))
                    {
                        byte[] bytes = StreamHelper.ReadToEnd(sourceFile);
                        myfile.Write(bytes, 0, bytes.Length);
                        sourceFile.Close();
                        myfile.Close();
                    }

                    // Both streams are closed by the time this runs, so the source file can be
                    // deleted. No thumbnail is carried over; GetImageIcon builds one at the
                    // destination when it is next asked for.
                    DeleteFile(source);
                }
            }
            catch (Exception x)
            {
                throw;
            }
        }

        public static BitmapImage GetImageFile(string file)
        {
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Null covers both a missing file and, below, an empty one.
                if (!myIsolatedStorage.FileExists(file))
                    return null;
                BitmapImage image = new BitmapImage();
                
                using (IsolatedStorageFileStream stream = myIsolatedStorage.OpenFile(file, System.IO.FileMode.Open))
                {
                    if (stream.Length == 0)
                        return null;
                    // SetSource runs while the stream is open, because the using block disposes
                    // the stream right after.
                    image.SetSource(stream);
                }

                return image;
            }
        }

        /// <summary>
        /// Builds the thumbnail once and then always loads it from the "__" file.
        /// </summary>
        public static BitmapImage GetImageIcon(string file)
        {
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!myIsolatedStorage.FileExists(file))
                    return null;

                string thumb_file = Path.GetDirectoryName(file) + "/__" + Path.GetFileName(file);


                // The thumbnail is built only when missing, so a later change to the image keeps
                // the old thumbnail until DeleteFile removes it.
                if (!myIsolatedStorage.FileExists(thumb_file))
                {
                    BitmapImage i = new BitmapImage();
                    using (IsolatedStorageFileStream stream = myIsolatedStorage.OpenFile(file, System.IO.FileMode.Open))
                    {
                        // An empty image is not decoded, and the bitmap stays without content.
                        if (stream.Length != 0)
                            i.SetSource(stream);
                    }

                    var wbm = new WriteableBitmap(i);

                    int height = i.PixelHeight;
                    int width = i.PixelWidth;

                    using (IsolatedStorageFile myIsolatedStorageWrite = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // CreateNew is used because this branch only runs when the thumbnail file
                        // does not exist.
                        using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(thumb_file, System.IO.FileMode.CreateNew, myIsolatedStorageWrite))
                        {

                            double max_w = 200.0;
                            double max_h = 200.0;
                            double hval = 1.0;
                            double wval = 1.0;
                            // The smaller scale is used, so the thumbnail fits within 200 by 200. Example:
                            // 800 by 400 gives a scale of 0.25, so the thumbnail is 200 by 100.
                            if (height > max_h)
                                hval = (max_h / height);
                            // Images within 200 by 200 keep both scales at 1, so a 100 by 50 image
                            // keeps its size.
                            if (width > max_w)
                                wval = (max_w / width);

                            double smallest_perc = Math.Min(wval, hval);

                            // Convert.ToInt32 rounds to the nearest integer, with halves going to
                            // the even number. Example: 300 by 150 gives a scale of about 0.667
                            // and a thumbnail of 200 by 100.
                            int IWidth = Convert.ToInt32(width * smallest_perc);
                            int IHeight = Convert.ToInt32(height * smallest_perc);

                            // Saved as a JPEG at quality 70.
                            wbm.SaveJpeg(stream, IWidth, IHeight, 0, 70);

                            stream.Close();
                        }
                    }
                }

                
                BitmapImage image = new BitmapImage();
                // Reads the thumbnail back whether it was just written or already existed.
                using (IsolatedStorageFileStream stream = myIsolatedStorage.OpenFile(thumb_file, System.IO.FileMode.Open))
                {
                    if (stream.Length == 0)
                        return null;
                    image.SetSource(stream);
                }

                return image;
                
            }
        }

        public static Stream GetFileStream(string file)
        {
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Null signals a missing file; no exception is raised for it.
                if (!myIsolatedStorage.FileExists(file))
                    return null;

                // The caller owns the returned stream and must close it.
                IsolatedStorageFileStream stream = myIsolatedStorage.OpenFile(file, System.IO.FileMode.Open);
                return stream;

            }
        }

        /// <summary>
        /// Recursively adds the file count and the size in thousands of bytes to stats. Each file's
        /// size is rounded down separately, so files under 1,000 bytes add 0.
        /// </summary>
        public static Deuce<int, long> GenerateFileStats(string directory, Deuce<int, long> stats)
        {

            // Works depth first: each subdirectory's totals go into the same stats object before
            // this directory's files are counted.
            foreach (var d in GetDirectories(directory))
            {
                // Keeps the trailing "/" convention; from the root "" this gives "photos/".
                GenerateFileStats(directory + d + "/", stats);
            }

            try
            {
                using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (var file in GetFiles(directory))
                    {
                        // A file that fails to open is passed over; the rest are still counted.
                        try
                        {
                            using (Stream stream = myIsolatedStorage.OpenFile(directory + file, System.IO.FileMode.Open))
                            {
                                // The count only rises once the file has opened, so a file that
                                // fails to open adds nothing to either total.
                                stats.One++;
                                stats.Two = stats.Two + (stream.Length / 1000);

                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Returns the same object it was given, now updated.
            return stats;
        }

        /// <summary>
        /// Treats a combined result of "/" as the root, which is the empty string.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            // Path.Combine returns path2 unchanged when path2 is rooted. Example: ("", "/") gives
            // "/", which the check below turns into the root.
            string result = System.IO.Path.Combine(path1, path2);
            if (result == @"/")
            {
                result = "";
            }
            return result;
        }

        public static string WebCombine(string path1, string path2)
        {
            string[] path1_split = path1.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
            if(path1_split.Length > 2 && path1_split[path1_split.Length - 1].Contains("."))
            {
                path1 = "";
                bool first = true;
                for (int x = 0; x < path1_split.Length - 1; x++)
                {
                    if (first)
                    {
                        path1 = path1_split[x] + @"//";
                        first = false;
                        continue;
                    }
                    path1 += path1_split[x] + @"/";
                }
            }

            if(path1.EndsWith(@"\") || path1.EndsWith(@"/"))
            {
                path1 = path1.Remove(path1.Length - 1, 1);
            }

            if (path2.StartsWith(@"\") || path2.StartsWith(@"/"))
            {
                path2 = path2.Remove(0, 1); ;
            }

            
            return path1 + @"/" + path2;
        }

        /// <summary>
        /// Drops the last segment and keeps a trailing "/". Example: "a/b/c" gives "a/b/", and a
        /// single segment gives "".
        /// </summary>
        public static string UpPath(string path)
        {
            // Empty pieces are dropped, so a leading slash is lost: "/a/b" gives "a/".
            string[] split = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string ret_val = "";
            for (int x = 0; x < split.Length - 1; x++)
            {
                ret_val += split[x] + @"/";
            }

            return ret_val;
        }

        
    }
}

/*
 * Keeps a list of file-extension associations, each naming a category and an icon, in isolated
 * storage application settings under the key "FileAssociation". The first read seeds it with a
 * built-in default list. Static methods read, add, replace and remove entries, and entries match
 * by extension ignoring case. The three mutators load the list through GetFileAssociation and
 * store it back under a shared lock. GetAssociation maps a path's extension to its entry or to a
 * Storage fallback, and ReBuildFileAssociations uses it to recompute the category of every
 * in-progress file. A separate helper turns objects into DataContract XML strings and back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using AppCore;
using System.Windows.Media;

namespace FileController
{
    /// <summary>
    /// Marked as a data contract so the association list can be serialized. Only members with
    /// DataMember are written, so the two brush properties are not stored.
    /// </summary>
    [DataContract]
    public class FileAssociation
    {
        /// <summary>
        /// Both brushes come from ThemeManager on every get and carry no DataMember, so they follow
        /// the current theme and are never saved with the entry.
        /// </summary>
        public SolidColorBrush AccentBrush
        {
            get
            {
                return ThemeManager.GetAccentBrush();
            }
        }
        public SolidColorBrush FontBrush
        {
            get
            {
                return ThemeManager.GetFontBrush();
            }
        }

        /// <summary>
        /// File extention associated with this file i.e. (.AVI)
        /// </summary>
        [DataMember]
        public string Extention { get; set; }

        /// <summary>
        /// Category of the files with this extention
        /// </summary>
        [DataMember]
        public FileAssociations Association { get; set; }
        
        /// <summary>
        /// Icon shown for the files with this extention
        /// </summary>
        [DataMember]
        public Icons Icon { get; set; }

        /// <summary>
        /// Builds a key-only instance for lookups. Association and Icon keep their enum defaults,
        /// and only Extention matters to Equals and GetHashCode.
        /// </summary>
        public FileAssociation(string ext)
        {
            Extention = ext;
        }


        public FileAssociation(string ext, FileAssociations fa, Icons ico)
        {
            Extention = ext;
            Association = fa;
            Icon = ico;
        }

        /// <summary>
        /// Two associations are equal when their extensions match ignoring case, so ".avi" finds
        /// the stored ".AVI" entry. Association and Icon are not compared. A null Extention on this
        /// instance throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FileAssociation && Extention.Equals(((FileAssociation)obj).Extention, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hashes the extension ignoring case, as Equals compares it.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Extention);
        }
    }

    /// <summary>
    /// Static access point to the stored association list; it holds no instance state.
    /// </summary>
    public class ValidFiles
    {
        /// <summary>
        /// Shared by Setup and the three mutators, so each load-modify-store sequence on the
        /// settings entry runs on one thread at a time. Monitor locks are reentrant, so Setup can
        /// take the lock again when a mutator reaches it through GetFileAssociation.
        /// </summary>
        static object FileAssociationLock = new object();

        // All file associations, the defaults are stored when none exist yet
        public static ObservableCollection<FileAssociation> GetFileAssociation()
        {
            ObservableCollection<FileAssociation> rtn_FileAssociation;
            // TryGetValue leaves the out value null when the key is missing. That sends the first
            // caller into Setup to seed and store the defaults.
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<ObservableCollection<FileAssociation>>("FileAssociation", out rtn_FileAssociation);
            if (rtn_FileAssociation == null)
            {
                // A fresh empty collection is seeded, so the first read returns the defaults
                // rather than an empty list.
                return Setup(new ObservableCollection<FileAssociation>());
            }
            else
            {
                return rtn_FileAssociation;
            }
        }

        /// <summary>
        /// Appends the built-in extension list to the given collection, stores it under
        /// "FileAssociation" and returns it. It makes no duplicate checks, so it relies on being
        /// handed an empty collection.
        /// </summary>
        static ObservableCollection<FileAssociation> Setup(ObservableCollection<FileAssociation> settings)
        {
            lock (FileAssociationLock)
            {
                #region Extention List
                // Extensions are written in upper case with a leading dot. Lookups still match
                // lower-case paths because Equals ignores case.
                settings.Add(new FileAssociation(".AC3", FileAssociations.Audio, Icons.AC3));
                settings.Add(new FileAssociation(".ACE", FileAssociations.Storage, Icons.ACE));
                settings.Add(new FileAssociation(".ADE", FileAssociations.Storage, Icons.ADE));
                settings.Add(new FileAssociation(".ADP", FileAssociations.Storage, Icons.ADP));
                settings.Add(new FileAssociation(".AI", FileAssociations.Storage, Icons.AI));
                settings.Add(new FileAssociation(".AIFF", FileAssociations.Storage, Icons.AIFF));
                settings.Add(new FileAssociation(".AU", FileAssociations.Storage, Icons.AU));
                settings.Add(new FileAssociation(".AVI", FileAssociations.Video, Icons.AVI));

                settings.Add(new FileAssociation(".BAT", FileAssociations.Text, Icons.BAT));
                settings.Add(new FileAssociation(".BIN", FileAssociations.Storage, Icons.BIN));
                settings.Add(new FileAssociation(".BMP", FileAssociations.Image, Icons.BMP));
                settings.Add(new FileAssociation(".BUP", FileAssociations.Storage, Icons.BUP));

                settings.Add(new FileAssociation(".CAB", FileAssociations.Storage, Icons.CAB));
                settings.Add(new FileAssociation(".CAT", FileAssociations.Storage, Icons.CAT));
                settings.Add(new FileAssociation(".CHM", FileAssociations.Storage, Icons.CHM));
                settings.Add(new FileAssociation(".CSS", FileAssociations.Text, Icons.CSS));
                settings.Add(new FileAssociation(".CUE", FileAssociations.Storage, Icons.CUE));

                settings.Add(new FileAssociation(".DAT", FileAssociations.Storage, Icons.DAT));
                settings.Add(new FileAssociation(".DCR", FileAssociations.Storage, Icons.DCR));
                settings.Add(new FileAssociation(".DER", FileAssociations.Storage, Icons.DER));
                settings.Add(new FileAssociation(".DIC", FileAssociations.Storage, Icons.DIC));
                settings.Add(new FileAssociation(".DIVX", FileAssociations.Video, Icons.DIVX));
                settings.Add(new FileAssociation(".DIZ", FileAssociations.Storage, Icons.DIZ));
                settings.Add(new FileAssociation(".DLL", FileAssociations.Storage, Icons.DLL));
                settings.Add(new FileAssociation(".DOC", FileAssociations.Storage, Icons.DOC));
                settings.Add(new FileAssociation(".DOCX", FileAssociations.Storage, Icons.DOCX));
                settings.Add(new FileAssociation(".DOS", FileAssociations.Storage, Icons.DOS));
                settings.Add(new FileAssociation(".DVD", FileAssociations.Storage, Icons.DVD));
                settings.Add(new FileAssociation(".DWG", FileAssociations.Storage, Icons.DWG));
                settings.Add(new FileAssociation(".DWT", FileAssociations.Storage, Icons.DWT));

                settings.Add(new FileAssociation(".EMF", FileAssociations.Storage, Icons.EMF));
                settings.Add(new FileAssociation(".EXC", FileAssociations.Storage, Icons.EXC));

                settings.Add(new FileAssociation(".FON", FileAssociations.Storage, Icons.FON));

                settings.Add(new FileAssociation(".GIF", FileAssociations.Storage, Icons.GIF));

                settings.Add(new FileAssociation(".HLP", FileAssociations.Storage, Icons.HLP));
                settings.Add(new FileAssociation(".HTML", FileAssociations.Text, Icons.HTML));

                settings.Add(new FileAssociation(".IFO", FileAssociations.Text, Icons.IFO));
                settings.Add(new FileAssociation(".INF", FileAssociations.Storage, Icons.INF));
                settings.Add(new FileAssociation(".INI", FileAssociations.Text, Icons.INI));
                settings.Add(new FileAssociation(".INS", FileAssociations.Storage, Icons.INS));
                settings.Add(new FileAssociation(".IP", FileAssociations.Storage, Icons.IP));
                settings.Add(new FileAssociation(".ISO", FileAssociations.Storage, Icons.ISO));
                settings.Add(new FileAssociation(".ISP", FileAssociations.Storage, Icons.ISP));

                settings.Add(new FileAssociation(".JAVA", FileAssociations.Text, Icons.JAVA));
                settings.Add(new FileAssociation(".JFIF", FileAssociations.Storage, Icons.JFIF));
                settings.Add(new FileAssociation(".JPEG", FileAssociations.Image, Icons.JPEG));
                settings.Add(new FileAssociation(".JPG", FileAssociations.Image, Icons.JPG));

                settings.Add(new FileAssociation(".LOG", FileAssociations.Text, Icons.LOG));

                settings.Add(new FileAssociation(".M4A", FileAssociations.Storage, Icons.M4A));
                settings.Add(new FileAssociation(".MID", FileAssociations.Storage, Icons.MID));
                settings.Add(new FileAssociation(".MMF", FileAssociations.Storage, Icons.MMF));
                settings.Add(new FileAssociation(".MMM", FileAssociations.Storage, Icons.MMM));
                settings.Add(new FileAssociation(".MOV", FileAssociations.Storage, Icons.MOV));
                settings.Add(new FileAssociation(".MOVIE", FileAssociations.Storage, Icons.MOVIE));
                settings.Add(new FileAssociation(".MP2", FileAssociations.Storage, Icons.MP2));
                settings.Add(new FileAssociation(".MP2V", FileAssociations.Storage, Icons.MP2V));
                settings.Add(new FileAssociation(".MP3", FileAssociations.Audio, Icons.MP3));
                settings.Add(new FileAssociation(".MP4", FileAssociations.Video, Icons.MP4));
                settings.Add(new FileAssociation(".MPE", FileAssociations.Storage, Icons.MPE));
                settings.Add(new FileAssociation(".MPEG", FileAssociations.Video, Icons.MPEG));
                settings.Add(new FileAssociation(".MPG", FileAssociations.Storage, Icons.MPG));
                settings.Add(new FileAssociation(".MPV2", FileAssociations.Storage, Icons.MPV2));

                settings.Add(new FileAssociation(".NFO", FileAssociations.Storage, Icons.NFO));

                settings.Add(new FileAssociation(".PDD", FileAssociations.Storage, Icons.PDD));
                settings.Add(new FileAssociation(".PDF", FileAssociations.Storage, Icons.PDF));
                settings.Add(new FileAssociation(".PHP", FileAssociations.Storage, Icons.PHP));
                settings.Add(new FileAssociation(".PNG", FileAssociations.Image, Icons.PNG));
                settings.Add(new FileAssociation(".PPT", FileAssociations.Storage, Icons.PPT));
                settings.Add(new FileAssociation(".PPTX", FileAssociations.Storage, Icons.PPTX));
                settings.Add(new FileAssociation(".PSD", FileAssociations.Storage, Icons.PSD));

                settings.Add(new FileAssociation(".RAR", FileAssociations.Storage, Icons.RAR));
                settings.Add(new FileAssociation(".REG", FileAssociations.Storage, Icons.REG));
                settings.Add(new FileAssociation(".RTF", FileAssociations.Storage, Icons.RTF));

                settings.Add(new FileAssociation(".SCP", FileAssociations.Storage, Icons.SCP));

                settings.Add(new FileAssociation(".THEME", FileAssociations.Storage, Icons.THEME));
                settings.Add(new FileAssociation(".TIF", FileAssociations.Image, Icons.TIF));
                settings.Add(new FileAssociation(".TIFF", FileAssociations.Image, Icons.TIFF));
                settings.Add(new FileAssociation(".TLB", FileAssociations.Storage, Icons.TLB));
                settings.Add(new FileAssociation(".TTF", FileAssociations.Storage, Icons.TTF));
                settings.Add(new FileAssociation(".TXT", FileAssociations.Text, Icons.TXT));

                settings.Add(new FileAssociation(".UIS", FileAssociations.Storage, Icons.UIS));
                settings.Add(new FileAssociation(".URL", FileAssociations.Text, Icons.URL));

                settings.Add(new FileAssociation(".VBS", FileAssociations.Storage, Icons.VBS));
                settings.Add(new FileAssociation(".VCR", FileAssociations.Storage, Icons.VCR));
                settings.Add(new FileAssociation(".VOB", FileAssociations.Storage, Icons.VOB));

                settings.Add(new FileAssociation(".WAV", FileAssociations.Audio, Icons.WAV));
                settings.Add(new FileAssociation(".WBA", FileAssociations.Storage, Icons.WBA));
                settings.Add(new FileAssociation(".WMA", FileAssociations.Audio, Icons.WMA));
                settings.Add(new FileAssociation(".WMV", FileAssociations.Video, Icons.WMV));
                settings.Add(new FileAssociation(".WPL", FileAssociations.Storage, Icons.WPL));
                settings.Add(new FileAssociation(".WRI", FileAssociations.Storage, Icons.WRI));
                settings.Add(new FileAssociation(".WTX", FileAssociations.Storage, Icons.WTX));

                settings.Add(new FileAssociation(".XLS", FileAssociations.Storage, Icons.XLS));
                settings.Add(new FileAssociation(".XLSX", FileAssociations.Storage, Icons.XLSX));
                settings.Add(new FileAssociation(".XML", FileAssociations.Text, Icons.XML));
                settings.Add(new FileAssociation(".XSL", FileAssociations.Text, Icons.XSL));

                settings.Add(new FileAssociation(".ZAP", FileAssociations.Storage, Icons.ZAP));
                settings.Add(new FileAssociation(".ZIP", FileAssociations.Storage, Icons.ZIP));
                #endregion

                // Storing the filled collection lets later GetFileAssociation calls find it
                // instead of seeding again.
                IsolatedStorageSettings.ApplicationSettings["FileAssociation"] = settings;
            }
            return settings;
        }
       
        /// <summary>
        /// Adds fa only when no entry with the same extension, ignoring case, is present, then
        /// stores the list back. An existing entry is left unchanged; UpdateFileAssociation changes
        /// its category or icon.
        /// </summary>
        public static void AddFileAssociation(FileAssociation fa)
        {
            lock (FileAssociationLock)
            {
                // GetFileAssociation runs inside this lock. If no list is stored yet, the defaults
                // are seeded first and fa is added to them.
                ObservableCollection<FileAssociation> setting = GetFileAssociation();
                if (setting.IndexOf(fa) < 0)
                    setting.Add(fa);

                // Stored back even when nothing was added, which also writes a freshly seeded
                // default list.
                IsolatedStorageSettings.ApplicationSettings["FileAssociation"] = setting;
            }
        }
        /// <summary>
        /// Update a file association
        /// </summary>
        public static void UpdateFileAssociation(FileAssociation fa)
        {
            // fa must match an existing entry by extension; otherwise IndexOf returns -1 and the
            // indexer throws.
            lock (FileAssociationLock)
            {
                ObservableCollection<FileAssociation> setting = GetFileAssociation();
                // The stored entry is replaced by the fa instance itself, so its Association, Icon
                // and the casing of its Extention take over.
                setting[setting.IndexOf(fa)] = fa;

                IsolatedStorageSettings.ApplicationSettings["FileAssociation"] = setting;
            }
        }

        /// <summary>
        /// Remove a file association
        /// </summary>
        public static void RemoveFileAssociation(FileAssociation fa)
        {
            lock (FileAssociationLock)
            {
                ObservableCollection<FileAssociation> setting = GetFileAssociation();
                // Remove uses the case-insensitive Equals, so any instance with the same extension
                // removes the stored entry. An absent extension leaves the list unchanged.
                setting.Remove(fa);

                IsolatedStorageSettings.ApplicationSettings["FileAssociation"] = setting;
            }
        }

        /// <summary>
        /// Get a file based on the extention of the associated file type
        /// </summary>
        /// <param name="file">single string entry to the file path file.x</param>
        /// <returns>FileAssociation indicating how this file will be associated</returns>
        public static FileAssociation GetAssociation(string file)
        {
            // Path.GetExtension keeps the leading dot, so "clip.avi" yields ".avi", which equals
            // the stored ".AVI" entry.
            string ext = Path.GetExtension(file);
            var list = GetFileAssociation();
            // Contains and IndexOf each scan the list with the extension-only Equals, and a match
            // returns the stored instance. Otherwise a new Storage entry with the default icon is
            // built and returned without being added to the list.
            if (list.Contains(new FileAssociation(ext)))
                // Get the association, else return Storage
                return list[list.IndexOf(new FileAssociation(ext))];
            else
                // get the default, this is named Storage because we dont know what it is. so we should file it away...
                return new FileAssociation(ext, FileAssociations.Storage, Icons.Default);

        }

        /// <summary>
        /// Will Rebuild all FileAssotiations for Current Progress
        /// </summary>
        public static void ReBuildFileAssociations()
        {
            // Loads the whole file settings and rewrites each in-progress entry's category from
            // the extension of its destination path, not its source. It then writes the settings
            // back in one call, so the entries reflect the current association list.
            FileSettings fs = ApplicationSettings.GetFileSettings();
            foreach (FileDetails current in fs.CurrentProgress)
            {
                // Only the category is copied onto FileDetails, not the icon. Unknown extensions
                // get Storage through GetAssociation's fallback.
                current.FileAssociation = GetAssociation(current.PathTo).Association;
            }

            ApplicationSettings.SetFileSettings(fs);
        }
    }

    /// <summary>
    /// Helper class to serialize and deserialize objects and types to strings
    /// </summary>
    public static class DataContractSerializerHelpers
    {
        /// <summary>
        /// Serializes an object to a string
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>Xml as a string</returns>
        public static string Serialize(object obj)
        {
            return Serialize(obj, null);
        }

        /// <summary>
        /// Serializes an object to a string, passing a type that is contained in the object graph
        /// but may not be known at design-time (incase of inheritence)
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <param name="knownTypes">Type that is contained in the object graph</param>
        /// <returns>Xml as a string</returns>
        public static string Serialize(object obj, IEnumerable<Type> knownTypes)
        {
            // The serializer is built from the runtime type of obj, so a null obj throws here.
            // knownTypes may be null, which is what the one-argument overload passes.
            DataContractSerializer ser = new DataContractSerializer(obj.GetType(), knownTypes);

            using (StringWriter stream = new StringWriter())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // The output has no XML declaration, is indented, and omits duplicate namespace
                // declarations.
                settings.OmitXmlDeclaration = true;
                settings.Indent = true;
                settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
                using (var xmlWriter = XmlWriter.Create(stream, settings))
                {
                    // Disposing the XmlWriter flushes it before the StringWriter is read, so the
                    // returned string holds the complete XML.
                    ser.WriteObject(xmlWriter, obj);
                }

                return stream.ToString();
            }
        }

        /// <summary>
        /// Deserializes a given Xml string into an object
        /// </summary>
        /// <typeparam name="T">Type to deserialize to</typeparam>
        /// <param name="data">Xml</param>
        /// <returns>An object of the type specified</returns>
        public static T Deserialize<T>(string data)
        {
            return Deserialize<T>(data, null);
        }

        /// <summary>
        /// Deserializes a given Xml string into an object, passing a type that is contained in the object graph
        /// but may not be known at design-time (incase of inheritence)
        /// </summary>
        /// <typeparam name="T">Type to deserialize to</typeparam>
        /// <param name="data">Xml</param>
        /// <param name="knownTypes">Type that is contained in the object graph</param>
        /// <returns>An object of the type specified</returns>
        public static T Deserialize<T>(string data, IEnumerable<Type> knownTypes)
        {
            // The default reader settings are used, and the whole string is read as one XML
            // document whose root becomes the returned object.
            using (StringReader reader = new StringReader(data))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    // T must be the type whose data contract matches the XML root. Otherwise
                    // ReadObject or the cast to T throws.
                    var ser = new DataContractSerializer(typeof(T), knownTypes);
                    return (T)ser.ReadObject(xmlReader);
                }
            }
        }
    }
}

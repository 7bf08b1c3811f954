/*
 * Property bag for one metadata reply: hash, thumbnail flag, byte count, path, size text and root.
 */
namespace FileController.DropBox
{
    public class MetadataResponse
    {
        public string hash { get; set; }
        public bool thumb_exists { get; set; }
        public long bytes { get; set; }
        public string path { get; set; }
        public string size { get; set; }
        public string root { get; set; }

    }
}

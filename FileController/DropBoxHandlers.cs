/*
 * Delegate types for the Dropbox manager's sign-in, folder-listing and message events.
 */
namespace FileController
{
    public delegate void OAuthHandler(string path, DropBoxManager obj);
    public delegate void MetaDataHandler(string[] Directories, string[] Files, object Manager);
    public delegate void MessageHandler(string message);
}

/*
 * Fetches the page at Location and scans its text for links to known file types. Find starts an
 * asynchronous WebClient read. The callback disposes the client, reads the whole body as text and
 * passes it to ParseResults. For each FileAssociation, ParseResults walks the extension's matches
 * and cuts back from each to the nearest quote or parenthesis. Relative links are resolved against
 * Location, and each result is a file name and association paired with its URL. ServerResult is
 * raised once with every result, or ServerMessage if the page cannot be read. Location must be
 * set, through the constructor or the field, before Find is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

namespace FileController
{
    public class FileSearcher
    {
        public FileSearcher()
        {
            
        }

        public FileSearcher(Uri loc)
        {
            Location = loc;
        }

        /// <summary>
        /// Each call uses a new WebClient, which the completion handler disposes.
        /// </summary>
        public void Find()
        {
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_OpenReadCompleted);
            wc.OpenReadAsync(Location);
        }

        public event ServerMessagehandler ServerMessage;

        protected void OnServerMessage(string message)
        {
            if (ServerMessage != null)
                ServerMessage(message);
        }

        public event ServerResultHandler ServerResult;

        protected void OnServerResult(List<Deuce<Deuce<string, FileAssociations>, string>> Files)
        {
            if (ServerResult != null)
                ServerResult(Files);
        }

        /// <summary>
        /// A failed read raises only ServerMessage with the page address; ServerResult is not
        /// raised.
        /// </summary>
        void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            (sender as WebClient).Dispose();
            if (e.Error != null )
            {
                OnServerMessage("Unable to find any results at the URL: " + Location.AbsoluteUri);
                return;
            }
            string raw = null;
            using (var reader = new StreamReader(e.Result))
            {
                raw = reader.ReadToEnd();
            }

            ParseResults(raw);
        }

        public Uri Location;

        private void ParseResults(string result)
        {
            List<Deuce<Deuce<string, FileAssociations>, string>> Files = new List<Deuce<Deuce<string, FileAssociations>, string>>();

            foreach (FileAssociation e in ValidFiles.GetFileAssociation())
            {
                //Looking for extention
                int res = result.IndexOf(e.Extention, 0, StringComparison.OrdinalIgnoreCase);
                int previous = -1;
                // On the first pass previous is -1, so an extension not found at all (res -1)
                // skips the loop.
                while (res > previous)
                {
                    string inside_res = "";
                    // Both branches take text that ends where the extension ends; for matches past
                    // character 400 the window is capped at 400 characters.
                    if (res < 400)
                    {
                        inside_res = result.Substring((res + e.Extention.Length) - res, res);
                    }
                    else
                    {
                        inside_res = result.Substring((res + e.Extention.Length) - 400, 400);
                    }

                    // Reversing makes each IndexOf below count back from the extension's end,
                    // giving the link's length up to its opening delimiter.
                    inside_res = Reverse(inside_res);

                    // Single quote, double quote and opening parenthesis are the three delimiters
                    // taken to start a link; absent ones have index -1 and are passed over below.
                    List<Deuce<int, char>> ending_seq = new List<Deuce<int, char>>();
                    
                    int ind1 = inside_res.IndexOf('\'');
                    ending_seq.Add(new Deuce<int, char>(ind1, '\''));
                    int ind2 = inside_res.IndexOf('\"');
                    ending_seq.Add(new Deuce<int, char>(ind2, '"'));
                    int ind3 = inside_res.IndexOf('(');
                    ending_seq.Add(new Deuce<int, char>(ind3, '('));

                    ending_seq.Sort();

                    int min_index = -1;
                    foreach (Deuce<int, char> endin in ending_seq)
                    {
                        if (endin.One > -1)
                        {
                            min_index = endin.One;
                            break;
                        }
                    }
                    if (min_index != -1)
                    {
                        // An exception while extracting one match drops that match only, and
                        // scanning continues.
                        try
                        {
                            // Example: for text href="a/b.pdf" and extension ".pdf", the reversed
                            // window starts fdp.b/a", the double quote is at index 7, and the 7
                            // characters ending at the extension are a/b.pdf.
                            string final_result = result.Substring((res + e.Extention.Length) - min_index, min_index);
                            // Links not starting with http are passed to FileManager.WebCombine
                            // with the page's Location.
                            if (!final_result.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                final_result = FileManager.WebCombine(Location.ToString(), final_result);
                            }
                            // The display name is the part of the URL after its last slash.
                            Deuce<Deuce<string, FileAssociations>, string> new_f = new Deuce<Deuce<string, FileAssociations>, string>(new Deuce<string, FileAssociations>(Path.GetFileName(final_result), e.Association), final_result);
                            // Entries that Contains reports as already present are not added
                            // again.
                            if (!Files.Contains(new_f))
                            {
                                Files.Add(new_f);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Moves on five characters past the match, at most to the end of the page; the
                    // loop stops once IndexOf returns -1.
                    previous = Math.Min(res + 5, result.Length);
                    res = result.IndexOf(e.Extention, previous, StringComparison.OrdinalIgnoreCase);
                }
            }

            // Raised even when no links were found, with an empty list.
            OnServerResult(Files);
        }

        /// <summary>
        /// Builds the reversed string one character at a time from the last index down to 0.
        /// </summary>
        private string Reverse(string val)
        {
            string t = "";
            for (int x = val.Length-1; x >= 0; x--)
            {
                t = t + val[x];
            }
            return t;
        }
    }
}

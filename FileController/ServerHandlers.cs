/*
 * Delegate types for reporting server file results as nested pairs, and for text messages.
 */
using System.Collections.Generic;

using FileController.DropBox;

namespace FileController
{
    public delegate void ServerResultHandler(List<Deuce<Deuce<string, FileAssociations>, string>> Files);
    public delegate void ServerMessagehandler(string message);
}

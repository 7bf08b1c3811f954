/*
 * Adds a Stream extension that reads the whole stream from its start into an exactly sized byte
 * array, then puts the stream back where it was.
 */
using System;
using System.IO;

namespace FileController
{
    public static class StreamHelper
    {
        public static byte[] ReadToEnd(this Stream stream)
        {
            long originalPosition = stream.Position;
            // Reading starts at offset 0, so the stream must be seekable. The finally block
            // restores the caller's position even if a read throws.
            stream.Position = 0;

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        // When the buffer fills, one extra byte is read to tell whether more data
                        // remains; if it does, the buffer doubles and that byte is kept. For a
                        // 5000-byte stream: 4096 bytes fill the buffer, the probe puts byte 4097
                        // into an 8192-byte buffer, the next read adds 903, and the result is
                        // trimmed to 5000.
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                stream.Position = originalPosition;
            }
        }
    }
}

/*
 * An extension method that reads a seekable stream's whole content, from the start, into a byte
 * array sized exactly to that content, then restores the stream's position.
 */
using System;
using System.IO;

namespace AppCore
{
    public static class StreamHelper
    {
        /// <summary>
        /// Reads into a buffer that starts at 4096 bytes and doubles when it fills and one more
        /// byte is still available. For a 5000-byte stream: reads fill 4096 bytes, the probe finds
        /// byte 4097 so the buffer grows to 8192 holding 4097 bytes, the next read adds 903, and
        /// the result is trimmed to 5000.
        /// </summary>
        public static byte[] ReadToEnd(this Stream stream)
        {
            long originalPosition = stream.Position;
            // Reading always starts at position 0, whatever the current position is. The finally
            // block restores the position even if a read throws.
            stream.Position = 0;

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is full, it is probed with ReadByte instead of being grown
                    // blindly. At exactly 4096 bytes the probe returns -1, the next read asks for
                    // 0 bytes and ends the loop, and the buffer is returned untrimmed. An empty
                    // stream yields a zero-length array.
                    if (totalBytesRead == readBuffer.Length)
                    {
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

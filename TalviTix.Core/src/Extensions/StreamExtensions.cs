/*
 * Copies whatever remains of a stream into a new byte array by reading it in 16 KB chunks.
 */
using System.IO;

namespace TalviTix.Core.Extensions
{
    static class StreamExtensions
    {
        internal static byte[] ToBytes(this Stream input)
        {
            byte[] buffer = new byte[16384];

            using (MemoryStream ms = new MemoryStream())
            {
                int read;

                // Read may return fewer bytes than asked, and only 0 means the end.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }
    }
}

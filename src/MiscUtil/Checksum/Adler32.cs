using System;
using System.IO;

namespace MiscUtil.Checksum
{
	/// <summary>
	/// Computes 'running' Adler-32 checksums, and allows the setting of a custom
	/// 'initial' Adler-32 value on construction.
	/// See http://en.wikipedia.org/wiki/Adler-32 for a detailed description of
	/// an Adler-32 checksum.
	/// </summary>
	/// <example>
	/// <code>
	/// byte[] firstChunk = new byte[1024];
	/// byte[] lastChunk = new byte[512];
	/// int checksum = Adler32.ComputeChecksum(0, firstChunk);
	/// checksum = Adler32.ComputeChecksum(checksum, lastChunk);
	/// // checksum is now the checksum for the concatenation of firstChunk and lastChunk
	/// </code>
	/// </example>
	public class Adler32
	{
        /// base (largest prime smaller than 65536)
        private const int Base = 65521;

        /// NMax constant
        private const int NMax = 5552;

        /// <summary>
        /// Computes the checksum for the byte sequence in the specified array, starting
        /// at the given index.
        /// </summary>
        /// <param name="initial">Initial Adler32 value</param>
        /// <param name="data">The data for which to compute the checksum</param>
        /// <param name="start">The first index at which to start computing the checksum</param>
        /// <param name="length">The number of bytes for which to compute the checksum</param>
        public static int ComputeChecksum(int initial, byte[] data, int start, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // the checksum is calculated using two running 16-bit checksums
            uint checkLow = (uint) (initial & 0xFFFF);
            // The high sum sits in the top 16 bits of the running value, the low sum in the bottom
            // 16.
            uint checkHigh = (uint) ((initial >> 16) & 0xFFFF);

            int i = start;
            // The length counts from start; the loop reads data[start] to data[start + length - 1]
            // with no bounds check beyond the array's own.
            int end = length;
            while (end > 0)
            {
                // Blocks of at most NMax bytes keep checkHigh from overflowing a uint before the
                // modulo is taken.
                int length2 = end < NMax ? end : NMax;
                end -= length2;
                for (int loopCnt = 0; loopCnt < length2; loopCnt++)
                {
                    // the low checksum is the sum of all bytes
                    checkLow += data[i++];
                    // the high checksum is the sum of all the intermediate values of
                    // the low checksum (taking the low ceckum at the start and end 
                    // of the byte stream into account)
                    checkHigh += checkLow;
                }
                checkLow %= Base;
                checkHigh %= Base;
            }
            // The result feeds back in as the initial value to continue the checksum over more
            // data.
            return (int) ((checkHigh << 16) | checkLow);
        }

        /// <summary>
        /// Computes the checksum for the entire byte sequence in the specified array.
        /// </summary>
        public static int ComputeChecksum(int initial, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            return ComputeChecksum(initial, data, 0, data.Length);
        }

		/// <summary>
		/// Computes the checksum for the entire stream. 
		/// </summary>
		public static int ComputeChecksum(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            byte[] buffer = new byte[8172];
            int count;
            // The stream checksum starts from 1, the Adler-32 starting value, not 0 as in the
            // class example.
            int checksum = 1;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                checksum = ComputeChecksum(checksum, buffer, 0, count);
            }
            return checksum;
        }

		/// <summary>
		/// Computes the checksum for the entire contents of the file at the given path. 
		/// </summary>
		public static int ComputeChecksum(String path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return ComputeChecksum(stream);
            }
        }
	}
}

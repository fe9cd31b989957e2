/*
 * Copies up to a given number of bytes from a stream into a file, starting at a byte offset.
 * RequestProcessorFileDownloader uses it to place each received chunk into its temporary file.
 */
using System;
using System.IO;

using TorroRen.Logging;
using TorroRen.RateLimiters;
using Mono.Addins;
using TorroRen.Network.Wcf;

namespace TorroRen.Download
{
	class DownloadManagerFileHelper
	{

		internal static void AppendStreamToFile(System.IO.Stream stream, int offset, int length, string path)
		{
			byte[] buffer = new byte[length];
			int count = length;
			int readOffset = 0;

			// Reads repeat until length bytes are collected or the stream ends.
			while (count > 0)
			{
				int bytesRead = stream.Read(buffer, readOffset, count);

				if (bytesRead == 0)
				{
					break;
				}
				else
				{
					readOffset += bytesRead;
					count -= bytesRead;
				}
			}

			// The whole buffer is written, whatever the read count was. If the stream ends after 6
			// of 10 bytes, four zero bytes follow them in the file.
			count = buffer.Length;

			using (System.IO.Stream dst = IO.File.OpenWrite(new Uri(path), false))
			{
				dst.Seek(offset, SeekOrigin.Begin);
				dst.Write(buffer, 0, count);
			}
		}
	}
}

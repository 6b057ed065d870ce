/*
 * Copies one stream to another through a single static 16 KB buffer. The copy is used to
 * BZip2-compress or decompress a stream into an in-memory byte array.
 */
namespace Cyrotor.Extensions
{
    using System;
    using System.IO;
    using ICSharpCode.SharpZipLib.BZip2;

    public static class StreamExtension
	{
		private static byte[] buffer = new byte[16 * 1024];

		public static void CopyTo(this Stream source, Stream destination)
		{
			int bytesRead;
			// Read returns 0 only at the end of the stream, so partial reads are written in order
			// until then.
			while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				destination.Write(buffer, 0, bytesRead);
			}
		}

		public static byte[] Compress(this Stream source)
		{
			MemoryStream destination = new MemoryStream();
			try
			{
				// Disposing the BZip2 stream flushes its last block into destination.
				// MemoryStream.ToArray still works after the stream is closed.
				using (BZip2OutputStream bzip2 = new BZip2OutputStream(destination))
				{
					source.CopyTo(bzip2);
				}
			}
			catch (Exception)
			{
			}
			return destination.ToArray();
		}

		public static byte[] Uncompress(this Stream source)
		{
			MemoryStream destination = new MemoryStream();
			try
			{
				using (BZip2InputStream bzip2 = new BZip2InputStream(source))
				{
					bzip2.CopyTo(destination);
				}
			}
			catch (Exception)
			{
				throw;
			}
			return destination.ToArray();
		}
	}
}

using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Cyrotor.IO
{
	/// <summary>
	/// A zip file of named entries (a save holds one entry per part of the game). Opened in Create
	/// mode it takes entries with Add; opened ReadOnly it hands each entry back by name with TryGet.
	/// </summary>
	public class Archive : IDisposable
	{
		private ZipOutputStream zipOutputStream;

		private ZipFile zipFile;

		private Archive()
		{
		}

		public static Archive Open(string path, ArchiveMode mode)
		{
			Archive archive = new Archive();
			if (mode == ArchiveMode.Create)
			{
				archive.zipOutputStream = new ZipOutputStream(new FileStream(path, FileMode.Create, FileAccess.Write));
			}
			else
			{
				archive.zipFile = new ZipFile(path);
			}
			return archive;
		}

		/// <summary>
		/// Adds the whole content of the stream, whatever its position, under the given name.
		/// </summary>
		public void Add(string name, Stream stream, CompressionMethod compressionMethod)
		{
			if (zipOutputStream == null)
			{
				throw new InvalidOperationException("The archive is not open for writing.");
			}
			ZipEntry entry = new ZipEntry(ZipEntry.CleanName(name));
			entry.CompressionMethod = compressionMethod == CompressionMethod.Store ? ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored : ICSharpCode.SharpZipLib.Zip.CompressionMethod.Deflated;
			entry.DateTime = DateTime.Now;
			zipOutputStream.PutNextEntry(entry);
			long position = stream.Position;
			stream.Position = 0;
			stream.CopyTo(zipOutputStream);
			stream.Position = position;
			zipOutputStream.CloseEntry();
		}

		/// <summary>
		/// The entry's content in a new stream at position 0, or false when the archive has no such entry.
		/// </summary>
		public bool TryGet(string name, out MemoryStream stream)
		{
			stream = null;
			ZipEntry entry = zipFile != null ? zipFile.GetEntry(ZipEntry.CleanName(name)) : null;
			if (entry == null)
			{
				return false;
			}
			stream = new MemoryStream((int)System.Math.Max(0, entry.Size));
			using (Stream input = zipFile.GetInputStream(entry))
			{
				input.CopyTo(stream);
			}
			stream.Position = 0;
			return true;
		}

		public void Dispose()
		{
			if (zipOutputStream != null)
			{
				zipOutputStream.Finish();
				zipOutputStream.Close();
				zipOutputStream = null;
			}
			if (zipFile != null)
			{
				zipFile.Close();
				zipFile = null;
			}
		}
	}
}

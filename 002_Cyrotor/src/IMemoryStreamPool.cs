/*
 * Pool that hands out memory streams per user object, and releases one stream or all of that
 * user's streams.
 */
using System.IO;

public interface IMemoryStreamPool
{
	MemoryStream GetStream(object user);

	bool ReleaseStream(MemoryStream stream);

	int ReleaseStreams(object user);
}

/*
 * Archive job data: a memory stream, file operations added as a filename and stream, and a record
 * of which data providers have been processed.
 */
using System.IO;

public interface IArchiveJobData
{
	MemoryStream GetStream();

	void AddOperation(string filename, MemoryStream stream);

	void UpdateProcessedProviders(ArchiveJob.DataProviders provider);
}

/*
 * Carries one published file's download progress as event data; all three values are set once in
 * the constructor and are read-only afterwards.
 */
using System;

public class ItemDownloadProgressEventArgs : EventArgs
{
  public ItemDownloadProgressEventArgs(ulong publishedFileId, ulong bytesDownloaded, ulong bytesTotal)
  {
    this.PublishedFileId = publishedFileId;
    this.BytesDownloaded = bytesDownloaded;
    this.BytesTotal = bytesTotal;
  }

  public ulong BytesDownloaded { get; private set; }

  public ulong BytesTotal { get; private set; }

  public ulong PublishedFileId { get; private set; }
}

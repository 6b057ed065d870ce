/*
 * Declares a service that subscribes to and unsubscribes from published modules identified by
 * ulong file ids. It also tracks their installed, subscribed and downloading state and raises
 * download progress events.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
public interface IRuntimeModuleSubscriptionService : IService
{
  event EventHandler<ItemDownloadProgressEventArgs> ItemDownloadProgress;

  System.Collections.ObjectModel.ReadOnlyCollection<ulong> Downloads { get; }

  /// <summary>
  /// Returns a configuration state for a list of module ids and reports the missing items through
  /// out parameters, split into workshop and non-workshop arrays.
  /// </summary>
  RuntimeModuleConfigurationState GetRuntimeModuleListState(IEnumerable<string> runtimeModuleIds, out string[] missingWorkshopItems, out string[] missingNonWorkshopItems);

  bool IsInstalled(ulong publishedFileId);

  bool IsSubscribed(ulong publishedFileId);

  bool IsDownloading(ulong publishedFileId);

  void Subscribe(ulong publishedFileId);

  void Unsubscribe(ulong publishedFileId);
}

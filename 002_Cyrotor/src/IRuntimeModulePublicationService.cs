/*
 * Declares a service that publishes a runtime module along with change notes and exposes the
 * current publication task. It raises events when a submission succeeds, fails or makes progress.
 */
using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
public interface IRuntimeModulePublicationService : IService
{
  event System.EventHandler<RuntimeModulePublicationSubmitedEventArgs> RuntimeModulePublicationSubmited;

  event System.EventHandler<RuntimeModulePublicationSubmitionFailedEventArgs> RuntimeModulePublicationSubmitionFailed;

  event System.EventHandler<RuntimeModulePublicationProgressEventArgs> RuntimeModulePublicationProgress;

  IRuntimeModulePublicationTask CurrentRuntimeModulePublicationTask { get; }

  /// <summary>
  /// Publish takes the module and its change notes and returns a bool; the callback parameter
  /// defaults to null.
  /// </summary>
  bool Publish(RuntimeModuleEx runtimeModule, string changeNotes, RuntimeModulePublicationEventHandler callback = null);
}

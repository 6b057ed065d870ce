/*
 * Extends the framework view service with a scan view mode: whether it can be toggled, whether it
 * is active, a toggle method, a forced status and a switch event.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game;
using UnityEngine;
public interface IViewService : Cyrotor.Unity.View.IViewService, IService
{
  event System.EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

  bool CanToggleScanView { get; }

  bool InScanViewMode { get; }

  bool OnScanViewToggle();

  void ForceScanViewStatus(bool scanViewStatus);
}

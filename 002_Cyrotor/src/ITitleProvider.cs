/*
 * Exposes a title and builds a full title for a label, with word wrap optional and off by default.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
public interface ITitleProvider
{
  string Title { get; }

  string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);
}

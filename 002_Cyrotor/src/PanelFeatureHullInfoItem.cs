/*
 * Holds the description and value labels of one hull info row, filled by the hull info group.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHullInfoItem : GuiBehaviour
{
  public ImagedLabel Description;
  public ImagedLabel Variable;
}

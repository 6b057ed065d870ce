/*
 * Render data for one item: an active value, a position, the FIDSI values and population figures.
 */
using UnityEngine;

public struct FIDSIToRender
{
	public float Active;
	public Vector3 Position;
	public float[] FIDSI;
	public float CurrentMaxPop;
	public float CurrentPop;
	public float PopTypeCount;
	public float[] PopCounts;
}

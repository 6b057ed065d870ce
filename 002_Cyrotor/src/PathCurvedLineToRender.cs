/*
 * Pairs a CurvedLineToRender with two abscissa values set through the constructor; it holds no
 * logic.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class PathCurvedLineToRender
{
	public float Abscissa0;

	public float Abscissa1;

	public CurvedLineToRender CurvedLineToRender;

	public PathCurvedLineToRender(CurvedLineToRender curvedLineToRender, float abscissa0, float abscissa1)
	{
		this.CurvedLineToRender = curvedLineToRender;
		this.Abscissa0 = abscissa0;
		this.Abscissa1 = abscissa1;
	}
}

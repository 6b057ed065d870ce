/*
 * Holds the title label of one anomaly line.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AnomalyLine : GuiBehaviour
{
	public AgePrimitiveLabel Title;
}

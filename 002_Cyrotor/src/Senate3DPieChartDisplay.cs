/*
 * Holds only a viewport rectangle, set through Unity serialization.
 */
using Cyrotor;
using UnityEngine;

public class Senate3DPieChartDisplay : MonoBehaviour
{
   public Rect ViewportRect;
}

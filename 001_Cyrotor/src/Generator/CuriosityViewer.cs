/*
 * Draws a wire sphere in the editor scene view at the galactic position of each registered item
 * whose tags match TagToShow. It reads the items from the Context on the GenerationManager's
 * object, and rebuilds Positions on every gizmo pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Generator
{
	/// <summary>
	/// Draws a plot at the position of each item carrying the given tag
	/// </summary>
	public class CuriosityViewer : MonoBehaviour {
		public float PlotSize = 3;
		public Color PlotColor = Color.red;
		public bool ExactMatch;
		public string TagToShow;
		public List<Vector3> Positions = new List<Vector3>();
		public GenerationManager Generator;

		#region mono behaviour
		protected virtual void Start()
		{
			Generator = GameObject.FindObjectOfType<GenerationManager>();
		}
		protected virtual void OnDrawGizmos()
		{
			// Until a GenerationManager is found nothing is drawn, and the pass that finds it also
			// returns without drawing.
			if (null == Generator)
			{
				Generator = GameObject.FindObjectOfType<GenerationManager>();
				return;
			}
			Positions.Clear();
			// With ExactMatch, the item must carry TagToShow itself. Otherwise any tag containing
			// it as a substring counts, and an empty TagToShow shows nothing.
			Positions.AddRange(Generator.GetComponent<Context>().AllItems.Where(p => (ExactMatch && p.HasTag(TagToShow)) || (!ExactMatch && TagToShow != string.Empty && p.AllTags.Any(t => t.Contains(TagToShow)))).Select(p => p.GalacticPosition));
			Gizmos.color = PlotColor;
			foreach (Vector3 pos in Positions)
			{
				Gizmos.DrawWireSphere(pos, PlotSize);
			}
		}

		#endregion
	}
}

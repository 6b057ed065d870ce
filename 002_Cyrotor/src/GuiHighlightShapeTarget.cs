/*
 * Highlights the target with a rectangular or circular prefab chosen by HighlightShape. The prefab
 * is loaded from Resources on first use and cached per shape in a static table shared by all
 * instances. Each update copies the target's size, and its global position offset by
 * frameOverride's global origin when one is set, onto the highlight.
 */
using UnityEngine;


public class GuiHighlightShapeTarget : GuiHighlightBaseTarget
{
	public enum Shape
	{
		Rectangular,
		Circular,
		CircularThin,
		NONE
	}

	/// <summary>
	/// Indexed by the Shape value; NONE, value 3, has no entry and trips the assertion in
	/// FindPrefab.
	/// </summary>
	public static readonly string[] PrefabFilesTable = new string[3] { "RectangularHighlight", "CircularHighlight", "CircularThinHighlight" };

	private static GameObject[] prefabsTable = new GameObject[3];

	public GuiHighlightShapeTarget.Shape HighlightShape;

	protected override AgeTransform DoCreateHighlight(AgeTransform frame)
	{
		return frame.InstantiateChild(FindPrefab(), ((IGuiHighlightTarget)this).TargetKey);
	}

	protected override void UpdateHighlight(AgeTransform highlight)
	{
		AgeTransform ageTransform = base.AgeTransform;
		Vector2 frameOffset = Vector2.zero;
		if (FrameOverride != null)
		{
			Rect frameRect = FrameOverride.GetGlobalPosition();
			frameOffset = new Vector2(frameRect.xMin, frameRect.yMin);
		}
		Rect elementRect = ageTransform.GetGlobalPosition();
		highlight.X = elementRect.xMin + frameOffset.x;
		highlight.Y = elementRect.yMin + frameOffset.y;
		highlight.Height = ageTransform.Height;
		highlight.Width = ageTransform.Width;
	}

	/// <summary>
	/// Nothing to drop: this class keeps no reference to the highlight.
	/// </summary>
	protected override void OnResetHighlight()
	{
	}

	private GameObject FindPrefab()
	{
		GameObject prefab = null;
		int shapeIndex = (int)HighlightShape;
		Gui.Assert(shapeIndex < prefabsTable.Length, "[Tutorial_Highlight] Unknown HighlightShape: {0}", new object[1] { HighlightShape });
		prefab = prefabsTable[shapeIndex];
		if (null == prefab)
		{
			prefab = LoadPrefab(PrefabFilesTable[shapeIndex]);
			prefabsTable[shapeIndex] = prefab;
		}
		return prefab;
	}
}

using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Validates a candidate line pick from its pick distance, line length and end nodes, and yields a
/// cursor target from a highlight lerp factor.
/// </summary>
public interface ILineToRenderPickUtility
{
	bool ValidatePick(LineToRender lineToRender, float distanceOfPick, float lineLength, NodePosition originPosition, NodePosition destinationPosition);

	CursorTarget GetCursorTarget(float lastHighlightLerpFactor);
}

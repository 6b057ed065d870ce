/*
 * Base class for tutorial highlight visuals. Apply looks up the highlight type in the
 * GuiHighlightDefinition database and passes that type's color to the subclass's SetColor.
 * UpdateVisibility drives the transform's visibility and alpha.
 */
#region

using Cyrotor.Unity.Framework;
using UnityEngine;

#endregion

public abstract class GuiHighlight : GuiBehaviour
{
    public void Apply(TutorialGuiElement.Highlight definition)
    {
        var guiHighlightDefinitionDatabase = Databases.GetDatabase<GuiHighlightDefinition>(false);
        if (guiHighlightDefinitionDatabase != null)
        {
            GuiHighlightDefinition highlightDefinition = null;
            if (guiHighlightDefinitionDatabase.TryGetValue(definition.HighlightType, out highlightDefinition))
            {
                SetColor(highlightDefinition.Color);
                oldAlpha = float.MinValue;
            }
            else
            {
                Gui.LogWarning("[Tutorial_Highlight] Unknown HighlightType {0}: No GuiHighlightDefinition found.", definition.HighlightType);
            }
        }
    }

    public void UpdateVisibility(bool visible, float alpha)
    {
        this.AgeTransform.Visible = visible;

        // If the requested alpha equals the previous call's alpha and is above zero, full opacity
        // is used instead: 0.4 twice in a row gives 1. Apply and a hidden state both reset
        // oldAlpha, so the next call uses the requested alpha.
        float alphaIn = Mathf.Abs(oldAlpha - alpha) < float.Epsilon && alpha > float.Epsilon ? 1f : alpha;
        this.AgeTransform.Alpha = alphaIn;
        oldAlpha = visible ? alpha : -1f;
    }

    float oldAlpha = float.MinValue;


    protected abstract void SetColor(UnityEngine.Color color);
}

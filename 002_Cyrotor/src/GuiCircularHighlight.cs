#region

using Cyrotor.Unity.Framework;

#endregion

public class GuiCircularHighlight : GuiHighlight
{
    protected override void SetColor(UnityEngine.Color color)
    {
        Sector.TintColor = color;
    }

    /// <summary>
    /// The old radius cancels out, so the result is always HaloWidth / width + 1, and refreshing
    /// does not compound. Width 100 gives 1.14.
    /// </summary>
    private void Update()
    {
        float maxRadiusBeforeUpscale = this.Sector.MaxRadius - 1;

        float widthAfterUpscale = maxRadiusBeforeUpscale*AgeTransform.Width;
        
        //because we want to see the width and not the radius we do the reverted upscale
        //without this being scaled being refreshed would count the upscale multiple times
        Sector.MaxRadius = HaloWidth*maxRadiusBeforeUpscale/widthAfterUpscale + 1;
    }

    public AgePrimitiveSector Sector;

    public float HaloWidth = 14f;
}

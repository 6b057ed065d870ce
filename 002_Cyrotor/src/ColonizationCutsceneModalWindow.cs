/*
 * Cutscene window showing a label for the planet passed to Bind. The label is hidden when showing
 * starts, filled and shown once showing ends, and the planet is cleared after hiding.
 */
using System.Collections;

public class ColonizationCutsceneModalWindow : CutsceneModalWindow
{
	public PlanetLabel_SystemDiscovery PlanetLabel;

	private Planet Planet { get; set; }

	public void Bind(Planet planet)
	{
		Planet = planet;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		PlanetLabel.Load();
	}

	protected override void Unload()
	{
		PlanetLabel.Unload();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		PlanetLabel.Hide();
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		PlanetLabel.Planet = Planet;
		PlanetLabel.Show();
		// Height reaches the content table's bottom edge plus its bottom margin.
		PlanetLabel.AgeTransform.Height = PlanetLabel.ContentTable.Y + PlanetLabel.ContentTable.Height + PlanetLabel.ContentTable.PixelMarginBottom;
	}

	protected override void OnBeginHide(bool instant)
	{
		PlanetLabel.Hide(instant);
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		Planet = null;
		base.OnEndHide();
	}
}

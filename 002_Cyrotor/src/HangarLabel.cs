/*
 * Shows a pole label for one galaxy hangar, with a lozenge bound to the hangar alone. Bind anchors
 * the label to a given transform and subscribes to the hangar's composition changes. Those changes
 * show and dirty the label while ships remain and hide it when none are left. Clicking selects the
 * hangar with the garrison cursor.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework; 
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Audio;

public class HangarLabel : BaseLabelWithPole
{
	#region GuiBehaviour Members

	#endregion

	#region HangarLabel Members

	public GarrisonsLabelButton FleetLozenge;
	public AgeTooltip CenterTooltip;
	#endregion

	#region Properties

	public GalaxyHangar GalaxyHangar { get; private set; }

	private Hangar Hangar
	{
		get
		{
			return (this.GalaxyHangar != null ? this.GalaxyHangar.Hangar : null);
		}
	}
	#endregion

	#region Public Methods

	/// <summary>
	/// GalaxyHangar is assigned first because the Hangar property and GetBoundGameObjectName read
	/// it. The label follows labelAnchor rather than the hangar's own transform.
	/// </summary>
	public void Bind(HangarLabelsWindow client, GalaxyHangar galaxyHangar, Transform labelAnchor)
	{
		this.GalaxyHangar = galaxyHangar;
		this.Bind(client, labelAnchor);

		this.Hangar.CompositionChanged += this.Hangar_CompositionChanged;

		// Bound without group mode, so one hangar gets the single-garrison tooltip.
		this.FleetLozenge.Bind(galaxyHangar.Hangar);

		this.Dirty = true;
	}

	public override void Unbind()
	{
		this.FleetLozenge.Unbind();

		this.Hangar.CompositionChanged -= this.Hangar_CompositionChanged;

		this.GalaxyHangar = null;

		this.Dirty = false;

		base.Unbind();
	}

	/// <summary>
	/// Only the lozenge and the centre tooltip are updated here; base.Refresh is not called.
	/// </summary>
	protected override void Refresh()
	{
		this.FleetLozenge.Refresh();
		this.FleetLozenge.SetupTooltip(this.CenterTooltip);

	}

	protected override string GetBoundGameObjectName()
	{
		return string.Format(base.GetType().ToString() + "_{0}", GalaxyHangar.name);
	}
	#endregion

	#region Private Methods

	#endregion

	#region  Callbacks

	protected void OnClickCb(GameObject obj = null)
	{
		ICursorService cursorService = Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);
		if (this.GalaxyHangar != null)
		{
			cursorService.Select(this.GalaxyHangar.CursorTarget);
			cursorService.ChangeCursor(typeof(GalaxyGarrisonCursor), new object[]
			{
				this.GalaxyHangar
			});
		}
	}

	/// <summary>
	/// Shows the label and marks it dirty while the hangar holds at least one ship; at zero ships
	/// it hides the label.
	/// </summary>
	private void Hangar_CompositionChanged(object sender, System.EventArgs e)
	{
		if (this.Hangar == null)
		{
			Game.LogWarning("Hangar null. That callback should not have been called.", new object[0]);
			return;
		}
		if (this.Hangar.ShipsCount > 0)
		{
			this.Show();
			this.Dirty = true;
		}
		else
		{
			this.Hide(true);
		}
	}
	#endregion
}

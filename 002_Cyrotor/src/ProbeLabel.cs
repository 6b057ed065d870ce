/*
 * Screen-space label that follows one probe. It shows the probe's remaining lifetime only to the
 * probe's owning player, and it appears only while the looking empire sees the probe at the
 * Visible layer or better. Setting Probe moves the visibility, position and lifetime subscriptions
 * from the old probe to the new one, so an unbound label stops reacting to its former probe.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using UnityEngine;

public class ProbeLabel : GuiPanel
{
	#region Fields

	public AgeTooltip Tooltip;
	public AgeTransform DurationBackground;
	public AgePrimitiveLabel DurationLabel;
	private Probe privateProbe;

	#endregion

	#region Public Properties

	public Probe Probe
	{
		get
		{
			return this.privateProbe;
		}
		private set
		{
			if (this.privateProbe != null)
			{
				this.privateProbe.Visibility.OnLayerChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.Visibility_OnLayerChanged);
				this.privateProbe.PositionChanged -= new EventHandler(this.Probe_PositionChanged);
				this.privateProbe.RemainingLifetimeChanged -= new Action(this.Probe_RemainingLifetimeChanged);
			}
			this.privateProbe = value;
			if (this.privateProbe != null)
			{
				this.privateProbe.Visibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.Visibility_OnLayerChanged);
				this.privateProbe.PositionChanged += new EventHandler(this.Probe_PositionChanged);
				this.privateProbe.RemainingLifetimeChanged += new Action(this.Probe_RemainingLifetimeChanged);
			}
		}
	}

	public GuiProbe GuiProbe { get; private set; }

	/// <summary>
	/// Gets or sets whether this probe label is culled-in.
	/// </summary>
	public bool CulledIn { get; set; }

	#endregion

	#region Public Methods

	public void Bind(Probe probe)
	{
		// Assigning through the property subscribes to the probe's events before the GuiProbe
		// wrapper is built.
		this.Probe = probe;
		Diagnostics.Assert(this.Probe != null);
		this.GuiProbe = new GuiProbe(probe);
		this.Tooltip.Target = this.GuiProbe;
		this.Tooltip.Anchor = null;
		this.Tooltip.AnchorMode = AgeTooltipAnchorMode.MouseCursor;
		// New bindings start culled in. The window corrects this on its next culling pass.
		this.CulledIn = true;
	}

	public void Unbind()
	{
		this.Tooltip.ReleaseData();
		// Clearing Probe unsubscribes and leaves the label free for reuse.
		this.Probe = null;
		this.Hide();
	}

	public void RefreshPositionAndSize(Camera camera)
	{
		// Position.
		Vector3 position = (Vector3)this.Probe.GalaxyPosition;
		Vector3 screenPoint = camera.WorldToScreenPoint(position);
		// Screen y is flipped because WorldToScreenPoint counts from the bottom, and the label is
		// centred on the point. With a screen height of 1080, point y 300 and label height 40, the
		// label's y is 760.
		this.AgeTransform.Position = new Rect(
				x: screenPoint.x - (this.AgeTransform.Width * 0.5f),
				y: Screen.height - screenPoint.y - (this.AgeTransform.Height * 0.5f),
				width: this.AgeTransform.Position.width,
				height: this.AgeTransform.Position.height);
	}

	public void ShowOrHideIfVisibleByEmpire(Empire lookingEmpire)
	{
		Diagnostics.Assert(this.Probe != null);

		// The label shows only at Visible coverage or better, as the probe itself does.
		if (this.Probe.Visibility[lookingEmpire] >= EntityVisibility.Layer.Visible)
		{
			if (!this.Visible)
			{
				this.Show();
			}
		}
		else
		{
			if (this.Visible)
			{
				this.Hide();
			}
		}
	}

	#endregion

	#region Protected Methods

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();

		// Duration display.
		this.DurationBackground.Visible = this.Probe.Empire == Gui.PlayerEmpire;
		// The duration is shown only for the player's own probes.
		if (this.DurationBackground.Visible)
		{
			this.DurationLabel.Text = this.GuiProbe.RemainingLifetime.ToString() + "[turn]";
		}
	}

	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		// Layer changes for other empires are ignored.
		if (e.MajorEmpire == Gui.PlayerEmpire)
		{
			this.ShowOrHideIfVisibleByEmpire(e.MajorEmpire);
			if (this.Shown)
			{
				this.RefreshPositionAndSize(Gui.GetCamera());
				this.Dirty = true;
			}
		}
	}

	private void Probe_PositionChanged(object sender, EventArgs e)
	{
		this.RefreshPositionAndSize(Gui.GetCamera());
	}

	private void Probe_RemainingLifetimeChanged()
	{
		this.Dirty = true;
	}

	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	#endregion
}

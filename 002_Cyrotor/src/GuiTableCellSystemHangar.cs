/*
 * Shows the hangar of the bound colonized star system in a table cell and keeps the cell in step
 * with it. Bind finds the hangar through the owning empire's DepartmentOfDefense and stores it in
 * Hangar, which subscribes to its CompositionChanged event. Each composition change then calls
 * Refresh. Unbind clears Hangar before the base unbind, so the cell stops listening to a hangar it
 * no longer shows.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiTableCellSystemHangar : GuiTableCellText
{
	private GuiColonizedStarSystem guiColonizedStarSystem;
	private Hangar privateHangar;

	#region Exposed members

	public AgeControlButton SelectionButton;

	/// <summary>
	/// Assigning a new hangar moves the CompositionChanged subscription from the old one to the new
	/// one, so at most one hangar drives Refresh. Assigning null only detaches.
	/// </summary>
	public Hangar Hangar
	{
		get
		{
			return this.privateHangar;
		}
		private set
		{
			if (this.privateHangar != null)
			{
				this.privateHangar.CompositionChanged -= Hangar_CompositionChanged;
			}

			this.privateHangar = value;

			if (this.privateHangar != null)
			{
				this.privateHangar.CompositionChanged += Hangar_CompositionChanged;
			}
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		// Reads the cell's data field after base.Bind, so the cast works on what the base class
		// stored. Any other data type logs a warning and leaves the hangar unset.
		this.guiColonizedStarSystem = this.data as GuiColonizedStarSystem;
		if (this.guiColonizedStarSystem == null)
		{
			Gui.LogWarning("Trying to bind a GuiTableCellSystemHangar without a ColonizedStarSystem.");
			return;
		}

		// It *could* happen.
		DepartmentOfDefense departmentOfDefense = this.guiColonizedStarSystem.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			Gui.LogError("MIssing DepartmentOfDefense on empire '{0}'.", this.guiColonizedStarSystem.ColonizedStarSystem.Empire);
		}

		// Get Hangar.
		this.Hangar = departmentOfDefense.GetHangar(this.guiColonizedStarSystem.ColonizedStarSystem);

		// Refresh visibility.
		this.SelectionButton.Visible = interactive;
	}

	public override void Unbind()
	{
		/////////////////
		// Unsubscribe //
		/////////////////

		this.Hangar = null;
		this.guiColonizedStarSystem = null;

		////////////////////
		// Inherited Unbind
		////////////////////
		base.Unbind();
	}

	/// <summary>
	/// The handler ignores the event arguments and redraws the whole cell from the bound data.
	/// </summary>
	private void Hangar_CompositionChanged(object sender, System.EventArgs e)
	{
		Refresh();
	}

	#endregion
}

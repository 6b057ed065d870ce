/*
 * Base class for panels inside the encounter play screen. Bind stores the client window, the 3D
 * screen, both encounter groups and the display flags, and chooses which play definition to show.
 * OnShow, OnHide and Refresh do nothing here; derived panels override them.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;

public class EncounterPlayContainer : GuiBehaviour
{
	#region Properties
	public GuiWindow Client
	{
		get;
		private set;
	}

	public EncounterPlayScreen3D EncounterPlayScreen3D
	{
		get;
		set;
	}

	public EncounterGroup EncounterGroup
	{
		get;
		set;
	}

	public EncounterGroup OpposingEncounterGroup
	{
		get;
		set;
	}

	public bool UseSetup
	{
		get;
		private set;
	}

	public bool Mirrored
	{
		get;
		private set;
	}

	public EncounterPlayDefinition PlayDefinition
	{
		get;
		set;
	}

	public string TutorialKeyPrefix
	{
		get;
		private set;
	}
	#endregion

	#region Virtual methods
	public virtual void Bind(GuiWindow client, EncounterPlayScreen3D encounterPlayScreen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
	{
		this.Client = client;
		this.EncounterPlayScreen3D = encounterPlayScreen3D;
		this.EncounterGroup = encounterGroup;
		this.OpposingEncounterGroup = opposingEncounterGroup;
		this.UseSetup = useSetup;
		this.Mirrored = mirrored;
		this.TutorialKeyPrefix = tutorialKeyPrefix;

		this.PlayDefinition = customPlayDefinition;
		// Without a custom definition, setup mode uses the group's setup play definition, and any
		// other mode uses the group's own play definition.
		if (this.PlayDefinition == null)
		{
			this.PlayDefinition = (this.UseSetup ? this.EncounterGroup.Setup.PlayDefinition : this.EncounterGroup.PlayDefinition);
		}
	}
	
	public virtual void OnShow()
	{

	}

	public virtual void OnHide()
	{
		
	}
	
	public virtual void Refresh()
	{
		
	}
	#endregion
}

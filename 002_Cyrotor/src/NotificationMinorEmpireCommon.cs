/*
 * Base for notifications about a minor empire. Subclasses call InitializeMinorEmpire from Bind,
 * which caches the empire, its GUI wrapper and its home system node; only the index is serialized.
 * After a load the caches are empty, and the first read of MinorEmpire, MinorGuiEmpire or
 * HomeSystem rebuilds all three from the index.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationMinorEmpireCommon : GuiNotification
{
	public NotificationMinorEmpireCommon()
	{
	}

	#region Properties

	public int MinorEmpireIdx 
	{ 
		get 
		{ 
			return this.minorEmpireIdx; 
		} 
	}

	public MinorEmpire MinorEmpire
	{
		get
		{
			// All three lazy getters share one initializer, so reading any of them fills every
			// cache at once.
			if (this.minorEmpire == null)
				InitializeMinorEmpire(this.MinorEmpireIdx);
			return this.minorEmpire;
		}
	}

	public GuiEmpire MinorGuiEmpire
	{
		get
		{
			if (this.minorGuiEmpire == null)
				InitializeMinorEmpire(this.MinorEmpireIdx);
            return this.minorGuiEmpire;
		}
	}
	public GameNode HomeSystem
	{
		get
		{
			if (this.homeSystem == null)
				InitializeMinorEmpire(this.MinorEmpireIdx);
			return this.homeSystem;
		}
	}

	public override bool HasLocation
	{
		get
		{
			return true;
		}
	}
    #endregion

    #region Overrides
    public override Texture2D GetImage()
	{
		return this.MinorGuiEmpire.GetImage(Gui.ImageSize.Mood);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.minorEmpireIdx = serializer.SerializeElement("MinorEmpireIdx", this.minorEmpireIdx);
    }

	public override void ShowLocation()
	{
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.HomeSystem.GalaxyPosition);
	}
    #endregion

    /// <summary>
    /// The index overload resolves the empire from the current game and passes it to the object
    /// overload, which rewrites the index from the empire itself.
    /// </summary>
    protected void InitializeMinorEmpire(int minorEmpireIdx)
	{
		this.minorEmpireIdx = minorEmpireIdx;
		IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
		MinorEmpire empire = game.Empires[this.minorEmpireIdx] as MinorEmpire;
		this.InitializeMinorEmpire(empire);
    }
	protected void InitializeMinorEmpire(MinorEmpire empire)
	{
		this.minorEmpire = empire;
		Game.AssertNotNull(this.minorEmpire);

		this.minorEmpireIdx = this.minorEmpire.Index;

		// The home system comes from the minor empire's DepartmentOfTheInterior agency; both the
		// agency and the node are asserted non-null.
		DepartmentOfTheInterior departmentOfTheInterior = this.minorEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		this.homeSystem = departmentOfTheInterior.HomeSystemNode;

		Game.AssertNotNull(this.homeSystem);
		// A new GuiEmpire is constructed here rather than taken from the wrapper provider.
		this.minorGuiEmpire = new GuiEmpire(this.minorEmpire);
	}

    #region fields
    private int minorEmpireIdx;
	private MinorEmpire minorEmpire;
	private GuiEmpire minorGuiEmpire;
	private GameNode homeSystem;
    #endregion
}

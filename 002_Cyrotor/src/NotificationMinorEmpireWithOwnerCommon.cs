/*
 * Extends the minor-empire notification base with an owning major empire. As with the minor
 * empire, only the owner's index is serialized, and OwnerEmpire resolves it from the game on first
 * access. The GUI wrapper is in turn created lazily from OwnerEmpire.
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

public class NotificationMinorEmpireWithOwnerCommon : NotificationMinorEmpireCommon
{
	public NotificationMinorEmpireWithOwnerCommon()
	{
	}

	public int OwnerEmpireIdx
	{
		get
		{
			return this.ownerEmpireIdx;
		}
	}

	public MajorEmpire OwnerEmpire
	{
		get
		{
			if (this.ownerEmpire == null)
				InitializeOwnerEmpire(this.OwnerEmpireIdx);
			return this.ownerEmpire;
		}
	}

	public GuiEmpire GuiOwnerEmpire
	{
		get
		{
			// Unlike the minor empire's wrapper, this one is not set by InitializeOwnerEmpire, so
			// it is created on first read from whatever OwnerEmpire returns at that moment.
			if (this.guiOwnerEmpire == null)
				this.guiOwnerEmpire = new GuiEmpire(this.OwnerEmpire);
			return this.guiOwnerEmpire;
		}
	}

    #region Overrides
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// Written after the base's MinorEmpireIdx element, so saved data holds both indexes.
		this.ownerEmpireIdx = serializer.SerializeElement("OwnerEmpireIdx", this.ownerEmpireIdx);
    }
    #endregion

    protected void InitializeOwnerEmpire(int ownerEmpireIdx) 
	{
		this.ownerEmpireIdx = ownerEmpireIdx;
		IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
		MajorEmpire majorEmpire = game.Empires[this.ownerEmpireIdx] as MajorEmpire;
		InitializeOwnerEmpire(majorEmpire);
    }
	protected void InitializeOwnerEmpire(MajorEmpire ownerEmpire)
	{
		this.ownerEmpire = ownerEmpire;
		Game.AssertNotNull(this.ownerEmpire);

		this.ownerEmpireIdx = this.ownerEmpire.Index;
	}

    #region fields
	private int ownerEmpireIdx;
	private MajorEmpire ownerEmpire;
	private GuiEmpire guiOwnerEmpire;
    #endregion
}

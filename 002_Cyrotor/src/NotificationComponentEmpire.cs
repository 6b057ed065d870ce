/*
 * Notification part that records the instigating empire of an EmpireEvent as an index. It turns
 * that index into a GuiEmpire on first access and saves it under "InstigatorIndex".
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationComponentEmpire : GuiNotificationComponent
{
	private GuiEmpire guiEmpire;

	/// <summary>
	/// -1 means not bound; the getter asserts it has been replaced.
	/// </summary>
	private int empireIndex = -1;

	public GuiEmpire GuiEmpire
	{
		get
		{
			Game.Assert(this.empireIndex != -1);
			if (this.guiEmpire == null)
			{
				Game game = (Game)Services.GetService<IGameService>().Game;
				Empire empire = game.Empires[this.empireIndex];
				Game.AssertNotNull(empire);
				// Built directly from the game's empire at that index and cached until Unbind.
				this.guiEmpire = new GuiEmpire(empire);
			}
			return this.guiEmpire;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		EmpireEvent empireEvent = gameEvent as EmpireEvent;
		if (empireEvent != null)
		{
			// Only the index is kept, so the wrapper is created lazily later.
			this.empireIndex = empireEvent.Instigator.Index;
			return true;
		}
		return false;
	}

	public override void Unbind()
	{
		this.empireIndex = -1;
		this.guiEmpire = null;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.empireIndex = serializer.SerializeAttribute<int>("InstigatorIndex", this.empireIndex);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}

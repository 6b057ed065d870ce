/*
 * Represents a diplomatic term that hands one colonized star system from the providing empire to
 * the receiving empire, identifying the system only by its GUID. CanApply looks the system up
 * among the provider's colonized systems. It rejects the system when it is absent, is the
 * provider's home system, is being invaded, converted or blockaded, or is an ExploitedStarSystem.
 * ApplyEffects repeats the lookup, posts an ownership swap order through the provider's server
 * controller and raises an exchange event. The GUID is persisted both by binary packing and by
 * attribute serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class DiplomaticTermStarSystemExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	// Methods
	public DiplomaticTermStarSystemExchange(DiplomaticTermStarSystemExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID colonizedStarSystemGUID) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystemGUID;
	}

	protected DiplomaticTermStarSystemExchange()
	{
	}

	public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
	{
		// The base checks run first, and a false there returns at once without adding anything
		// further to failureInfos.
		if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
		{
			return false;
		}
		Game.AssertNotNull(this.EmpireWhichProvides);
		DepartmentOfTheInterior departmentOfTheInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		// This is a linear search by GUID, and it yields null when none of the provider's
		// colonized systems carries this GUID.
		ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems.FirstOrDefault(new Func<ColonizedStarSystem, bool>((css) => {
			return css.GUID == this.ColonizedStarSystemGUID;
		}));
		if (colonizedStarSystem == null)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		if (colonizedStarSystem.IsHomeSystemOfCurrentOwner)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		if (colonizedStarSystem.IsBeingInvaded)
		{
			FailureInfo.Add(FailureFlags.GroundBattleInProgress, failureInfos);
			return false;
		}
		if (colonizedStarSystem.IsBeingConverted)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingConverted, failureInfos);
			return false;
		}
		if (colonizedStarSystem.IsBeingBlockaded)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingBlockaded, failureInfos);
			return false;
		}
		// An ExploitedStarSystem is refused with the same Discard flag as a missing or home
		// system, unlike the three state checks above, which each record their own flag.
		ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
		if (exploitedStarSystem != null)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		return true;
	}

	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermStarSystemExchange that = other as DiplomaticTermStarSystemExchange;
		if (that == null)
		{
			return false;
		}
		// Equality depends only on the GUID, not on the empires or the definition, and a term that
		// is not a star system exchange, including null, is unequal.
		return that.ColonizedStarSystemGUID == this.ColonizedStarSystemGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		// Base fields are written first and the GUID last as a 64-bit value; Unpack reads in the
		// same order, so the two methods must change together.
		base.Pack(writer);
		writer.Write((ulong)this.ColonizedStarSystemGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The value the serializer returns is stored back into the property, replacing the current
		// GUID.
		this.ColonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("ColonizedStarSystemGUID", this.ColonizedStarSystemGUID);
	}

	public override string ToString()
	{
		return string.Format("{0} ColonizedStarSystemGUID: {1}", base.ToString(), this.ColonizedStarSystemGUID);
	}

	public virtual void ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		Game.Assert(this.EmpireWhichProposes != null && this.EmpireWhichReceives != null);
		DepartmentOfTheInterior agencyWhichProvides = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		DepartmentOfTheInterior agencyWhichReceives = this.EmpireWhichReceives.GetAgency<DepartmentOfTheInterior>();
		Game.Assert(agencyWhichReceives != null && agencyWhichProvides != null);
		ColonizedStarSystem colonizedStarSystem = agencyWhichProvides.ColonizedStarSystems.FirstOrDefault(new Func<ColonizedStarSystem, bool>((css) => {
			return css.GUID == this.ColonizedStarSystemGUID;
		}));
		if (colonizedStarSystem == null)
		{
			Game.LogError("DiplomaticTermStarSystemExchange could not retrieve ColonizedStarSystem#{0}", new object[]{this.ColonizedStarSystemGUID});
			return;
		}
		// The ownership change is posted only when the provider has a server player controller,
		// while the event below is raised either way.
		if (this.EmpireWhichProvides.PlayerControllers.Server != null)
		{
			OrderSwapColonizedStarSystemOwner order = new OrderSwapColonizedStarSystemOwner(this.EmpireWhichProvides.Index, colonizedStarSystem, this.EmpireWhichReceives, this.EmpireWhichReceives, false, false, false, true);
			this.EmpireWhichProvides.PlayerControllers.Server.PostOrder(order);
		}
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventSystemExchange(this.EmpireWhichReceives, colonizedStarSystem));
	}

	// Properties
	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

	public override float PressureEffectAsGift
	{
		get
		{
			// Fixed at positive infinity for every instance, whatever the system or the empires
			// involved.
			return float.PositiveInfinity;
		}
	}
}

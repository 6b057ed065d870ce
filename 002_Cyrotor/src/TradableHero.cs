/*
 * Turns one hero into a market listing of quantity one, with the hero and its ship attached as
 * children of the listing. The base value comes from the definition's hero formula. A successful
 * allocation detaches both children, recruits the hero into the buying empire's education agency,
 * raises a recruitment event and drops the listing's reference. Load rebuilds the child links
 * after deserialization.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class TradableHero : Tradable
{
	public TradableHero(ulong uid, TradableHeroDefinition tradableDefinition, Hero hero) : base(uid, 1, tradableDefinition)
	{
		this.Hero = hero;
		base.AddChild(hero);
		base.AddChild(hero.Ship);
	}

	protected TradableHero()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Hero = serializer.SerializeElement<Hero>("Hero", this.Hero);
	}

	public Hero Hero { get; private set; }

	public override void InitializeValue()
	{
		// The definition prices a Hero by its own level, less its ship's repair cost when it has
		// an empire. A ValueLastTurn of zero or below is treated as no history, so the base value
		// seeds it.
		float baseValue = this.Definition.GetTradableBaseValue(this.Hero);
		this.BaseValue = baseValue;
		if (this.ValueLastTurn <= 0f)
		{
			this.ValueLastTurn = baseValue;
		}
		this.Refresh(false);
	}

	public override bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition)
	{
		DepartmentOfEducation departmentOfEducation;
		if ((departmentOfEducation = empire.GetAgency<DepartmentOfEducation>()) != null)
		{
			// Both children are detached before recruiting, so the hero and ship no longer hang
			// off the listing once the empire owns them.
			base.RemoveChild(this.Hero);
			base.RemoveChild(this.Hero.Ship);
			departmentOfEducation.RecruitHero(this.Hero, -1);
			IEventService eventService = Services.GetService<IEventService>();
			eventService.Notify(new EventHeroRecruited(empire, this.Hero, false));
			// Clearing the reference keeps Dispose from disposing a hero that now belongs to the
			// empire.
			this.Hero = null;
			return true;
		}
		// Without an education agency the hero stays with the listing, so Dispose still disposes it.
		return false;
	}

	public override string GetReferenceName()
	{
		return this.Hero.LocalizedName;
	}

	public override void Load()
	{
		// The children are added back here because a deserialized listing comes through the
		// protected constructor, which adds none.
		base.Load();
		this.Hero.Load();
		base.AddChild(this.Hero);
		base.AddChild(this.Hero.Ship);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (disposing && this.Hero != null)
		{
			this.Hero.Dispose();
			this.Hero = null;
		}
	}
}

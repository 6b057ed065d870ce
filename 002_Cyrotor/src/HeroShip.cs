/*
 * Represents the ship half of a hero, paired with a Hero through OtherHalf so that experience
 * gained on one side is mirrored to the other. Experience written through SetPropertyBaseValue is
 * turned into a delta and forwarded to the hero. Experience coming from the hero is banked while
 * the garrison is in an encounter and applied later by ReceiveUnreceivedExperience. Load attaches
 * the hero and its SkillsUpdated event, and the ship's "HeroSkillShip" descriptors are rebuilt
 * from the hero's skills whenever those skills change. Unload or Dispose detach the event.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.ComponentModel;
using UnityEngine;

public class HeroShip : Ship, IParallelRankHolder, IRankHolder, ILevelHolder
{
    public HeroShip(GameEntityGUID guid)
        : base(guid, Cyrotor.Path.ModifierForwardType.Invalid)
    {
        // Nothing to do.
    }

    protected HeroShip()
    { }

    public Hero Hero
    {
        get;
        private set;
    }

    public IParallelRankHolder OtherHalf
    {
        get { return this.Hero; }
    }

    public StaticString ExperiencePropertyName
    {
        get { return SimulationProperties.Ship.Experience; }
    }

    public float UnreceivedExperience
    {
        get;
        private set;
    }

    public override bool CanBeCapturedAfterEncounter
    {
        get { return false; }
    }

    #region IRankLeveler Methods

    public void OnExperienceGained(float value)
    {
        // Notify the other half
        this.OtherHalf.ReceiveExperienceFromOtherHalf(value);
    }

    /// <summary>
    /// During an encounter the value is only added to UnreceivedExperience. Otherwise the value is
    /// written through SimulationObject rather than this type's SetPropertyBaseValue override, so
    /// the gain is not sent back to the other half.
    /// </summary>
    public void ReceiveExperienceFromOtherHalf(float value)
    {
        if (this.Garrison != null && this.Garrison.IsInEncounter)
        {
            this.UnreceivedExperience += value;
        }
        else
        {
            float experience = this.SimulationObject.GetPropertyValue(this.ExperiencePropertyName);
            float newExperience = experience + (float)value;
            this.SimulationObject.SetPropertyBaseValue(this.ExperiencePropertyName, newExperience);
            this.Refresh(true);
            this.UpdateLevel();
        }
    }

    /// <summary>
    /// Applies the banked amount once the encounter is over and then resets it, e.g. 200 experience
    /// with 30 banked becomes 230 and the bank returns to 0.
    /// </summary>
    public void ReceiveUnreceivedExperience()
    {
        if (!this.Garrison.IsInEncounter && this.UnreceivedExperience != 0)
        {
            float experience = this.SimulationObject.GetPropertyValue(this.ExperiencePropertyName);
            float newExperience = experience + (float)this.UnreceivedExperience;
            this.SimulationObject.SetPropertyBaseValue(this.ExperiencePropertyName, newExperience);
            this.Refresh(true);
            this.UpdateLevel();
            this.UnreceivedExperience = 0;
        }
    }

    #endregion

    /// <summary>
    /// The hero must be set before RefreshHeroDescriptors, which reads its ship skill descriptors.
    /// The base Load only runs when the ship is not yet loaded.
    /// </summary>
    public void Load(Hero hero)
    {
        this.Hero = hero;
        this.Hero.SkillsUpdated += this.Hero_SkillsUpdated;

        if (!this.loaded)
        {
            base.Load();
        }

        this.RefreshHeroDescriptors();
    }

    public void Unload()
    {
        this.Hero.SkillsUpdated -= this.Hero_SkillsUpdated;
        this.Hero = null;
    }

    /// <summary>
    /// For the experience property the delta from the current value is forwarded before the write,
    /// e.g. setting 150 when the current value is 100 sends 50 to the hero.
    /// </summary>
    public override void SetPropertyBaseValue(StaticString propertyName, float value)
    {
        if (propertyName == this.ExperiencePropertyName)
        {
            float currentExperience = this.GetPropertyValue(this.ExperiencePropertyName);
            var experienceDelta = value - currentExperience;

            this.OnExperienceGained(experienceDelta);
        }

        base.SetPropertyBaseValue(propertyName, value);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Banked experience is saved so that it survives a save taken during an encounter.
        this.UnreceivedExperience = serializer.SerializeElement<float>("UnreceivedExperience", this.UnreceivedExperience);
    }

    /// <summary>
    /// Rebuilds the hero skill descriptors from scratch: it removes every "HeroSkillShip"
    /// descriptor, then adds the hero's current ones. If the ship belongs to a fleet, the fleet's
    /// stats, vision and design state are refreshed. It does nothing until a SimulationObject
    /// exists.
    /// </summary>
    public void RefreshHeroDescriptors()
    {
        if (this.SimulationObject == null)
        {
            return;
        }
        else
        {
            this.RemoveAllHeroDescriptors();

            var heroSkillDescriptors = this.Hero.GetShipSkillDescriptors();

            for (int i = 0; i < heroSkillDescriptors.Count; i++)
            {
                Game.Assert(heroSkillDescriptors[i].Type == "HeroSkillShip", "The SimulationDescriptor '{0}' must be of type 'HeroSkillShip'", heroSkillDescriptors[i].Name);
                Game.Assert(!heroSkillDescriptors[i].IsSerializable, "The SimulationDescriptor '{0}' must NOT be serializable", heroSkillDescriptors[i].Name);

                this.AddDescriptor(heroSkillDescriptors[i], false);
            }
            Fleet fleet = this.Garrison as Fleet;
            if(fleet != null)
            {
                fleet.Refresh(false);
                fleet.SetVisionAndFogOfWarDirty();

                fleet.NotifyShipsShipDesignChanged();
            }
            
        }
    }

    /// <summary>
    /// Detaches from the hero's event so that a disposed ship no longer reacts to skill changes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            if(this.Hero != null)
            {
                this.Hero.SkillsUpdated -= this.Hero_SkillsUpdated;
                this.Hero = null;
            }
        }
    }

    private void RemoveAllHeroDescriptors()
    {
        if (this.SimulationObject == null)
        {
            return;
        }
        else
        {
            this.RemoveDescriptorByType("HeroSkillShip");

            // Refreshing the garrison also covers this ship; a ship with no garrison refreshes
            // itself.
            if (this.Garrison != null)
            {
                this.Garrison.Refresh(false);
            }
            else
            {
                this.Refresh(false);
            }
        }
    }

    private void Hero_SkillsUpdated(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshHeroDescriptors();
    }
}

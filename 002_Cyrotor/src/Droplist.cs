using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A droplist is a collection of Droppable object that can be dropped/found somewhere in the game
/// when an event with the droplist object is pulled.
/// A droplist has the following number of troperties
/// - Picks, the number of item to pick up
/// - Possible Droppable, a list of object that can be picked up in the list
/// </summary>
public class Droplist : DatatableElement, ICategoryProvider
{
    /// <summary>
    /// Category of the droplist.
    /// </summary>
    [XmlIgnore]
    public StaticString Category { get; protected set; }

    /// <summary>
    /// Category allows us to specify a type of Droplist, such as Technology.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        get
        {
            return this.Category;
        }
        set
        {
            this.Category = value;
        }
    }

    /// <summary>
    /// No subcategory for droplist type at the moment
    /// </summary>
    [XmlIgnore]
    public StaticString SubCategory { get; protected set; }

    /// <summary>
    /// Access the list of droppable objects. The collection determines what can be dropped/attained in this list.
    /// The list itself is a collection of the IDroppable object.
    /// </summary>
    [XmlIgnore]
    public IDroppable[] Droppables { get; set; } // Note IDroppable keyword. All Droppables need to implment this.

    [XmlElement("List", typeof(DroppableReferenceList))]
    [XmlElement("String", typeof(DroppableString))]
    [XmlElement("Integer", typeof(DroppableInteger))]
    [XmlElement("Resource", typeof(DroppableResource))]
    [XmlElement("Technology", typeof(DroppableReferenceTechnology))]
    [XmlElement("Fleet", typeof(DroppableFleet))]
    [XmlElement("Blueprint", typeof(DroppableBlueprint))]
    [XmlElement("Module", typeof(DroppableModule))]
    [XmlElement("Law", typeof(DroppableReferenceLaw))]
    [XmlElement("Hero", typeof(DroppableReferenceHero))]
    [XmlElement("Unlock", typeof(DroppableReferenceUnlock))]
    [XmlElement("Play", typeof(DroppableReferencePlay))]
    [XmlElement("Faction", typeof(DroppableFaction))]
    public object[] XmlSerializableDroppableElements { get { return this.Droppables; } set { this.Droppables = value?.Cast<IDroppable>().ToArray(); } }

    /// <summary>
    /// Fallback is another Droplist that was called upon if the Droplist was empty.
    /// </summary>
    [XmlIgnore]
    public StaticString Fallback { get; protected set; }

    /// <summary>
    /// Fallback gets or sets the Droplist fallback name, for serialization purpose.
    /// </summary>
    [XmlAttribute("Fallback")]
    public string XmlSerializableFallback
    {
        get
        {
            return this.Fallback;
        }
        set
        {
            this.Fallback = value;
        }
    }

    /// <summary>
    /// Determines how many picks are allowed in a droplist.
    /// </summary>
    [DefaultValue(1)]
    [XmlAttribute("Picks")]
    public int Picks { get; set; }

    /// <summary>
    /// Selector = Default does a pick based on the Weight parameter. Each item in a droplist has a weight, 
    /// proportions equally the possibility of that specific item to be dropped.
    /// Selector = TurnProgression picks the first droppable whose MaxTurn, scaled by the game speed, is not yet reached.
    /// </summary>
    [DefaultValue(DroplistSelector.Default)]
    [XmlAttribute("Selector")]
    public DroplistSelector DroplistSelector { get; set; }

    /// <summary>
    /// RetryOnFailure is set to false by default.
    /// When a pick fails to retrieve a reward, the pick is retried among the remaining droppables.
    /// </summary>
    [DefaultValue(false)]
    [XmlAttribute("RetryOnFailure")]
    public bool RetryOnFailure { get; set; }

    /// <summary>
    /// Tooltip class of the droplist.
    /// </summary>
    [XmlIgnore]
    public StaticString TooltipClass { get; protected set; }

    public Droplist()
    {
        // XmlSerializer does not apply DefaultValue when an attribute is missing, so these
        // assignments must match the DefaultValue attributes.
        this.DroplistSelector = DroplistSelector.Default;
        this.Picks = 1;
    }

    /// <summary>
    /// GetReward roll for a droplist. If droplist yields a fallback droplist, the fallback droplist is rolled.
    /// </summary>
    /// <param name="empire">Which empire is picking this item up</param>
    /// <param name="droplist">The droplist to be picked</param>
    /// <returns>A droppable object if the droplist is not empty</returns>
    public static IDroppable GetReward(Empire empire, Droplist droplist)
    {
        IDroppable reward = null;
        Droplist fallback = null;
        do
        {
            // Pick also reports the fallback after a successful pick; a reward is kept, and only
            // a failed pick goes on to the fallback list.
            reward = droplist.Pick(empire, out fallback);
            if (fallback != null)
                droplist = fallback;
        }
        while (reward == null && fallback != null);
        return reward;
    }

    public Droplist GetFallback()
    {
        // Returns null when no fallback is named, the database is unavailable, or the name is not
        // found.
        if (!StaticString.IsNullOrEmpty(this.Fallback))
        {
            var droplistDatabase = Databases.GetDatabase<Droplist>(false);
            Droplist droplist;
            if (droplistDatabase != null && droplistDatabase.TryGetValue(this.Fallback, out droplist))
            {
                return droplist;
            }
        }
        return null;
    }
    /// <summary>
    /// Picks an item in a random fashion from its Droppable
    /// </summary>
    /// <param name="empire"></param>
    /// <param name="fallback"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public IDroppable Pick(Empire empire, out Droplist fallback, params object[] parameters)
    {
        fallback = null;
        IDroppable droppable = null;
        // A working copy, so removing tried candidates leaves Droppables untouched.
        List<IDroppable> candidates = new List<IDroppable>();
        if (this.Droppables != null && this.Droppables.Length > 0)
        {
            candidates.AddRange(this.Droppables);
        }

        bool pickedCandidate;
        do
        {
            if (candidates.Count > 0)
            {
                switch (this.DroplistSelector)
                {
                    case DroplistSelector.TurnProgression:
                        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
                        var gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                        var game = gameService.Game as Game;

                        // Order matters. The first droppable with no MaxTurn, or with a scaled
                        // MaxTurn at or after the current turn, wins.
                        for (int i = 0; i < candidates.Count; i++)
                        {
                            IDroppable item = candidates[i];
                            if (item.MaxTurn <= 0)
                            {
                                droppable = item;
                                break;
                            }

                            // Scaled by the first empire's game speed, not the picking empire's,
                            // and rounded up. E.g. MaxTurn 20 at multiplier 1.5 stays eligible
                            // through turn 30.
                            var maxTurn = (int)Math.Ceiling(item.MaxTurn * game.Empires[0].GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
                            if (maxTurn >= endTurnService.Turn)
                            {
                                droppable = item;
                                break;
                            }
                        }

                        break;
                    case DroplistSelector.Default:
                    default:
                        Cyrotor.Utilities.Random rng;
                        // An int first parameter seeds the roll so it repeats. Otherwise each call
                        // rolls anew.
                        if (parameters.Length >= 1 && parameters[0] is int)
                            rng = new Cyrotor.Utilities.Random((int)parameters[0]);
                        else
                            rng = new Cyrotor.Utilities.Random();
                        int weightSumForCandidates = 0;
                        for (int i = 0; i < candidates.Count; i++)
                        {
                            weightSumForCandidates += candidates[i].Weight;
                        }
                        // Weights act as ranges. With weights 3, 1, 1, values 0 to 2 pick the
                        // first, 3 the second and 4 the third.
                        int pickedValue = rng.Next(0, weightSumForCandidates);
                        for (int i = 0; i < candidates.Count; i++)
                        {
                            if (pickedValue < candidates[i].Weight)
                            {
                                droppable = candidates[i];
                                break;
                            }
                            else
                            {
                                pickedValue -= candidates[i].Weight;
                            }
                        }
                        break;
                }
            }
            // The tried candidate leaves the pool so a retry never repeats it. When nothing was
            // selected, Remove fails and the retry loop ends.
            pickedCandidate = candidates.Remove(droppable);
            // A constrained droppable that the empire cannot take counts as a failed pick.
            if ((droppable is IDroppableWithConstraint) && (droppable as IDroppableWithConstraint).Constrained)
            {
                bool canBePicked = (droppable as IDroppableWithConstraint).CanBePicked(empire, parameters);
                if (!canBePicked)
                {
                    droppable = null;
                }
            }
            // A list reference is replaced by a pick from the referenced list. A missing list
            // counts as a failed pick.
            if (droppable != null && droppable is DroppableReferenceList)
            {
                Droplist droplist = (droppable as DroppableReferenceList).FindReference();
                droppable = null;
                if (droplist != null)
                {
                    droppable = droplist.Pick(empire, out fallback, parameters);
                }
            }
        }
        while (this.RetryOnFailure && droppable == null && pickedCandidate && candidates.Count > 0);
        // When this list yields nothing, its fallback is rolled directly, and that list's own
        // fallback is passed out.
        if (droppable == null)
        {
            fallback = this.GetFallback();
            if (fallback != null)
            {
                droppable = fallback.Pick(empire, out fallback, parameters);
            }
        }
        // The fallback is reported even after a success; QuestManager.Drop rolls it when the
        // reward is a unique item already dropped.
        if (droppable != null && fallback == null)
        {
            fallback = this.GetFallback();
        }

        return droppable;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (this.Droppables == null)
        {
            Data.LogError("Droplist '{0}' has invalid droppables", this.Name);
        }
        else
        {
            for (int i = 0; i < this.Droppables.Length; i++)
            {
                this.Droppables[i].PostDeserialization(this.Name);
            }
        }
        if (this.Picks < 1)
        {
            Data.LogError("Droplist '{0}' has an invalid number of picks", this.Name);
        }

        Droplist dropList = this.GetFallback();
        // Stops when the chain ends or comes back to this list.
        while (dropList != null)
        {
            if (dropList == this)
            {
                Data.LogError("Droplist '{0}' references to itself in the fallback chain.", this.Name);
                break;
            }
            else
            {
                dropList = dropList.GetFallback();
            }
        }
    }
}

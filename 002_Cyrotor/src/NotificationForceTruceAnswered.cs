/*
 * Shows another empire's answer to a forced truce: acceptance with tribute amounts and duration,
 * or refusal with its cost. Bind drops events in which the answering empire is the event's own
 * empire, then copies state, tributes, war exhaust, rounded compensation and the per-entity
 * compensation lists. The lists of providing and receiving empires are built lazily from the
 * tributes, and Unbind clears them along with the tributes. The answering empire is saved only as
 * an index and resolved again through the game service when it is first read.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationForceTruceAnswered : GuiNotification
{
    /// <summary>
    /// Lazy lists without duplicates, built from DiplomaticTributes; Unbind sets them to null so
    /// they are rebuilt for new tributes.
    /// </summary>
    private List<Empire> privateEmpiresWhichProvides;
    private List<Empire> privateEmpiresWhichReceives;
    private Empire privateEmpireWhichAnswered;

    /// <summary>
    /// Index saved as an attribute; the getter uses it whenever the reference is null.
    /// </summary>
    private int privateEmpireWhichAnsweredIndex;

    public NotificationForceTruceAnswered()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<ForceTruceAnsweredNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
        // The lists are created here because Bind fills them in place through FromKeyValuePairList
        // instead of assigning new ones.
        this.WinnerCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
        this.LooserCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
    }

    /// <summary>
    /// Set by Bind or SerializeElements; the aggregate properties and GetResourceAmountPerTurn loop
    /// over it and need it to be non-null.
    /// </summary>
    public DiplomaticTribute[] DiplomaticTributes
    {
        get;
        private set;
    }

    public List<Pair<GameEntityGUID, float>> WinnerCompensationsPerEntity
    {
        get;
        private set;
    }

    public List<Pair<GameEntityGUID, float>> LooserCompensationsPerEntity
    {
        get;
        private set;
    }

    public float WarExhaust
    {
        get;
        private set;
    }

    public float TotalWarExhaustCompensation
    {
        get;
        private set;
    }

    public List<Empire> EmpiresWhichProvides
    {
        get
        {
            if (this.privateEmpiresWhichProvides == null)
            {
                this.privateEmpiresWhichProvides = new List<Empire>();
                for (int i = 0; i < this.DiplomaticTributes.Length; i++)
                {
                    // AddOnce keeps each empire a single time, so an empire that provides under
                    // two tributes appears once.
                    this.privateEmpiresWhichProvides.AddOnce(this.DiplomaticTributes[i].EmpireWhichProvides);
                }
            }
            return this.privateEmpiresWhichProvides;
        }
    }

    public ForceTruce.State State
    {
        get;
        private set;
    }

    public List<Empire> EmpiresWhichReceives
    {
        get
        {
            if (this.privateEmpiresWhichReceives == null)
            {
                this.privateEmpiresWhichReceives = new List<Empire>();
                for (int i = 0; i < this.DiplomaticTributes.Length; i++)
                {
                    this.privateEmpiresWhichReceives.AddOnce(this.DiplomaticTributes[i].EmpireWhichReceives);
                }
            }
            return this.privateEmpiresWhichReceives;
        }
    }

    public float ResourceAmountTotal
    {
        get
        {
            // Sums every tribute's total and then rounds: 10.4 + 20.3 = 30.7 becomes 31.
            float total = 0f;
            for (int i = 0; i < this.DiplomaticTributes.Length; i++)
            {
                total += this.DiplomaticTributes[i].ResourceAmountTotal;
            }
            return Mathf.Round(total);
        }
    }

    public float TotalDuration
    {
        get
        {
            // Takes the longest duration rather than a sum: tributes of 5 and 8 turns give 8, and
            // no tributes give 0.
            float longestDuration = 0f;
            for (int i = 0; i < this.DiplomaticTributes.Length; i++)
            {
                if (this.DiplomaticTributes[i].TotalDuration > longestDuration)
                {
                    longestDuration = this.DiplomaticTributes[i].TotalDuration;
                }
            }
            return Mathf.Round(longestDuration);
        }
    }

    public bool IsWinner
    {
        get
        {
            // The player counts as winner when it receives under at least one tribute.
            return this.EmpiresWhichReceives.Contains(Gui.PlayerEmpire);
        }
    }

    public Empire EmpireWhichAnswered
    {
        get
        {
            if (this.privateEmpireWhichAnswered == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                // Returns null without caching when no game is available, so a later call can try
                // again.
                if (gameService == null || gameService.Game == null)
                {
                    return null;
                }

                Game game = (Game)gameService.Game;
                if (game.Empires == null)
                {
                    return null;
                }

                this.privateEmpireWhichAnswered = game.Empires[this.privateEmpireWhichAnsweredIndex];
                // Re-reading Index from the resolved empire keeps the index and the reference
                // consistent.
                this.privateEmpireWhichAnsweredIndex = this.privateEmpireWhichAnswered.Index;
            }

            return this.privateEmpireWhichAnswered;
        }

        set
        {
            this.privateEmpireWhichAnswered = value;
            // The value must not be null, because Index is read without a check.
            this.privateEmpireWhichAnsweredIndex = value.Index;
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventForceTruceAnswered eventForceTruceAnswered = gameEvent as EventForceTruceAnswered;
        if (eventForceTruceAnswered == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        // An answer from the empire the event belongs to produces no notification, because
        // returning false drops the binding.
        if (eventForceTruceAnswered.EmpireWhichAnswered.Index == eventForceTruceAnswered.Empire.Index)
        {
            return false;
        }
        this.State = eventForceTruceAnswered.State;
        this.DiplomaticTributes = eventForceTruceAnswered.DiplomaticTributes;
        this.WarExhaust = eventForceTruceAnswered.WarExhaust;
        // The compensation is rounded once at bind time, so the value that gets serialized is
        // already rounded.
        this.TotalWarExhaustCompensation = Mathf.Round(eventForceTruceAnswered.TotalWarExhaustCompensation);
        this.EmpireWhichAnswered = eventForceTruceAnswered.EmpireWhichAnswered;
        // Copies the event's key-value entries into the Pair list made in the constructor.
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceAnswered.WinnerCompensationsPerEntity, this.WinnerCompensationsPerEntity);
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceAnswered.LooserCompensationsPerEntity, this.LooserCompensationsPerEntity);
        return true;
    }

    public override void Unbind()
    {
        base.Unbind();

        // Tributes and the lists derived from them are dropped, while state, scalars and
        // compensation lists stay.
        this.privateEmpiresWhichProvides = null;
        this.privateEmpiresWhichReceives = null;
        this.DiplomaticTributes = null;
    }

    public override string GetDescription()
    {
        if (this.State == ForceTruce.State.Accepted)
        {
            // The key is the base description plus the state and "Winner" or "Loser"; for example
            // base "D", Accepted, player receiving gives "DAcceptedWinner". The arguments are the
            // player's per-turn amount and the longest duration.
            return Gui.Localize(base.GetDescription() + this.State + (this.IsWinner ? "Winner" : "Loser"), new object[]
            {
                this.GetResourceAmountPerTurn(Gui.PlayerEmpire, false, this.IsWinner),
                this.TotalDuration
            });
        }

        if (this.State == ForceTruce.State.Refused)
        {
            // The refusal cost is computed for the answering empire, not for the player.
            return Gui.Localize("%NotificationForceTruceAnsweredDescriptionRefused", new object[]
            {
                DepartmentOfTheTreasury.GetForceTruceRefusalCost(this.EmpireWhichAnswered)
            });
        }

        // Any other state logs an error and yields an empty description.
        Gui.LogError("State '{0}' not handled.", new object[]
        {
            this.State
        });
        return string.Empty;
    }

    public override string GetTitle()
    {
        // Falls back to the plain title when the answering empire cannot be resolved.
        if (this.EmpireWhichAnswered == null)
        {
            return base.GetTitle();
        }

        GuiEmpire guiEmpireWhichAnswered = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhichAnswered);
        string leaderName = guiEmpireWhichAnswered.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
        // The title key is the base title plus the state name, with the leader name as its
        // argument.
        return Gui.Localize(base.GetTitle() + this.State.ToString(), leaderName);
    }

    public override Texture2D GetImage()
    {
        // Only accepted truces use the large image; every other state uses mood size.
        return Gui.GetTexture(this.guiElement, (this.State != ForceTruce.State.Accepted) ? Gui.ImageSize.Mood : Gui.ImageSize.Large);
    }

    public string GetHeaderDescription()
    {
        return Gui.Localize("%NotificationForceTruceAnsweredDescriptionHeader" + this.State.ToString());
    }

    public string GetAnswerDescription()
    {
        if (this.EmpireWhichAnswered != null)
        {
            GuiEmpire guiEmpireWhichAnswered = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhichAnswered);
            string leaderName = guiEmpireWhichAnswered.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
            return Gui.Localize("%NotificationForceTruceAnsweredDescriptionAnswer" + this.State.ToString(), new object[]
            {
                leaderName
            });
        }
        return string.Empty;
    }

    public float GetResourceAmountPerTurn(Empire empire, bool group, bool receive)
    {
        float amountPerTurn = 0f;
        for (int i = 0; i < this.DiplomaticTributes.Length; i++)
        {
            DiplomaticTribute diplomaticTribute = this.DiplomaticTributes[i];
            if (!group)
            {
                // Individual mode: a tribute counts when the empire provides it, or receives it
                // and receive is true; for example tributes of 3.2 and 4.1 per turn, both provided
                // by the empire, give 7.3, rounded to 7.
                if ((diplomaticTribute.EmpireWhichReceives == empire && receive) || diplomaticTribute.EmpireWhichProvides == empire)
                {
                    amountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
                }
            }
            else if ((this.EmpiresWhichReceives.Contains(empire) && receive) || this.EmpiresWhichProvides.Contains(empire))
            {
                // Group mode checks the empire against all providers and receivers, so when it
                // matches, every tribute is added, not only the empire's own.
                amountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
            }
        }
        return Mathf.Round(amountPerTurn);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.WarExhaust = serializer.SerializeAttribute<float>("WarExhaust", this.WarExhaust);
        this.State = serializer.SerializeAttribute<ForceTruce.State>("State", this.State);
        // The answering empire is saved as an index; the reference is resolved by the getter after
        // loading.
        this.privateEmpireWhichAnsweredIndex = serializer.SerializeAttribute<int>("EmpireWhichAnsweredIndex", this.privateEmpireWhichAnsweredIndex);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Tributes are elements while the answering index is an attribute, and both have to be
        // read before the lazy getters give correct results.
        this.DiplomaticTributes = serializer.SerializeElement<DiplomaticTribute>("DiplomaticTributes", this.DiplomaticTributes);
        this.WinnerCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("WinnerCompensationsPerEntity", this.WinnerCompensationsPerEntity);
        this.LooserCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("LooserCompensationsPerEntity", this.LooserCompensationsPerEntity);
        this.TotalWarExhaustCompensation = serializer.SerializeElement<float>("TotalWarExhaustCompensation", this.TotalWarExhaustCompensation);
    }

}

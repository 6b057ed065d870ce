/*
 * Shows a forced truce proposal from another empire, with the player's refusal cost, the player's
 * per-turn tribute and the longest tribute duration. Bind copies the war GUID, tributes, war
 * exhaust, proposing empire, rounded compensation and per-entity compensations from the event. The
 * provider and receiver lists are derived lazily from the tributes, and Unbind drops them along
 * with the tributes. The proposing empire is stored as an index for saving and resolved through
 * the game service on first read after a load.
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

public class NotificationForceTruceProposed : GuiNotification
{
    /// <summary>
    /// Lazy caches derived from DiplomaticTributes; Unbind sets them to null so the next read
    /// rebuilds them.
    /// </summary>
    private List<Empire> privateEmpiresWhichProvides;
    private List<Empire> privateEmpiresWhichReceives;
    private Empire privateEmpireWhichProposes;

    /// <summary>
    /// Index saved as an attribute and used by the getter whenever the reference is null.
    /// </summary>
    private int privateEmpireWhichProposesIndex;

    public NotificationForceTruceProposed()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<ForceTruceProposedNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
        // Created here because Bind fills these lists in place instead of replacing them.
        this.WinnerCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
        this.LooserCompensationsPerEntity = new List<Pair<GameEntityGUID, float>>();
        // Keeps the proposal one turn longer than the inherited default; for example a default of
        // 2 becomes 3.
        this.TurnsBeforeAutoDismiss = this.TurnsBeforeAutoDismiss + 1;
    }

    /// <summary>
    /// GUID of the war instance, taken from the event and saved as an attribute.
    /// </summary>
    public GameEntityGUID WarInstanceGUID
    {
        get;
        private set;
    }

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
                // DiplomaticTributes must be set, so reading this after Unbind and before a new
                // Bind or load fails.
                for (int i = 0; i < this.DiplomaticTributes.Length; i++)
                {
                    this.privateEmpiresWhichProvides.AddOnce(this.DiplomaticTributes[i].EmpireWhichProvides);
                }
            }
            return this.privateEmpiresWhichProvides;
        }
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
            float total = 0f;
            for (int i = 0; i < this.DiplomaticTributes.Length; i++)
            {
                // Sums each tribute's total and rounds once: 2.6 + 3.6 = 6.2 becomes 6.
                total += this.DiplomaticTributes[i].ResourceAmountTotal;
            }
            return Mathf.Round(total);
        }
    }

    public float TotalDuration
    {
        get
        {
            float longestDuration = 0f;
            for (int i = 0; i < this.DiplomaticTributes.Length; i++)
            {
                // Keeps the longest duration; tributes of 4 and 10 turns give 10, and an empty
                // array gives 0.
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
            // True when the player receives under at least one tribute.
            return this.EmpiresWhichReceives.Contains(Gui.PlayerEmpire);
        }
    }

    public Empire EmpireWhichProposes
    {
        get
        {
            if (this.privateEmpireWhichProposes == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                // Returns null without caching when the game is not available, so a later read can
                // resolve it.
                if (gameService == null || gameService.Game == null)
                {
                    return null;
                }

                Game game = (Game)gameService.Game;
                if (game.Empires == null)
                {
                    return null;
                }

                this.privateEmpireWhichProposes = game.Empires[this.privateEmpireWhichProposesIndex];
                // Re-reading Index from the resolved empire keeps the index and the reference
                // consistent.
                this.privateEmpireWhichProposesIndex = this.privateEmpireWhichProposes.Index;
            }

            return this.privateEmpireWhichProposes;
        }

        set
        {
            this.privateEmpireWhichProposes = value;
            // The value must not be null, because Index is read without a check.
            this.privateEmpireWhichProposesIndex = value.Index;
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventForceTruceProposed eventForceTruceProposed = gameEvent as EventForceTruceProposed;
        if (eventForceTruceProposed == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        this.WarInstanceGUID = eventForceTruceProposed.WarInstanceGUID;
        this.DiplomaticTributes = eventForceTruceProposed.DiplomaticTributes;
        this.WarExhaust = eventForceTruceProposed.WarExhaust;
        // Assigning through the property also records the index that gets saved.
        this.EmpireWhichProposes = eventForceTruceProposed.EmpireWhichProposes;
        // Rounded at bind time, so the serialized value is already rounded.
        this.TotalWarExhaustCompensation = Mathf.Round(eventForceTruceProposed.TotalWarExhaustCompensation);
        // Copies the event's key-value entries into the Pair lists made in the constructor.
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceProposed.WinnerCompensationsPerEntity, this.WinnerCompensationsPerEntity);
        Pair<GameEntityGUID, float>.FromKeyValuePairList(eventForceTruceProposed.LooserCompensationsPerEntity, this.LooserCompensationsPerEntity);
        return true;
    }

    public override void Unbind()
    {
        base.Unbind();

        // Only the tribute data is dropped; the GUID, war exhaust, empire and compensation lists
        // stay.
        this.privateEmpiresWhichProvides = null;
        this.privateEmpiresWhichReceives = null;
        this.DiplomaticTributes = null;
    }

    public override string GetDescription()
    {
        // Placeholders: {0} the player's refusal cost, {1} the player's per-turn tribute with the
        // winner flag as receive, {2} the longest duration.
        return Gui.Localize(base.GetDescription(), new object[]
        {
            DepartmentOfTheTreasury.GetForceTruceRefusalCost(Gui.PlayerEmpire),
            this.GetResourceAmountPerTurn(Gui.PlayerEmpire, false, this.IsWinner),
            this.TotalDuration
        });
    }

    public string GetHeaderTitle()
    {
        // Returns the localization key itself, not localized text.
        return "%NotificationForceTruceProposedDescriptionHeader";
    }

    public override string GetTitle()
    {
        // Falls back to the plain title when the proposing empire cannot be resolved.
        if (this.EmpireWhichProposes == null)
        {
            return base.GetTitle();
        }

        GuiEmpire guiEmpireWhichRepondTo = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhichProposes);
        string leaderName = guiEmpireWhichRepondTo.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
        // The proposer's leader name fills the base title's placeholder.
        return Gui.Localize(base.GetTitle(), leaderName);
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
                // and receive is true; for example 1.5 received plus 2.2 provided with receive
                // true gives 3.7, rounded to 4.
                if ((diplomaticTribute.EmpireWhichReceives == empire && receive) || diplomaticTribute.EmpireWhichProvides == empire)
                {
                    amountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
                }
            }
            else if ((this.EmpiresWhichReceives.Contains(empire) && receive) || this.EmpiresWhichProvides.Contains(empire))
            {
                // Group mode adds every tribute as soon as the empire is among any providers or
                // receivers, not only the tributes it takes part in.
                amountPerTurn += this.DiplomaticTributes[i].ResourceAmountPerTurn;
            }
        }
        return Mathf.Round(amountPerTurn);
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.WarInstanceGUID = serializer.SerializeAttribute<GameEntityGUID>("WarInstanceGUID", this.WarInstanceGUID);
        // The proposer is saved as an index; the getter resolves the reference after loading.
        this.privateEmpireWhichProposesIndex = serializer.SerializeAttribute<int>("EmpireWhichProposesIndex", this.privateEmpireWhichProposesIndex);
        this.WarExhaust = serializer.SerializeAttribute<float>("WarExhaust", this.WarExhaust);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Tributes are read back as elements, and the lazy empire lists are rebuilt from them on
        // first access.
        this.DiplomaticTributes = serializer.SerializeElement<DiplomaticTribute>("DiplomaticTributes", this.DiplomaticTributes);
        this.WinnerCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("WinnerCompensationsPerEntity", this.WinnerCompensationsPerEntity);
        this.LooserCompensationsPerEntity = serializer.SerializeElement<Pair<GameEntityGUID, float>>("LooserCompensationsPerEntity", this.LooserCompensationsPerEntity);
        this.TotalWarExhaustCompensation = serializer.SerializeElement<float>("TotalWarExhaustCompensation", this.TotalWarExhaustCompensation);
    }
}

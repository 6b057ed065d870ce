/*
 * Shows one fighter duel as two card tables: fighters of the player's empire go on the left, all
 * others go on the right. Each side gets one BattleEntityCard per registered fighter, up to
 * MaxCardCount. From that count on, the last slot becomes a BattleEntityCardStack that pools the
 * fighters from position MaxCardCount - 1 onward, and the cards past the visible slots are hidden.
 * The two count labels add up each side's remaining squadron units and refresh when a subscribed
 * holder reports damage or a health-ratio change. Load sets up the table comparers and colors;
 * Bind then records the encounter and obstacles that new cards and stacks are bound with.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleFighterDuelCard : GuiPanel
{
    public AgeScreen GuiGalaxyScreen;
    public GuiPanel ParentPanel;
    public AgePrimitiveLabel LeftFighterUnitsCountLabel;
    public AgePrimitiveLabel RightFighterUnitsCountLabel;
    public Transform DuelistBattleSquadronCardPrefab;
    public Transform DuelistBattleSquadronCardStackPrefab;
    public AgeTransform LeftFighterCardTable;
    public AgeTransform RightFighterCardTable;
    /// <summary>
    /// This is the number of slots per side, the stack included. With 4, three individual cards
    /// show, and the fourth slot holds the stack once a side reaches four fighters.
    /// </summary>
    public int MaxCardCount = 4;

    private GameEntityGUID matchGUID;
    private GalaxyEncounter galaxyEncounter;
    private List<IGuiBattleCardHolder> visibilityObstacles;

    private List<IGuiBattleCardHolder> registeredLeftFighters = new List<IGuiBattleCardHolder>();
    private List<IGuiBattleCardHolder> registeredRightFighters = new List<IGuiBattleCardHolder>();
    private BattleFighterDuelCardPositionning positionning;
    private bool isLoaded;

    private DuelistBattleSquadronCardComparer duelistBattleSquadronCardComparer = new DuelistBattleSquadronCardComparer();

    public BattleFighterDuelCardPositionning Positionning
    {
        get
        {
            // The positioning component is looked up in the parents on first use and cached after
            // that.
            if (this.positionning == null)
            {
                this.positionning = this.GetComponentInParent<BattleFighterDuelCardPositionning>();
            }

            return this.positionning;
        }
    }

    public int LeftFightersCount
    {
        get
        {
            return this.registeredLeftFighters.Count;
        }
    }
    
    public int RightFightersCount
    {
        get
        {
            return this.registeredRightFighters.Count;
        }
    }

    public override void Load()
    {
        base.Load();

        this.registeredLeftFighters.Clear();
        this.registeredRightFighters.Clear();
        
        if (this.GuiGalaxyScreen != null)
        {
            // Shifting the root by half its size centres the screen on its origin.
            // OnApplyHighDefinition later scales these offsets.
            this.GuiGalaxyScreen.Root.X = -this.GuiGalaxyScreen.Root.Width * 0.5f;
            this.GuiGalaxyScreen.Root.Y = -this.GuiGalaxyScreen.Root.Height * 0.5f;
        }

        // Both tables share one comparer, which orders the stack after every other child.
        this.LeftFighterCardTable.ChildrenComparer = this.duelistBattleSquadronCardComparer;
        this.RightFighterCardTable.ChildrenComparer = this.duelistBattleSquadronCardComparer;

        this.LeftFighterUnitsCountLabel.TintColor = Gui.GetColor("ColorBattlePlayerSide");
        this.RightFighterUnitsCountLabel.TintColor = Gui.GetColor("ColorBattleEnemySide");

        this.isLoaded = true;
    }

    public override void Unload()
    {
        this.registeredLeftFighters.Clear();
        this.registeredRightFighters.Clear();

        this.LeftFighterCardTable.ChildrenComparer = null;
        this.RightFighterCardTable.ChildrenComparer = null;

        this.isLoaded = false;

        base.Unload();
    }

    public void Bind(GameEntityGUID matchGUID,  Vector3 position, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
    {
        this.matchGUID = matchGUID;
        this.galaxyEncounter = galaxyEncounter;
        this.visibilityObstacles = visibilityObstacles;

        // The registration lists are reset here, but cards already created in the tables are not
        // destroyed by this call.
        this.registeredLeftFighters.Clear();
        this.registeredRightFighters.Clear();

        if (this.GuiGalaxyScreen != null)
        {
            this.Positionning.Setup(this, position);
        }
    }

    public void Unbind()
    {
        this.matchGUID = GameEntityGUID.Zero;
        this.galaxyEncounter = null;
        this.visibilityObstacles = null;

        this.registeredLeftFighters.Clear();
        this.registeredRightFighters.Clear();

        if (this.GuiGalaxyScreen != null)
        {
            this.Positionning.Release();
        }
    }

    public void RegisterFighter(IGuiBattleCardHolder fighter)
    {
        // Side is chosen by comparing empire indices: the player's empire goes left and any other
        // empire goes right.
        if (fighter.Empire.Index == Gui.PlayerEmpire.Index)
        {
            this.AddFighterCard(fighter, this.registeredLeftFighters, this.LeftFighterCardTable);
        }
        else
        {
            this.AddFighterCard(fighter, this.registeredRightFighters, this.RightFighterCardTable);
        }

        // The subscription is taken after the card exists, so the first change event can already
        // update the counts.
        fighter.SimulationPropertyChanged += this.GuiBattleCardHolder_SimulationPropertyChanged;
    }

    public void UnregisterFighter(IGuiBattleCardHolder fighter)
    {
        // Unsubscribing comes first, so a late event cannot refresh counts for a fighter that is
        // being removed. The side test must match the one in RegisterFighter, or the wrong list
        // and table would be searched.
        fighter.SimulationPropertyChanged -= this.GuiBattleCardHolder_SimulationPropertyChanged;

        if (fighter.Empire.Index == Gui.PlayerEmpire.Index)
        {
            this.RemoveFighterCard(fighter, this.registeredLeftFighters, this.LeftFighterCardTable);
        }
        else
        {
            this.RemoveFighterCard(fighter, this.registeredRightFighters, this.RightFighterCardTable);
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        if (this.ParentPanel != null)
        {
            this.ParentPanel.Show(instant);
        }

        this.RefreshNow();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        if (this.ParentPanel != null)
        {
            this.ParentPanel.Hide(instant);
        }
    }

    protected override void Refresh()
    {
        base.Refresh();
        this.RefreshFighterCounts();
    }
    
    private void RefreshFighterCounts()
    {
        int leftCount = 0;
        for (int i = 0; i < this.registeredLeftFighters.Count; i++)
        {
            leftCount += this.registeredLeftFighters[i].EncounterEntity.GetPropertyValue(SimulationProperties.EncounterModule_Squadron.RemainingUnitsCount).ToInt();
        }
        // The "[fighter]" tag follows the left count and precedes the right count, so the two
        // labels mirror each other around the centre.
        this.LeftFighterUnitsCountLabel.Text = leftCount.ToString() + "[fighter]";

        int rightCount = 0;
        for (int i = 0; i < this.registeredRightFighters.Count; i++)
        {
            rightCount += this.registeredRightFighters[i].EncounterEntity.GetPropertyValue(SimulationProperties.EncounterModule_Squadron.RemainingUnitsCount).ToInt();
        }
        this.RightFighterUnitsCountLabel.Text = "[fighter]" + rightCount.ToString();
    }

    private void AddFighterCard(IGuiBattleCardHolder fighter, List<IGuiBattleCardHolder> fighterList, AgeTransform cardTable)
    {
        // Adding to the list first means the count checks below already include this fighter.
        fighterList.Add(fighter);

        BattleEntityCard fighterCard = cardTable.InstantiateChild<BattleEntityCard>(this.DuelistBattleSquadronCardPrefab, "DuelistFighterCard_" + fighter.EncounterEntity.Name);
        fighterCard.Load();
        fighterCard.Bind(fighter, this.galaxyEncounter, this.visibilityObstacles);

        BattleEntityCardStack fighterCardStack = null;

        // Example with MaxCardCount 4: the fourth fighter creates the stack, bound only to fighter
        // index 3. Its own card is still created, but it falls past the visible slots below and is
        // hidden.
        if (fighterList.Count == this.MaxCardCount)
        {
            fighterCardStack = cardTable.InstantiateChild<BattleEntityCardStack>(this.DuelistBattleSquadronCardStackPrefab, "DuelistFighterCard_Stack_" + fighter.EncounterEntity.Name);
            fighterCardStack.Load();
            fighterCardStack.Bind(new[] { fighterList[fighterList.Count - 1] }, this.galaxyEncounter, this.visibilityObstacles);
            fighterCardStack.Show();
        }
        else if (fighterList.Count > this.MaxCardCount)
        {
            // The stack made on reaching MaxCardCount is reused. For a fifth fighter, 5 - 4 + 1 =
            // 2 holders, at indices 3 and 4, are rebound into it.
            fighterCardStack = cardTable.GetComponentInChildren<BattleEntityCardStack>();
            Gui.AssertNotNull(fighterCardStack);
            int numberOfFighter = fighterList.Count - this.MaxCardCount + 1;
            IGuiBattleCardHolder[] battleCardHolders = new IGuiBattleCardHolder[numberOfFighter];
            for (int i = 0; i < battleCardHolders.Length; i++)
            {
                battleCardHolders[i] = fighterList[i + (this.MaxCardCount - 1)];
            }
            fighterCardStack.Bind(battleCardHolders, this.galaxyEncounter, this.visibilityObstacles);
        }

        int currentIndex = 0;
        foreach (BattleEntityCard child in cardTable.GetChildren<BattleEntityCard>(false))
        {
            // While a stack exists, one slot is reserved for it, so only the first MaxCardCount -
            // 1 cards stay shown. Cards past that are hidden instantly.
            if (currentIndex < this.MaxCardCount - (fighterCardStack != null ? 1 : 0))
            {
                child.Show();
            }
            else
            {
                child.Hide(true);
            }

            currentIndex++;
        }

        cardTable.Sort();
    }

    private void RemoveFighterCard(IGuiBattleCardHolder fighter, List<IGuiBattleCardHolder> fighterList, AgeTransform cardTable)
    {
        // The list is updated before the stack is resized, so the rebinding below uses the
        // remaining fighters.
        fighterList.Remove(fighter);

        int currentIndex = 0;

        BattleEntityCardStack stack = cardTable.GetComponentInChildren<BattleEntityCardStack>();

        foreach (BattleEntityCard child in cardTable.GetChildren<BattleEntityCard>(false))
        {
            // The removed fighter's card is unbound, unloaded and destroyed. The continue skips
            // the index increment, so the removed card does not take up a visible slot.
            if (child.GuiBattleCardHolder == fighter)
            {
                child.Unbind();
                child.Unload();
                child.Hide(true);
                Destroy(child.gameObject);
                continue;
            }
            else
            {
                // When a card is removed ahead of them, hidden cards inside the first MaxCardCount
                // - 1 slots are shown again.
                if (stack != null && currentIndex < this.MaxCardCount - 1 && !child.Shown)
                {
                    child.Show(true);
                }
            }
            currentIndex++;
        }

        // Dropping to MaxCardCount - 1 fighters (for example, 4 to 3) makes the stack unnecessary,
        // because every remaining fighter now has a visible slot.
        if (fighterList.Count == this.MaxCardCount - 1 && stack != null)
        {
            Destroy(stack.gameObject);
        }
        else if (fighterList.Count > this.MaxCardCount - 1 && stack != null)
        {
            // With more fighters left, the stack is rebound to the fighters from index
            // MaxCardCount - 1 onward, which matches the grouping in AddFighterCard.
            IGuiBattleCardHolder[] battleCardHolders = new IGuiBattleCardHolder[fighterList.Count - this.MaxCardCount + 1];
            for (int i = 0; i < battleCardHolders.Length; i++)
            {
                battleCardHolders[i] = fighterList[i + (this.MaxCardCount - 1)];
            }
            stack.Bind(battleCardHolders, this.galaxyEncounter, this.visibilityObstacles);
        }

        cardTable.ArrangeChildren();
    }

    private void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
    {
        // HealthRatio is watched as well as damage, so the unit counts change when a squadron's
        // health ratio changes.
        if (args.PropertyName == SimulationProperties.EncounterShip.DamageReceived ||
            args.PropertyName == SimulationProperties.EncounterModule_Squadron.HealthRatio)
        {
            this.RefreshFighterCounts();
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        if (this.GuiGalaxyScreen != null)
        {
            // This keeps the centring offsets from Load in proportion when the display scale
            // changes.
            this.GuiGalaxyScreen.Root.X *= scale;
            this.GuiGalaxyScreen.Root.Y *= scale;
        }
    }

    public class DuelistBattleSquadronCardComparer : IComparer<AgeTransform>
    {
        public int Compare(AgeTransform left, AgeTransform right)
        {
            // A stack on the left compares greater and a stack on the right compares smaller; two
            // ordinary cards compare equal. This keeps any stack at the end of the table.
            if (left.GetComponent<BattleEntityCardStack>() != null)
            {
                return 1;
            }
            if (right.GetComponent<BattleEntityCardStack>() != null)
            {
                return -1;
            }
            return 0;
        }
    }
}

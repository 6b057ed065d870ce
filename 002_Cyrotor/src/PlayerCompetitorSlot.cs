/*
 * Drives the local or human player's slot on the new-game screen. Bind runs the base binding,
 * resets the custom-skin options, and pushes the selected empire colour to the Chroma service when
 * its SDK is available. Refresh fills the affinity, major population and visible trait list, gates
 * the portrait button on CanModifySlot, and reloads the animated portrait only when the faction
 * changed. Custom ship-skin choices are stored in the application registry and sent to the session
 * through SessionHelper requests. currentAffinityMapping links RefreshCustomSkinOptions to the
 * faction-skin toggle callback, so a refresh must come before that toggle acts.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

using System.Collections.Generic;

using UnityEngine;

public class PlayerCompetitorSlot : CompetitorSlot
{
    /// <summary>
    /// Registry key prefix for faction ship skins. The affinity mapping is appended to it, so each
    /// affinity keeps its own stored choice.
    /// </summary>
    public const string FactionShipsCustomSkinPath = "UserOptions/FactionShipsCustomSkins/";

    /// <summary>
    /// Single registry key for the hero ship skin, shared regardless of faction.
    /// </summary>
    public const string HeroShipsCustomSkinPath = "UserOptions/HeroShipsCustomSkin";

    public AnimatedPortraitDisplay AnimatedPortrait;

    public AgeControlButton PortraitButton;

    public AgePrimitiveLabel GameplayAffinityLabel;

    public AgeTooltip GameplayAffinityTooltip;

    public AgePrimitiveLabel MajorPopulationLabel;

    public AgeTooltip MajorPopulationTooltip;

    public Transform FactionTraitPrefab;

    public AgeTransform FactionTraitsTable;

    public AgeControlScrollView FactionTraitsScrollView;

    public AgeTransform HeroesCustomSkinGroup;

    public AgeControlToggle HeroesCustomSkinToggle;

    public AgeTransform FactionCustomSkinGroup;

    public AgePrimitiveLabel FactionCustomSkinTitle;

    public AgeTooltip FactionCustomSkinTooltip;

    public AgeControlToggle FactionCustomSkinToggle;

    /// <summary>
    /// Faction whose model is currently bound to the portrait. RefreshAnimatedPortrait compares
    /// against it to skip reloading an unchanged faction.
    /// </summary>
    private Faction previousFactionOfAnimatedPortrait;

    /// <summary>
    /// Affinity mapping resolved by the last RefreshCustomSkinOptions call. It stays null when the
    /// slot is not the local player's or no downloadable-content service exists, and the
    /// faction-skin toggle does nothing while it is null.
    /// </summary>
    private StaticString currentAffinityMapping;

    public override void Bind(Session session, LobbySlot lobbySlot, NewGameScreen newGameScreen, CompetitorSlot.PlayerNameValidator nameValidator, bool refreshPortrait = true)
    {
        // The base call always receives true. This class's own refreshPortrait flag instead
        // decides whether stored skins are sent to the session.
        base.Bind(session, lobbySlot, newGameScreen, nameValidator, true);
        this.RefreshCustomSkinOptions(refreshPortrait);

        IChromaService chromaService = Gui.ChromaService;
        // The selected index must lie within EmpireChromaColors. Nothing selected (a negative
        // index) or more drop-list entries than colours skips the update.
        if (chromaService != null && chromaService.SdkAvailable
            && chromaService.EmpireChromaColors != null && EmpireColorDropList.SelectedItem >= 0 && EmpireColorDropList.SelectedItem < chromaService.EmpireChromaColors.Count)
        {
            chromaService.UpdateDefaultChromaColor(chromaService.EmpireChromaColors[EmpireColorDropList.SelectedItem], true); // Update Chroma only for the player's empire
        }
    }

    public void UnbindPortrait()
    {
        // Clearing the remembered faction forces the next RefreshAnimatedPortrait to rebuild, even
        // for the same faction.
        this.previousFactionOfAnimatedPortrait = null;
        this.AnimatedPortrait.Unbind();
    }

    public override void Refresh()
    {
        base.Refresh();
        // Without a session there is nothing to show, so the slot stays as the base refresh left
        // it.
        if (this.session == null)
        {
            return;
        }
        if (this.LobbySlot == null || this.GuiFaction == null)
        {
            Gui.LogWarning("Trying to refresh a PlayerCompetitorSlot with a null LobbySlot or GuiFaction");
        }
        else
        {
            GuiFactionTrait gameplayTrait = this.GuiFaction.AffinityGameplayTrait;
            this.GameplayAffinityLabel.Text = gameplayTrait.Title;
            this.GameplayAffinityTooltip.Class = gameplayTrait.TooltipClass;
            this.GameplayAffinityTooltip.Content = string.Empty;
            this.GameplayAffinityTooltip.Target = gameplayTrait;
            GuiPopulationDefinition majorGuiPopulation = this.GuiFaction.MajorGuiPopulation;
            this.MajorPopulationLabel.Text = majorGuiPopulation.Title;
            this.MajorPopulationTooltip.Class = majorGuiPopulation.TooltipClass;
            this.MajorPopulationTooltip.Content = string.Empty;
            this.MajorPopulationTooltip.Target = majorGuiPopulation;
            List<GuiFactionTrait> guiFactionTraits = new List<GuiFactionTrait>();
            foreach (FactionTrait factionTrait in this.GuiFaction.Faction.Traits)
            {
                // Null, hidden and affinity traits are skipped. The affinity already has its own
                // label above.
                if (factionTrait != null && !factionTrait.IsHidden && !(factionTrait is FactionAffinity))
                {
                    guiFactionTraits.Add(new GuiFactionTrait(factionTrait));
                }
            }
            // Rows are reserved, filled through RefreshTraitItem, then arranged. The scroll view
            // recomputes its position afterwards so it matches the new table size.
            this.FactionTraitsTable.ReserveChildren(guiFactionTraits.Count, this.FactionTraitPrefab, "FactionTraitItem");
            this.FactionTraitsTable.RefreshChildrenIList<GuiFactionTrait>(guiFactionTraits, new AgeTransform.RefreshTableItem<GuiFactionTrait>(this.RefreshTraitItem));
            this.FactionTraitsTable.ArrangeChildren(false);
            this.FactionTraitsScrollView.OnPositionRecomputed();
            // The portrait button, which opens the faction choice window, is enabled only when the
            // slot can be modified. Its tooltip is emptied when the button is disabled.
            this.PortraitButton.AgeTransform.Enable = this.CanModifySlot;
            this.PortraitButton.AgeTransform.AgeTooltip.Content = (this.PortraitButton.AgeTransform.Enable ? "%NewGameFactionChoiceButtonDescription" : string.Empty);
            this.RefreshAnimatedPortrait();
            // Passing false only updates the display and sends nothing to the session.
            this.RefreshCustomSkinOptions(false);
        }
    }

    protected override void OnEmpireColorDropListSelectionCb(GameObject obj = null)
    {
        base.OnEmpireColorDropListSelectionCb(null);

        IChromaService chromaService = Gui.ChromaService;
        if (chromaService != null && chromaService.SdkAvailable
            && chromaService.EmpireChromaColors != null && EmpireColorDropList.SelectedItem >= 0 && EmpireColorDropList.SelectedItem < chromaService.EmpireChromaColors.Count)
        {
            chromaService.UpdateDefaultChromaColor(chromaService.EmpireChromaColors[EmpireColorDropList.SelectedItem], true); // Update Chroma only for the player's empire
        }
    }

    /// <summary>
    /// First hides and switches off both skin options and clears the mapping, so slots of other
    /// players end with no options shown. For the local player, the stored registry values decide
    /// each toggle's state. With sendModifications set, any stored value that differs from the
    /// lobby slot is requested. A faction with no valid skin keeps an empty string here and so
    /// requests an empty skin.
    /// </summary>
    private void RefreshCustomSkinOptions(bool sendModifications = false)
    {
        this.HeroesCustomSkinToggle.State = false;
        this.FactionCustomSkinToggle.State = false;
        this.HeroesCustomSkinGroup.Visible = false;
        this.FactionCustomSkinGroup.Visible = false;
        currentAffinityMapping = null;

        if (IsSlotOfLocalPlayer)
        {
            IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
            if (downloadableContentService != null)
            {
                string heroesCustomSkin = string.Empty;
                string factionCustomSkin = string.Empty;

                // The hero skin option appears only when this downloadable content is shared. The
                // toggle is on when the registry holds a non-empty value.
                if (downloadableContentService.IsShared(DownloadableContent3.ReadOnlyName))
                {
                    // Read Heroes customSkin
                    Cyrotor.Unity.Framework.Application.Registry.TryGetValue(HeroShipsCustomSkinPath, out heroesCustomSkin);

                    this.HeroesCustomSkinGroup.Visible = true;
                    this.HeroesCustomSkinGroup.Enable = this.newGameScreen.CanModifyOwnEmpireSettings;
                    this.HeroesCustomSkinToggle.State = !string.IsNullOrEmpty(heroesCustomSkin);
                }

                // Read Faction customSkin, if any
                StaticString affinityMapping = null;
                StaticString validFactionCustomSkin = null;
                Cyrotor.Unity.Framework.IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
                Faction faction = null;
                if (factionDatabase.TryGetValue(this.LobbySlot.FactionName, out faction))
                {
                    affinityMapping = faction.AffinityMapping;
                }
                // If the faction database has no entry for the slot's faction, the mapping is
                // extracted from the population description instead.
                if (affinityMapping == null && !string.IsNullOrEmpty(this.LobbySlot.PopulationDescription))
                {
                    affinityMapping = PopulationDefinition.ExtractAffinityMapping(this.LobbySlot.PopulationDescription);
                }

                validFactionCustomSkin = downloadableContentService.GetValidShipCustomSkin(affinityMapping);
                currentAffinityMapping = affinityMapping;

                if (validFactionCustomSkin != null)
                {
                    // For a mapping named X, the value is read from
                    // "UserOptions/FactionShipsCustomSkins/X".
                    Cyrotor.Unity.Framework.Application.Registry.TryGetValue(FactionShipsCustomSkinPath + (string)affinityMapping, out factionCustomSkin);

                    // Keys are built from the valid skin name. A skin named S gives the title key
                    // "%SCustomSkinOptionTitle" and the description key
                    // "%SCustomSkinOptionDescription".
                    this.FactionCustomSkinTitle.Text = Gui.Localize(string.Format("%{0}CustomSkinOptionTitle", validFactionCustomSkin));
                    this.FactionCustomSkinTooltip.Content = string.Format("%{0}CustomSkinOptionDescription", validFactionCustomSkin);

                    this.FactionCustomSkinGroup.Visible = true;
                    this.FactionCustomSkinGroup.Enable = this.newGameScreen.CanModifyOwnEmpireSettings;
                    this.FactionCustomSkinToggle.State = !string.IsNullOrEmpty(factionCustomSkin);
                }

                // Send modifications, as needed
                if (sendModifications)
                {
                    // Requests are sent only when the stored value differs from what the lobby
                    // slot already holds.
                    if (this.LobbySlot.FactionShipsCustomSkin != factionCustomSkin)
                    {
                        SessionHelper.RequestChangeFactionShipsCustomSkin(session, LobbySlot.Index, factionCustomSkin);
                    }
                    if (this.LobbySlot.HeroShipsCustomSkin != heroesCustomSkin)
                    {
                        SessionHelper.RequestChangeHeroShipsCustomSkin(session, LobbySlot.Index, heroesCustomSkin);
                    }
                }
            }
        }
    }

    private void RefreshAnimatedPortrait()
    {
        if (this.previousFactionOfAnimatedPortrait == this.GuiFaction.Faction)
            return;

        this.previousFactionOfAnimatedPortrait = this.GuiFaction.Faction;

        this.AnimatedPortrait.Unbind();

        // The portrait is shown with the faction's loaded model, or hidden when LoadModel returns
        // null.
        if (this.AnimatedPortrait != null)
        {
            GameObject gameObject = this.GuiFaction.LoadModel(false);

            if (gameObject != null)
            {
                this.AnimatedPortrait.AgeTransform.Visible = true;
                this.AnimatedPortrait.Bind(gameObject, null, true, true, null, null, null);
                // Sends OnMouseEnter to the portrait right after binding, as a hover would.
                this.AnimatedPortrait.SendMessage("OnMouseEnter", this.AnimatedPortrait.gameObject);
            }
            else
            {
                this.AnimatedPortrait.AgeTransform.Visible = false;
            }
        }
    }

    /// <summary>
    /// Row callback for the trait table. It sets the label text and gives the tooltip the trait's
    /// class and target, with empty content and no context.
    /// </summary>
    private void RefreshTraitItem(AgeTransform tableItem, GuiFactionTrait guiFactionTrait, int index)
    {
        AgePrimitiveLabel component = tableItem.GetComponent<AgePrimitiveLabel>();
        if (component != null)
        {
            component.Text = guiFactionTrait.Title;
        }
        if (tableItem.AgeTooltip != null)
        {
            tableItem.AgeTooltip.Class = guiFactionTrait.TooltipClass;
            tableItem.AgeTooltip.Content = string.Empty;
            tableItem.AgeTooltip.Target = guiFactionTrait;
            tableItem.AgeTooltip.Context = null;
        }
    }

    /// <summary>
    /// Opens the faction choice modal, handing it the current faction, this slot and the session.
    /// </summary>
    private void OnSelectFactionCb(GameObject obj = null)
    {
        FactionChoiceModalWindow window = Gui.GuiService.GetWindow<FactionChoiceModalWindow>(true);
        window.SelectedGuiFaction = this.GuiFaction;
        window.PlayerLobbySlot = LobbySlot;
        window.Session = this.session;
        Gui.GuiService.ShowWindow(window, false);
    }

    /// <summary>
    /// Only acts while the downloadable content is shared. Toggled on, it stores "Pathfinder";
    /// toggled off, it stores an empty string. The value is written to the registry first and then
    /// requested from the session.
    /// </summary>
    private void OnToggleHeroesCustomSkinCb(GameObject obj = null)
    {
        IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
        if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent3.ReadOnlyName))
        {
            string heroesCustomSkin = string.Empty;
            if (this.HeroesCustomSkinToggle.State)
            {
                heroesCustomSkin = "Pathfinder";
                Gui.PlaySound(2801122287u);
            }

            Cyrotor.Unity.Framework.Application.Registry.SetValue(HeroShipsCustomSkinPath, heroesCustomSkin);
            SessionHelper.RequestChangeHeroShipsCustomSkin(session, LobbySlot.Index, heroesCustomSkin);
            Gui.PlaySound(2801122287u);
        }
    }

    /// <summary>
    /// Uses the mapping from the last refresh to look up the valid skin, or an empty string when
    /// the toggle is off. The value is saved under that mapping's registry key and requested from
    /// the session.
    /// </summary>
    private void OnToggleCraversCustomSkinCb(GameObject obj = null)
    {
        IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
        if (downloadableContentService != null && currentAffinityMapping != null)
        {
            string validCustomSkin = (string)downloadableContentService.GetValidShipCustomSkin(currentAffinityMapping);

            if (!this.FactionCustomSkinToggle.State)
            {
                validCustomSkin = string.Empty;
            }

            Cyrotor.Unity.Framework.Application.Registry.SetValue(FactionShipsCustomSkinPath + (string)currentAffinityMapping, validCustomSkin);
            SessionHelper.RequestChangeFactionShipsCustomSkin(session, LobbySlot.Index, validCustomSkin);

            Gui.PlaySound(2801122287u);
        }
    }
}

// The engine's part of the start: what the game's scenes hold, built as Unity builds a scene that loads: the game objects,
// the game's scripts on them (named by type, as a scene names its scripts: a script that is not in the build is reported
// missing and left out, as Unity does), and the values of their serialized fields. Scene assets (art) are not written.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        public const string Boot = "Bootloader";
        public const string Loading = "Loading";
        public const string Main = "Main";

        // The managers that the code expects on the application object, most derived type of each.
        static readonly string[] Managers =
        {
            "SteamManager", "SteamNetworkingManager", "Cyrotor.Unity.Steam.SteamUGCManager", "AchievementManager",
            "DownloadableContentManager",
            "Cyrotor.Unity.Runtime.RuntimeManager", "SerializationManager", "GameDiagnosticsManager", "LocalizationManager", "Cyrotor.Unity.Audio.AudioManager",
            "VideoManager", "VideoStateManager", "InputManager", "CameraManager", "CursorManager", "EventManager", "CommandManager",
            "JobSchedulerManager", "ResourceManager", "GameObjectPoolManager", "Cyrotor.Unity.Networking.NetworkManager",
            "SessionManager", "GameManager", "Cyrotor.Game.GameSettingManager",
            "Cyrotor.Unity.Game.Orders.OrderPolicyManager", "GameStatisticsManager", "LobbySlotReplicationManager", "ChatManager",
            "AIManager", "EndTurnManager", "SynchronizationManager", "AITermFeedbackRepository", "GameplayOptionsManager", "GuiNotificationOptionsManager", "GuiWrapperProvider",
            "GuiBlurManager", "AnimatedPortraitManager", "Cyrotor.Unity.Audio.LipSyncManager", "GalaxyViewTechniqueLoaderManager",
            "G2GFeedManager", "GamesightManager", "PrismGameManager", "UriManager", "TestAutomationManager", "RuntimeModuleSubscriptionManager", "RuntimeModulePublicationManager",
        };

        // The game folder: 002_Cyrotor/ of the source tree that holds this program.
        public static string GameFolder
        {
            get
            {
                for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
                    if (Directory.Exists(Path.Combine(directory.FullName, "002_Cyrotor", "Public")))
                        return Path.Combine(directory.FullName, "002_Cyrotor");
                throw new DirectoryNotFoundException("The game folder 002_Cyrotor/ was not found above " + AppContext.BaseDirectory);
            }
        }

        public static void Install()
        {
            UnityEngine.Application.dataPath = Path.Combine(GameFolder, "Data");
            SceneManager.SceneLoader = Build;
            // The GUI's layer asset: the invalid layer (index 0) and the first, default one.
            Resources.Register(AgeLayerDescriptor.ProjectDesciptorAssetPathAndName, () =>
            {
                var layerDescriptor = ScriptableObject.CreateInstance<AgeLayerDescriptor>();
                layerDescriptor.Layers = new[] { new AgeLayerDescriptor.LayerInfo(0, "Invalid", 0, 0), new AgeLayerDescriptor.LayerInfo(1, "Default", 1, 1) };
                return layerDescriptor;
            });
            RegisterWindow("Gui/DLCItemMinimal", "DLCItemMinimal", ("IconImage", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"));
            // The GUI windows that the window stacks of Public/Gui name by prefab path, with the parts their serialized fields name.
            // The main menu fades in as it shows: its entries appear as its show ends.
            RegisterWindow("Gui/MainMenuScreen", "MainMenuScreen+AgeModifierAlpha", ("Background", "AgePrimitiveImage"), ("ScreenModifierAlpha", "AgeModifierSet"),
                ("MainMenuItemsContainer", "AgeTransform"), ("LineBackdropModifierPosition", "AgeModifierPosition"), ("LineBackdropModifierAlpha", "AgeModifierAlpha"),
                ("GameVersionInfoItem", "GameVersionInfoItem"), ("FeedsBanner", "G2GFeedBannerPanel"), ("FeedsBanner/ContentGroup", "AgeTransform"),
                ("GameVersionInfoItem/VersionAndDLCGroup", "AgeTransform"), ("GameVersionInfoItem/VersionLabel", "AgePrimitiveLabel"),
                ("GameVersionInfoItem/DLCItemsTable", "AgeTransform"), ("GameVersionInfoItem/ModsLabel", "AgePrimitiveLabel"),
                ("GameVersionInfoItem/DLCItemPrefab", "Gui/DLCItemMinimal"),
                ("FeedsBanner/NewsLabel", "AgePrimitiveLabel"), ("FeedsBanner/Travelator", "AgeTransform"), ("FeedsBanner/TravelatorModifierSet", "AgeModifierSet"),
                ("FeedsBanner/UrlButton", "AgeControlButton"), ("MainMenuItemPrefab", "Gui/MainMenuItem"));
            // The main menu's entries and sub-entries: each slides in, fades in and tints its blur (GuiBlurBackground's colour).
            RegisterWindow("Gui/MainMenuSubItem", "MainMenuSubItem", ("Button", "AgeControlButton"), ("TitleLabel", "AgePrimitiveLabel"),
                ("IconImage", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/MainMenuItem", "MainMenuItem", ("MainMenuSubItemPrefab", "Gui/MainMenuSubItem"), ("Button", "AgeControlButton"),
                ("IconImage", "AgePrimitiveImage"), ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"), ("SubItemsContainer", "AgeTransform"),
                ("MainModifierPosition", "AgeModifierPosition"), ("MainModifierAlpha", "AgeModifierAlpha"), ("LabelModifierAlpha", "AgeModifierAlpha"),
                ("BackgroundModifierAlpha", "AgeModifierAlpha"), ("BlurModifierSet", "AgeModifierSet+GuiBlurBackground"), ("ContainerModifierAlpha", "AgeModifierAlpha"));
            // The new game screen: its categories of settings, each setting an item of its control's type (a check box, a drop list).
            RegisterWindow("Gui/NewGameCategoryPanel", "NewGameCategoryPanel", ("CategoryNameLabel", "AgePrimitiveLabel"), ("CategoryBanner", "AgePrimitiveImage"),
                ("NewGameEntriesTable", "AgeTransform"), ("AdvancedButton", "AgeControlButton"), ("CategoryTooltip", "AgeTooltip"));
            RegisterWindow("Gui/SettingCheckBoxItem", "SettingCheckBoxItem", ("AgeTransform", "AgeTransform"), ("SettingTitle", "AgePrimitiveLabel+AgeTooltip"),
                ("ReadOnlyModifier", "GuiReadOnlyModifier"), ("Toggle", "AgeControlToggle"), ("SelectedSettingItemLabel", "AgePrimitiveLabel"),
                ("CurrentSettingTooltip", "AgeTooltip"));
            RegisterWindow("Gui/SettingDropListItem", "SettingDropListItem", ("AgeTransform", "AgeTransform"), ("SettingTitle", "AgePrimitiveLabel+AgeTooltip"),
                ("ReadOnlyModifier", "GuiReadOnlyModifier"), ("DropList", "AgeControlDropList"), ("DropList/CurrentItem", "AgeTransform"),
                ("DropList/PopupMenu", "AgeControlPopup"), ("DropList/PopupMenu/Table", "AgeTransform"), ("DropList/PopupMenu/ItemTemplate", "AgeTransform"),
                ("SelectedSettingItemLabel", "AgePrimitiveLabel"), ("CurrentSettingTooltip", "AgeTooltip"));
            RegisterWindow("Gui/NewGameScreen", "NewGameScreen", ("CategoryPanelPrefab", "Gui/NewGameCategoryPanel"), ("CategoryPanelsContainer", "AgeTransform"),
                ("StartButton", "AgeControlButton"), ("StopButton", "AgeControlButton"), ("ReadyButton", "AgeControlButton"), ("UnreadyButton", "AgeControlButton"),
                ("AfterJoinLoadingPanel", "GuiPanel"), ("StandardSettingItemPrefabs", "Gui/SettingCheckBoxItem"), ("StandardSettingItemPrefabs", "Gui/SettingDropListItem"));
            // The tutorial's level that the new game screen asks a first player.
            RegisterWindow("Gui/TutorialSelectionModalWindow", "TutorialSelectionModalWindow", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("ConfirmButton", "AgeControlButton"), ("BeginnerToggle", "AgeControlToggle"), ("AdvancedToggle", "AgeControlToggle"), ("ExpertToggle", "AgeControlToggle"));
            // The faction choice: a card a faction, its traits, its hulls, its starting situation; the custom faction panel (its sub-panels,
            // the traits' filters and tables).
            RegisterWindow("Gui/FactionCard", "FactionCard+AgeTooltip", ("SelectionToggle", "AgeControlToggle"), ("FactionStillPortrait", "AgePrimitiveImage"),
                ("FactionTitle", "AgePrimitiveLabel"), ("PartialValidityGroup", "AgeTransform"));
            RegisterWindow("Gui/FactionTrait", "ValueDuplet+AgeTooltip", ("Symbol", "AgePrimitiveImage"), ("Value", "AgePrimitiveLabel"));
            RegisterWindow("Gui/HullBar", "AgePrimitiveImage");
            RegisterWindow("Gui/CustomFactionTraitsFilter", "CustomFactionTraitsFilter", ("Label", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/GuiTableHeader", "GuiTableHeader", ("Label", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"), ("SortStatus", "AgeTransform"),
                ("SortAscendingIcon", "AgePrimitiveImage"), ("SortDescendingIcon", "AgePrimitiveImage"));
            // Its details (name, author and description fields, the affinities' drop lists, the portrait), start (government and home
            // planet), population (name, icon, political traits and bonuses) and traits (the tables, their costs) sub-panels.
            RegisterWindow("Gui/CustomFactionPanel", "CustomFactionPanel", new[] { ("DetailsPanel", "CustomFactionDetailsPanel"),
                ("DetailsPanel/AnimatedPortrait", "AnimatedPortraitDisplay"), ("DetailsPanel/NameTextField", "AgeControlTextField"),
                ("DetailsPanel/NameTextField/Label", "AgePrimitiveLabel"), ("DetailsPanel/AuthorTextField", "AgeControlTextField"),
                ("DetailsPanel/AuthorTextField/Label", "AgePrimitiveLabel"), ("DetailsPanel/DescriptionTextField", "AgeControlTextArea"),
                ("DetailsPanel/DescriptionTextField/Label", "AgePrimitiveLabel"), ("DetailsPanel/StillPortrait", "AgePrimitiveImage"),
                ("StartSetupPanel", "CustomFactionStartSetupPanel"), ("StartSetupPanel/GovernmentImage", "AgePrimitiveImage"),
                ("StartSetupPanel/HomePlanetImage", "AgePrimitiveImage"), ("PopulationPanel", "CustomFactionPopulationPanel"),
                ("PopulationPanel/NameTextField", "AgeControlTextField"), ("PopulationPanel/NameTextField/Label", "AgePrimitiveLabel"),
                ("TraitSelectionPanel", "CustomFactionTraitsSelectionPanel"),
                ("TraitSelectionPanel/FiltersRadioGroup", "GuiRadioGroup"), ("TraitSelectionPanel/FiltersRadioGroup/TogglesTable", "AgeTransform"),
                ("TraitSelectionPanel/FilterPrefab", "Gui/CustomFactionTraitsFilter"), ("TraitSelectionPanel/AvailableTraits", "GuiTable"),
                ("TraitSelectionPanel/AvailableTraits/HeadersTable", "AgeTransform"), ("TraitSelectionPanel/AvailableTraits/LinesTable", "AgeTransform"),
                ("TraitSelectionPanel/AvailableTraits/HeaderPrefab", "Gui/GuiTableHeader"), ("TraitSelectionPanel/AvailableTraits/LinePrefab", "Gui/GuiTableLine"),
                ("TraitSelectionPanel/SelectedTraits", "GuiTable"), ("TraitSelectionPanel/SelectedTraits/HeadersTable", "AgeTransform"),
                ("TraitSelectionPanel/SelectedTraits/LinesTable", "AgeTransform"), ("TraitSelectionPanel/SelectedTraits/HeaderPrefab", "Gui/GuiTableHeader"),
                ("TraitSelectionPanel/SelectedTraits/LinePrefab", "Gui/GuiTableLine"), ("TraitSelectionPanel/FactionCostLabel", "AgePrimitiveLabel"),
                ("TraitSelectionPanel/TraitCountLabel", "AgePrimitiveLabel"), ("TraitSelectionPanel/PopulationCostLabel", "AgePrimitiveLabel"),
                ("ValidateButton", "AgeControlButton+AgeTooltip") }.Concat(CustomFactionDropLists.SelectMany(DropList)).ToArray());
            RegisterWindow("Gui/FactionChoiceModalWindow", "FactionChoiceModalWindow", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("CustomFactionPanelPrefab", "Gui/CustomFactionPanel"), ("FactionCardPrefab", "Gui/FactionCard"), ("FactionTraitPrefab", "Gui/FactionTrait"),
                ("HullBarPrefab", "Gui/HullBar"), ("WindowTitle", "AgePrimitiveLabel"), ("FactionMoodImage", "AgePrimitiveImage"),
                ("FactionPortraitDisplay", "AgeTransform"), ("FactionChoicePanel", "GuiPanel"), ("FactionsTable", "AgeTransform"),
                ("FactionsTableScrollView", "AgeControlScrollView"), ("DeleteFactionButton", "AgeControlButton+AgeTooltip"),
                ("EditFactionButton", "AgeControlButton+AgeTooltip"), ("AddFactionButton", "AgeControlButton+AgeTooltip"), ("ValidateButton", "AgeControlButton+AgeTooltip"),
                ("ShipHullGroup", "AgeTransform"), ("HullBarsTable", "AgeTransform"), ("HullImage", "AgePrimitiveImage+AgeTooltip"),
                ("HullTitle", "AgePrimitiveLabel+AgeTooltip"), ("PreviousHullButton", "AgeControlButton"), ("NextHullButton", "AgeControlButton"),
                ("FactionTraitsGroup", "AgeTransform"), ("AffinityLabel", "AgePrimitiveLabel+AgeTooltip"), ("MajorPopulationLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("FactionTraitsTable", "AgeTransform"), ("FactionTraitsScrollView", "AgeControlScrollView"), ("StartingSituationTable", "AgeTransform"),
                ("StartingPlanetItem", "ValueDuplet+AgeTooltip"), ("StartingPlanetItem/Value", "AgePrimitiveLabel"),
                ("StartingGovernmentItem", "ValueDuplet+AgeTooltip"), ("StartingGovernmentItem/Value", "AgePrimitiveLabel"),
                ("StartingPoliticsItem", "ValueDuplet+AgeTooltip"), ("StartingPoliticsItem/Value", "AgePrimitiveLabel"), ("StartingPoliticsItem/Symbol", "AgePrimitiveImage"),
                ("FactionDescriptionGroup", "AgeTransform"), ("FactionTitle", "AgePrimitiveLabel"), ("FactionDescription", "AgePrimitiveLabel+AgeModifierTypewriter"),
                ("FactionDescriptionScrollView", "AgeControlScrollView"), ("MoodPortraitRenderer", "FullscreenAnimatedPortraitRenderer+Camera"));
            // The credits; the list of lobbies to join (Steam's), which the main menu's join game shows.
            RegisterWindow("Gui/CreditScreen", "CreditScreen");
            RegisterWindow("Gui/JoinGameScreen", "JoinGameScreen", ("Table", "GuiTable"), ("Table/HeaderPrefab", "Gui/GuiTableHeader"), ("Table/HeadersTable", "AgeTransform"), ("Table/LinesTable", "AgeTransform"),
                ("LineViewport", "AgeTransform"), ("TableBackground", "AgeTransform"), ("JoinButton", "AgeTransform+AgeTooltip"), ("RefreshButton", "AgeTransform"),
                ("StaticRefreshIcon", "AgePrimitiveImage"), ("RefreshAnimation", "AgeModifierSet"), ("FixModsButton", "AgeTransform+AgeTooltip"));
            RegisterWindow("Gui/PlayerLoadStatus", "PlayerLoadStatus", ("PlayerTitle", "AgePrimitiveLabel"), ("PlayerStatus", "AgePrimitiveLabel"));
            RegisterWindow("Gui/LoadingWindow", "LoadingWindow", ("LoadingImage", "AgePrimitiveImage"), ("Caption", "AgePrimitiveLabel"), ("ProgressValue", "AgeTransform"),
                ("ProgressItemTable", "AgeTransform"), ("TipLabel", "AgePrimitiveLabel"), ("PlayerLoadStatusGroup", "AgeTransform"), ("PlayerLoadStatusTable", "AgeTransform"),
                ("PlayerLoadStatusPrefab", "Gui/PlayerLoadStatus"));
            RegisterWindow("Gui/BlackCurtainWindow", "BlackCurtainWindow");
            // The resources export screen (the main menu's Resources export): the list of the game's ship, weapon and planet art, and the
            // panel that exports the chosen one (its textures, its mesh) under the game folder's "Resources Export".
            RegisterWindow("Gui/ResourcePropertyItem", "ResourceExportPropertyItem", ("TextureMiniatureIcon", "AgePrimitiveImage"),
                ("PropertyNameLabel", "AgePrimitiveLabel"), ("TextureNameLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ResourceExportMaterialItem", "ResourceExportMaterialItem", ("MaterialNameLabel", "AgePrimitiveLabel"),
                ("PropertyItemPrefab", "Gui/ResourcePropertyItem"), ("PropertyItemsTable", "AgeTransform"));
            RegisterWindow("Gui/ResourceExportItem", "ResourceExportItem", ("ResourceTitleLabel", "AgePrimitiveLabel"), ("Toggle", "AgeControlToggle"));
            RegisterWindow("Gui/ResourcesExportScreen", "ResourcesExportScreen", ("ResourcePrefab", "Gui/ResourceExportItem"), ("ResourcesTable", "AgeTransform"),
                ("LoadingGroup", "AgeTransform"), ("LoadingLabel", "AgePrimitiveLabel"), ("ShipsToggle", "AgeControlToggle"), ("WeaponsToggle", "AgeControlToggle"),
                ("PlanetsToggle", "AgeControlToggle"), ("ResourceExportPanel", "ResourceExportPanel"),
                ("ResourceExportPanel/ResourceMaterialPrefab", "Gui/ResourceExportMaterialItem"), ("ResourceExportPanel/ResourceMaterialsTable", "AgeTransform"),
                ("ResourceExportPanel/SelectedResourceGroup", "AgeTransform"), ("ResourceExportPanel/NoResourceSelectedGroup", "AgeTransform"),
                ("ResourceExportPanel/SelectedResourceNameLabel", "AgePrimitiveLabel"), ("ResourceExportPanel/SelectedResourceDetailsLabel", "AgePrimitiveLabel"),
                ("ResourceExportPanel/ExportResultLabel", "AgePrimitiveLabel"), ("ResourceExportPanel/OpenExportFolderButton", "AgeTransform"),
                ("ResourceExportPanel/ExportAllButton", "AgeTransform"));
            // The game's art that the export lists (missing art: blank placeholders): one ship and one weapon.
            foreach (var art in new[] { "Prefabs/Game/SpaceShips/BlankShip", "Prefabs/Game/Weapons/BlankWeapon" })
                Resources.Register(art, () => BlankArt(Path.GetFileName(art)));
            // The modding screen (the main menu's Mods): the available mods (an item a mod, its selection and activation toggles), the
            // chosen mod's details, the log, and its buttons.
            RegisterWindow("Gui/AvailableModItem", "AvailableModItem", ("Tooltip", "AgeTooltip"), ("ModContent", "AgeTransform"),
                ("SelectionToggle", "AgeControlToggle"), ("ToggleContentTable", "AgeTransform"), ("ToggleSecondaryGroup", "AgeTransform"),
                ("ToggleFrame", "AgeTransform"), ("OrderNumberLabel", "AgePrimitiveLabel+AgeTooltip"), ("ModTitleLabel", "AgePrimitiveLabel"),
                ("ModPortraitTexture", "AgePrimitiveTexture"), ("ModTypeLabel", "AgePrimitiveLabel+AgeTooltip"), ("ModAuthorGroup", "AgeTransform"),
                ("ModAuthorLabel", "AgePrimitiveLabel"), ("ModFolderLabel", "AgePrimitiveLabel+AgeTooltip"), ("UploadGroup", "AgeTransform"),
                ("UploadGauge", "AgeTransform"), ("UploadTitle", "AgePrimitiveLabel"), ("PublishingButton", "AgeTransform+AgeTooltip"),
                ("ActivationToggle", "AgeControlToggle"), ("DownloadContent", "AgeTransform"), ("DownloadGauge", "AgeTransform"),
                ("DownloadTitle", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ModLogMessageLine", "ModLogMessageLine", ("MessageIcon", "AgePrimitiveImage"), ("MessageTitle", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ModdingScreen", "ModdingScreen", ("AvailableModsPanel", "ModdingAvailableModsPanel"),
                ("AvailableModsPanel/ModItemPrefab", "Gui/AvailableModItem"), ("AvailableModsPanel/AvailableModItemsScrollView", "AgeControlScrollView"),
                ("AvailableModsPanel/AvailableModItemsTable", "AgeTransform"), ("AvailableModsPanel/NoDataAvailableGroup", "AgeTransform"),
                ("AvailableModsPanel/FolderFiltersTable", "AgeTransform"), ("AvailableModsPanel/WorkshopFilterToggle", "AgeControlToggle"),
                ("AvailableModsPanel/LocalFilterToggle", "AgeControlToggle"), ("AvailableModsPanel/DisableCustomConfigButton", "AgeTransform"),
                ("SelectedModPanel", "ModdingSelectedModPanel"), ("SelectedModPanel/MainContent", "AgeTransform+AgeModifierSet"), ("SelectedModPanel/NoSelectionContent", "AgeTransform+AgeModifierSet"),
                ("SelectedModPanel/ModTitleLabel", "AgePrimitiveLabel"), ("SelectedModPanel/ModAuthorLabel", "AgePrimitiveLabel"),
                ("SelectedModPanel/ModDescriptionLabel", "AgePrimitiveLabel"), ("SelectedModPanel/ModTypeLabel", "AgePrimitiveLabel"),
                ("SelectedModPanel/ModContentTagsLabel", "AgePrimitiveLabel"), ("SelectedModPanel/ModFolderLabel", "AgePrimitiveLabel"),
                ("SelectedModPanel/ModHomepageLabel", "AgePrimitiveLabel"), ("SelectedModPanel/ModVersionLabel", "AgePrimitiveLabel"),
                ("SelectedModPanel/ModReleaseNotesLabel", "AgePrimitiveLabel"), ("SelectedModPanel/ModPortraitTexture", "AgePrimitiveTexture"),
                ("LogPanel", "ModdingLogPanel"), ("LogPanel/LogMessageLinePrefab", "Gui/ModLogMessageLine"), ("LogPanel/LogMessageScrollView", "AgeControlScrollView"),
                ("LogPanel/LogMessageTable", "AgeTransform"), ("ButtonsGroup", "AgeTransform"), ("SteamWorkshopButton", "AgeTransform+AgeTooltip"),
                ("ValidateButton", "AgeTransform+AgeTooltip"), ("WorkshopLegalAgreementButton", "AgeTransform"), ("WorkshopLegalAgreementLabel", "AgeTransform"),
                ("ModdingManualButton", "AgeTransform"), ("ModdingManualLabel", "AgeTransform"));
            // The debug keys' window, which the debug overlay shows with its main menu.
            RegisterWindow("Gui/DebugUIGlobalButtonWindow", "DebugUIGlobalButtonWindow");
            // The movies' window (no movie opens); the score screen at a game's end or from the journal: its first panel slot empty, the second the scores (an empire's toggle
            // each, its score, rank and trivia, the statistics' graphs: a line an empire,
            // a toggle a figure, the axes' marks); the journal, the finished games' table.
            RegisterWindow("Gui/CutsceneModalWindow", "CutsceneModalWindow", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("SubtitleBackdrop", "AgePrimitiveImage"), ("CutsceneSubtitle", "AgePrimitiveLabel"), ("VideoFrame", "AgePrimitiveAVProMovie"),
                ("OverlayGroup", "AgeTransform"), ("AVProMovie", "AgePrimitiveAVProMovie"));
            // A planet's colonisation movie (the in-game stack's), with the planet's discovery label.
            RegisterWindow("Gui/ColonizationCutsceneModalWindow", "ColonizationCutsceneModalWindow", new[] { ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("SubtitleBackdrop", "AgePrimitiveImage"), ("CutsceneSubtitle", "AgePrimitiveLabel"), ("VideoFrame", "AgePrimitiveAVProMovie"),
                ("OverlayGroup", "AgeTransform"), ("AVProMovie", "AgePrimitiveAVProMovie") }.Concat(DiscoveryPlanetLabel()).ToArray());
            RegisterWindow("Gui/VictoryScreenEmpireToggle", "VictoryScreenEmpireToggle+AgeControlToggle", ("IconGroup", "AgePrimitiveImage"),
                ("Icon", "AgePrimitiveImage"), ("WinnerIcon", "AgeTransform"), ("Label", "AgePrimitiveLabel"), ("NoOneImage", "AgePrimitiveImage"));
            RegisterWindow("Gui/VictoryScreenTriviaItem", "VictoryScreenTriviaItem+AgeTooltip", ("TitleLabel", "AgePrimitiveLabel"), ("StillImage", "AgePrimitiveImage"),
                ("AnimatedImage", "AnimatedPortraitDisplay"), ("DescriptionLabel", "AgePrimitiveLabel"), ("DescriptionUnit", "AgePrimitiveImage"));
            RegisterWindow("Gui/VictoryScreenFigureToggle", "VictoryScreenFigureToggle+AgeTooltip", ("Toggle", "AgeControlToggle"), ("Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/VictoryScreenGraph", "VictoryScreenGraph", ("Polyline", "AgePrimitivePolyline"));
            RegisterWindow("Gui/VictoryScreenGraphStep", "VictoryScreenGraphStep", ("Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/VictoryScreen", "VictoryScreen", ("BackgroundImage", "AgePrimitiveImage"), ("ScreenSelection", "GuiRadioGroup"),
                ("ScreenSelection/TogglesTable", "AgeTransform"), ("BackToMenuButton", "AgeTransform"), ("BackToJournalButton", "AgeTransform"),
                ("GoToJournalButton", "AgeTransform"), ("WatchVideoButton", "AgeTransform"), ("Panels", null), ("Panels", "VictoryScreenScoresPanel"),
                ("Panels/VictoryTypeLabel", "AgePrimitiveLabel+AgeTooltip"), ("Panels/DifficultyLabel", "AgePrimitiveLabel"),
                ("Panels/EmpireRadioGroup", "GuiRadioGroup"), ("Panels/EmpireRadioGroup/TogglesTable", "AgeTransform"),
                ("Panels/EmpireTogglePrefab", "Gui/VictoryScreenEmpireToggle"), ("Panels/ScoresScreenTitle", "AgePrimitiveLabel"),
                ("Panels/FactionAnimatedPortrait", "AnimatedPortraitDisplay"), ("Panels/ScoreLabel", "AgePrimitiveLabel"), ("Panels/RankLabel", "AgePrimitiveLabel"),
                ("Panels/LoreResumeLabel", "AgePrimitiveLabel"), ("Panels/TriviasGroup", "AgeTransform"), ("Panels/TriviasTable", "AgeTransform"),
                ("Panels/TriviaPrefab", "Gui/VictoryScreenTriviaItem"), ("Panels/Graphs", "VictoryScreenGraphSection"),
                ("Panels/Graphs/FigureTogglesTable", "AgeTransform"), ("Panels/Graphs/FigureTogglePrefab", "Gui/VictoryScreenFigureToggle"), ("Panels/Graphs/FigureSelector", "GuiRadioGroup"),
                ("Panels/Graphs/FigureSelector/TogglesTable", "AgeTransform"), ("Panels/Graphs/HistorySection", "AgeTransform"),
                ("Panels/Graphs/NotEnoughDataLabel", "AgePrimitiveLabel"), ("Panels/Graphs/GraphsGroup", "AgeTransform"), ("Panels/Graphs/GraphsPrefab", "Gui/VictoryScreenGraph"),
                ("Panels/Graphs/XAxis", "GuiGraphAxis"), ("Panels/Graphs/XAxis/StepsGroup", "AgeTransform"), ("Panels/Graphs/XAxis/StepPrefab", "Gui/VictoryScreenGraphStep"),
                ("Panels/Graphs/YAxis", "GuiGraphAxis"), ("Panels/Graphs/YAxis/StepsGroup", "AgeTransform"), ("Panels/Graphs/YAxis/StepPrefab", "Gui/VictoryScreenGraphStep"));
            RegisterWindow("Gui/GuiTableCellScoreScreenButton", "GuiTableCellScoreScreenButton", ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/JournalModalWindow", "JournalModalWindow", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("EndGameSummaryGuiTable", "GuiTable"), ("EndGameSummaryGuiTable/HeaderPrefab", "Gui/GuiTableHeader"),
                ("EndGameSummaryGuiTable/LinePrefab", "Gui/GuiTableLine"), ("EndGameSummaryGuiTable/HeadersTable", "AgeTransform"),
                ("EndGameSummaryGuiTable/LinesTable", "AgeTransform"), ("EndGameSummaryGuiTable/LinesScrollView", "AgeControlScrollView"),
                ("NoDataAvailableLabel", "AgePrimitiveLabel"), ("ModToggle", "AgeControlToggle"));
            RegisterWindow("Gui/GameMenuModalWindow", "GameMenuModalWindow+AgeModifierSet", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("Title", "AgeTransform+AgeModifierSet"), ("Circle", "AgeTransform+AgeModifierSet"),
                ("ShowGameSettingsPanelToggle", "AgeControlToggle"), ("GameSettingsPanel", "InGameSettingsPanel"),
                ("GameSettingsPanel/InGameSettingCategoriesScrollView", "AgeControlScrollView"), ("GameSettingsPanel/InGameSettingCategoriesTable", "AgeTransform"),
                ("ShowTimerSettingsPanelToggle", "AgeControlToggle"), ("TimerSettingsPanel", "InGameTimerSettingsPanel"),
                ("TimerSettingsPanel/InGameSettingCategoriesScrollView", "AgeControlScrollView"), ("TimerSettingsPanel/InGameSettingCategoriesTable", "AgeTransform"),
                ("TimerSettingsPanel/ChangesTakeEffectAtNextTurn", "AgePrimitiveLabel"),
                ("GameVersionInfoItem", "GameVersionInfoItem"), ("GameVersionInfoItem/VersionAndDLCGroup", "AgeTransform"),
                ("GameVersionInfoItem/VersionLabel", "AgePrimitiveLabel"), ("GameVersionInfoItem/DLCItemsTable", "AgeTransform"),
                ("GameVersionInfoItem/ModsLabel", "AgePrimitiveLabel"), ("GameVersionInfoItem/DLCItemPrefab", "Gui/DLCItemMinimal"),
                ("SaveGameButton", "AgeTransform+AgeTooltip"), ("LoadGameButton", "AgeTransform+AgeTooltip"), ("QuitGameButton", "AgeTransform+AgeTooltip"),
                ("ExitToDesktopButton", "AgeTransform+AgeTooltip"));
            // The load and save windows (the game menu's, and the main menu's load, the same window under another name): the saves' list
            // (a table of lines, each a cell per column of its GuiElement, under the headers), the title field and the buttons.
            RegisterWindow("Gui/GuiTableLine", "GuiTableLine", ("CellsTable", "AgeTransform"), ("SelectionToggle", "AgeControlToggle"),
                ("DoubleClickButton", "AgeControlButton"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/GuiTableCellText", "GuiTableCellText", ("Label", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            // The systems list's population cell: its growth, its next population's icon, its spaceport and siege icons; a click opens the planet cards.
            RegisterWindow("Gui/GuiTableCellSystemPopulation", "GuiTableCellSystemPopulation", ("PopulationValue", "AgePrimitiveLabel"),
                ("GrowthPositiveGroup", "AgeTransform"), ("GrowthNegativeGroup", "AgeTransform"), ("GrowthStableGroup", "AgeTransform"), ("TurnsValue", "AgePrimitiveLabel"),
                ("NextPopulationIcon", "AgePrimitiveImage+AgeTooltip"), ("SpaceportIcon", "AgeTransform"), ("SpaceportTransitIcon", "AgeTransform+AgeTooltip"),
                ("SiegeIcon", "AgeTransform"), ("SelectionButton", "AgeControlButton"), ("Tooltip", "AgeTooltip"));
            // The systems list's status cell: a circle a planet of the system; a click opens the planet cards with their actions.
            RegisterWindow("Gui/GuiTableCellSystemStatus", "GuiTableCellSystemStatus", ("Label", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"),
                ("PlanetCirclesTable", "AgeTransform"), ("SelectionButton", "AgeControlButton"));
            // The systems list's hero cell: the hero's portrait, or the empty slot's image; a click opens the hero selection or inspection window.
            RegisterWindow("Gui/GuiTableCellAssignedHero", "GuiTableCellAssignedHero", ("Portrait", "AgePrimitiveImage"), ("EmptyAssignment", "AgePrimitiveImage"),
                ("SelectionButton", "AgeControlButton"), ("Tooltip", "AgeTooltip"));
            foreach (var path in new[] { "Gui/LoadSaveModalWindow", "Gui/OutGameLoadModalWindow" })
                RegisterWindow(path, "LoadSaveModalWindow", ("BackgroundGroup", "AgeTransform"), ("WindowTitle", "AgePrimitiveLabel+AgeTooltip"), ("MainContainer", "AgeTransform"),
                    ("GuiTable", "GuiTable"), ("GuiTable/HeaderPrefab", "Gui/GuiTableHeader"), ("GuiTable/LinePrefab", "Gui/GuiTableLine"),
                    ("GuiTable/HeadersTable", "AgeTransform"), ("GuiTable/LinesTable", "AgeTransform"), ("GuiTable/LinesScrollView", "AgeControlScrollView"),
                    ("SaveNameTextField", "AgeControlTextField"), ("SaveNameTextField/Label", "AgePrimitiveLabel"), ("LoadButton", "AgeControlButton+AgeTooltip"),
                    ("DeleteButton", "AgeControlButton"), ("SaveButton", "AgeControlButton"),
                    ("CloudToggle", "AgeControlToggle"), ("FixModsButton", "AgeTransform+AgeTooltip"));
            // The options window that the main menu's and the game menu's Settings show: a tab toggle and a panel a category, which
            // it instantiates from their prefabs, each panel's table holding an item an option, from the item prefab of its kind.
            RegisterWindow("Gui/OptionsTabToggle", "OptionsTabToggle", ("Toggle", "AgeControlToggle"), ("TitleLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/OptionCheckboxItem", "OptionCheckboxItem", ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"), ("Toggle", "AgeControlToggle"));
            RegisterWindow("Gui/OptionDropListItem", "OptionDropListItem", ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"), ("DropList", "AgeControlDropList"),
                ("DropList/CurrentItem", "AgeTransform"), ("DropList/PopupMenu", "AgeControlPopup"), ("DropList/PopupMenu/Table", "AgeTransform"),
                ("DropList/PopupMenu/ItemTemplate", "AgeTransform+AgeControlToggle"));
            RegisterWindow("Gui/OptionSliderItem", "OptionSliderItem", ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"),
                ("SliderContainer", "AgeControlDalnoLixArea"), ("Slider", "AgeControlSlider"));
            RegisterWindow("Gui/OptionKeyMappingItem", "OptionKeyMappingItem", ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"),
                ("PrimaryKeyBindingField", "AgeControlKeyBindingField"), ("PrimaryKeyBindingField/Label", "AgePrimitiveLabel"),
                ("SecondaryKeyBindingField", "AgeControlKeyBindingField"), ("SecondaryKeyBindingField/Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/OptionsTabPanel", "OptionsTabPanel", ("OptionsTable", "AgeTransform"), ("OptionCheckboxPrefab", "Gui/OptionCheckboxItem"),
                ("OptionDropListPrefab", "Gui/OptionDropListItem"), ("OptionSliderPrefab", "Gui/OptionSliderItem"), ("OptionKeyMappingPrefab", "Gui/OptionKeyMappingItem"));
            RegisterWindow("Gui/OptionsModalWindow", "OptionsModalWindow", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("OptionsTabTogglePrefab", "Gui/OptionsTabToggle"), ("OptionsTabPanelPrefab", "Gui/OptionsTabPanel"), ("RadioGroup", "GuiRadioGroup"),
                ("RadioGroup/TogglesTable", "AgeTransform"), ("TabPanelsContainer", "AgeTransform"), ("CancelButton", "AgeControlButton"),
                ("ApplyButton", "AgeControlButton"), ("ResetButton", "AgeControlButton"), ("ResetInGameButton", "AgeControlButton"),
                ("OutGameParts", "AgeTransform"), ("InGameParts", "AgeTransform"));
            // The message box that asks each confirmation, with its optional timeout (a gauge that runs down).
            RegisterWindow("Gui/MessageBoxWindow", "MessageBoxWindow", ("BackgroundGroup", "AgeTransform"), ("Background", "AgePrimitiveImage"),
                ("MainContainer", "AgeTransform"), ("TitleLabel", "AgePrimitiveLabel"), ("MessageLabel", "AgePrimitiveLabel"),
                ("MessageScrollView", "AgeControlScrollView"), ("ValidateButton", "AgeControlButton"), ("CancelButton", "AgeControlButton"),
                ("AlternativeButton", "AgeControlButton"), ("G2GButton", "AgeControlButton"), ("ValidateLabel", "AgePrimitiveLabel"),
                ("CancelLabel", "AgePrimitiveLabel"), ("AlternativeLabel", "AgePrimitiveLabel"), ("TimeoutGroup", "AgeTransform"),
                ("TimeoutGaugeModifier", "AgeModifierSet"));
            RegisterWindow("Gui/MessageBoxNonBlockingWindow", "MessageBoxNonBlockingWindow");
            RegisterWindow("Gui/PinnedQuestWindow", "PinnedQuestWindow+GuiPlayerEmpireChangeNotifier", ("PinnedQuestPanel", "PinnedQuestPanel"),
                ("PinnedQuestPanel/ContentGroup", "AgeTransform"), ("PinnedQuestPanel/UnpinButton", "AgeControlButton"),
                ("PinnedQuestPanel/ShowLocationButton", "AgeControlButton"), ("PinnedQuestPanel/QuestTitleLabel", "AgePrimitiveLabel"),
                ("PinnedQuestPanel/QuestObjectiveIcon", "AgePrimitiveImage"), ("PinnedQuestPanel/QuestObjectiveLabel", "AgePrimitiveLabel"),
                ("PinnedQuestPanel/QuestObjectiveTooltip", "AgeTooltip"), ("PinnedQuestPanel/QuestProgressLabel", "AgePrimitiveLabel"),
                ("PinnedQuestPanel/ShowLocationButtonHighlight", "AgeTransform"), ("PinnedQuestPanel/TruncateMarker", "AgeTransform"));
            RegisterWindow("Gui/TutorialWindow", "TutorialWindow+GuiPlayerEmpireChangeNotifier", ("TutorialPopupPanel", "TutorialPopupPanel+AgeModifierSet"),
                ("TutorialPopupPanel/PageSelector", "Cyrotor.Unity.Framework.StepSelector"), ("TutorialPopupPanel/PageSelector/MarksTable", "AgeTransform"),
                ("TutorialPopupPanel/PageSelector/RadioGroup", "GuiRadioGroup"), ("TutorialPopupPanel/PageSelector/RadioGroup/TogglesTable", "AgeTransform"),
                ("TutorialPopupPanel/AnimatedPortrait", "AnimatedPortraitDisplay"),
                ("TutorialPopupPanel/TitleLabel", "AgePrimitiveLabel"), ("TutorialPopupPanel/DescriptionLabel", "AgePrimitiveLabel"),
                ("TutorialPopupPanel/CloseButton", "AgeControlButton"), ("TutorialPopupPanel/MinimizeToggle", "AgeControlToggle"),
                ("TutorialPopupPanel/ShowLocationButton", "AgeControlButton"), ("TutorialPopupPanel/PreviousPageButton", "AgeControlButton"),
                ("TutorialPopupPanel/NextPageButton", "AgeControlButton"), ("TutorialPopupPanel/PanelContentGroup", "AgeTransform"),
                ("TutorialPopupPanel/ContentGroup", "AgeTransform"), ("TutorialPopupPanel/BottomButtonsGroup", "AgeTransform"),
                ("HighlightManager", "GuiHighlightManager"), ("HighlightManager/HighlightGroup", "AgeTransform"));
            // A notification window's parts (NotificationWindow's), then each window's own.
            var notificationParts = new[] { ("ModalButton", "AgeControlButton"),
                ("TitleGroup", "AgeTransform"), ("MainContainer", "AgeTransform"), ("NextNotificationButton", "AgeControlButton"),
                ("PreviousNotificationButton", "AgeControlButton"), ("NotificationIcon", "AgePrimitiveImage"), ("NotificationImage", "AgePrimitiveImage"),
                ("NotificationTitle", "AgePrimitiveLabel"), ("NotificationDescription", "AgePrimitiveLabel+AgeModifierTypewriter"),
                ("AutoPopupToggle", "AgeControlToggle"), ("MinimizeButton", "AgeControlButton"), ("DismissButton", "AgeControlButton"),
                ("ShowLocationButton", "AgeControlButton"), ("DescriptionGroup", "AgeTransform") };
            var notificationPartsWithoutDescription = notificationParts.Where(part => part.Item1 != "DescriptionGroup").ToArray();
            // A plain notification: its title and description (a marketplace event begun, a new government...).
            RegisterWindow("Gui/InformationNotificationWindow", "InformationNotificationWindow", notificationParts);
            // A trading company's headquarters or subsidiary destroyed or lost: its title and description.
            RegisterWindow("Gui/TradingNotificationWindow", "TradingNotificationWindow", notificationParts);
            // A pirate mark's end, its mission's report: the cause, the ships destroyed and damaged, the turns blockading, the resources leeched.
            RegisterWindow("Gui/PirateMissionReportNotificationWindow", "PirateMissionReportNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("CauseLabel", "AgePrimitiveLabel"), ("MissionReportPanel", "AgeTransform"), ("MissionReportToggle", "AgeControlToggle"),
                ("DestroyedShipsCountLabel", "AgePrimitiveLabel"), ("DamagedShipsCountLabel", "AgePrimitiveLabel"), ("TurnsSpentBlockadingLabel", "AgePrimitiveLabel"),
                ("RawLeechedResourcesLine", "AgeTransform"), ("ResourceItemPrefab", "Gui/ResourceItem"), ("RawLeechedResourcesTable", "AgeTransform"),
                ("RawLeechedResourcesNoneLabel", "AgeTransform"), ("PlayerLeechedResourcesTable", "AgeTransform"), ("PlayerLeechedResourcesNoneLabel", "AgeTransform") }).ToArray());
            RegisterWindow("Gui/EmpireIntroductionNotificationWindow", "EmpireIntroductionNotificationWindow", notificationParts.Concat(new[] {
                ("DescriptionScrollView", "AgeControlScrollView"), ("DescriptionScrollView/virtualArea", "AgeTransform"), ("PortraitDisplay", "AnimatedPortraitDisplay"),
                ("EmpireInfoToggle", "AgeControlToggle"), ("EmpireInfoPanel", "NegotiationEmpireInfoPanel"), ("EmpireInfoPanel/TitleLabel", "AgePrimitiveLabel"),
                ("EmpireInfoPanel/ContentScrollView", "AgeControlScrollView"), ("EmpireInfoPanel/ContentScrollView/virtualArea", "AgeTransform"), ("EmpireInfoPanel/ContentTable", "AgeTransform"),
                ("EmpireInfoPanel/EmpireDescriptionLabel", "AgePrimitiveLabel"), ("EmpireInfoPanel/AffinityGroup", "AgeTransform"),
                ("EmpireInfoPanel/AffinityNameLabel", "AgePrimitiveLabel"), ("EmpireInfoPanel/AffinityDescriptionLabel", "AgePrimitiveLabel"),
                ("EmpireInfoPanel/TraitsGroupTable", "AgeTransform"), ("EmpireInfoPanel/TraitsTable", "AgeTransform"),
                ("EmpireInfoPanel/PersonalitiesGroupSeparator", "AgeTransform"), ("EmpireInfoPanel/PersonalitiesGroup", "AgeTransform"),
                ("EmpireInfoPanel/PersonalitiesTable", "AgeTransform") }).ToArray());
            // A technology stage opened, a technology researched: their notifications (which have no description group).
            RegisterWindow("Gui/TechnologyStageUnlockedNotificationWindow", "TechnologyStageUnlockedNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("StageTooltip", "AgeTooltip"), ("StageTitle", "AgePrimitiveLabel"), ("DeedGroup", "AgeTransform"), ("DeedImage", "AgePrimitiveImage"),
                ("DeedTooltip", "AgeTooltip"), ("DeedName", "AgePrimitiveLabel") }).ToArray());
            RegisterWindow("Gui/TechnologyUnlockedNotificationWindow", "TechnologyUnlockedNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("TechnologyScreenButton", "AgeTransform"), ("DeckPanelButton", "AgeTransform"), ("CompletedTooltip", "AgeTooltip"),
                ("CompletedImage", "AgePrimitiveImage"), ("CompletedTitle", "AgePrimitiveLabel"), ("CompletedDescriptionSW", "AgeControlScrollView"),
                ("CompletedDescription", "AgePrimitiveLabel+AgeModifierTypewriter"), ("CompletedUnlocksTable", "AgeTransform"), ("NextTechnologyGroup", "AgeTransform"),
                ("NextTooltip", "AgeTooltip"), ("NextImage", "AgePrimitiveImage"), ("NextTitle", "AgePrimitiveLabel"), ("NextUnlocksTable", "AgeTransform"),
                ("EmptyNextTechnologyGroup", "AgeTransform"), ("SuggestedTechnologiesPanel", "SuggestedTechnologiesPanel"),
                ("SuggestedTechnologiesPanel/SuggestedTechnologiesTable", "AgeTransform"), ("SuggestedTechnologiesPanel/TechnologyItemHelperPrefab", "Gui/TechnologyItem2") }).ToArray());
            // A hero's news (its recruitment...), with its portrait and its unspent skill points.
            RegisterWindow("Gui/HeroUpdateNotificationWindow", "HeroUpdateNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("PortraitDisplay", "AnimatedPortraitDisplay"), ("InspectButtonTooltip", "AgeTooltip"), ("InspectLabel", "AgePrimitiveLabel"),
                ("UnspentSkillsGroup", "AgeTransform"), ("UnspentSkillsValue", "AgePrimitiveLabel") }).ToArray());
            // An empire's elimination (the player's leads to the score screen); the victory or defeat that ends the game, with its
            // winners' list.
            RegisterWindow("Gui/EmpireEliminatedNotificationWindow", "EmpireEliminatedNotificationWindow", notificationParts.Concat(new[] {
                ("EliminationGroups", "AgeTransform"), ("NormalGroups", "AgeTransform"), ("ScoreScreenButton", "AgeTransform+AgeTooltip") }).ToArray());
            // The constructions completed at a turn's end, a line each: the system, the construction and the queue's next.
            RegisterWindow("Gui/ConstructionCompletedNotificationLine", "ConstructionCompletedNotificationLine", ("SystemName", "AgePrimitiveLabel"),
                ("CompletedConstructionTooltip", "AgeTooltip"), ("CompletedConstructionIcon", "AgePrimitiveImage"), ("CompletedConstructionName", "AgePrimitiveLabel"),
                ("NextConstructionTooltip", "AgeTooltip"), ("NextConstructionGroup", "AgeTransform"), ("NextConstructionIcon", "AgePrimitiveImage"),
                ("NextConstructionName", "AgePrimitiveLabel"), ("NextConstructionRemainingTurns", "AgePrimitiveLabel"), ("NoNextConstructionGroup", "AgeTransform"));
            RegisterWindow("Gui/ConstructionCompletedNotificationWindow", "ConstructionCompletedNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("CompletedConstructionLinePrefab", "Gui/ConstructionCompletedNotificationLine"), ("CompletedConstructionLinesTable", "AgeTransform"),
                ("ContentContainer", "AgeTransform") }).ToArray());
            // A curiosity discovered: its effects, an item each, beside the description, whose animation the items follow.
            RegisterWindow("Gui/CuriosityEffectItem", "CuriosityEffectItem+AgeModifierSet", ("TitleLabel", "AgePrimitiveLabel"), ("EffectLabel", "AgePrimitiveLabel"),
                ("EffectCategory", "AgePrimitiveLabel"), ("EffectIconSquare", "AgePrimitiveImage"), ("EffectIconRectangle", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/CuriosityDiscoveredNotificationWindow", "CuriosityDiscoveredNotificationWindow", notificationParts.Where(part => part.Item1 != "NotificationDescription")
                .Concat(new[] { ("NotificationDescription", "AgePrimitiveLabel+AgeModifierTypewriter+AgeModifierSet"), ("CuriosityEffectItemPrefab", "Gui/CuriosityEffectItem"),
                ("CuriositiesEffectsTable", "AgeTransform") }).ToArray());
            // A quest begun: its lore, its choices (a card an objective set) or its objective, and the rewards of each.
            RegisterWindow("Gui/QuestRewardItem", "QuestRewardItem+AgeTooltip", ("CategoryGroup", "AgeTransform"), ("CategoryIcon", "AgePrimitiveImage"),
                ("SubcategoryCircle", "AgePrimitiveArc"), ("RewardLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/QuestChoiceItem", "QuestChoiceItem+AgeModifierSet+AgeTooltip+AgeControlToggle", ("Title", "AgePrimitiveLabel"), ("Icon", "AgePrimitiveImage"),
                ("Background", "AgePrimitiveImage"));
            RegisterWindow("Gui/QuestBegunNotificationWindow", "QuestBegunNotificationWindow+AgeModifierSet", notificationParts.Where(part => part.Item1 != "DescriptionGroup").Concat(new[] {
                ("StatusContentGroup", "AgeTransform"), ("QuestDescriptionContent", "AgeTransform"), ("ObjectiveStatus", "AgePrimitiveLabel+AgeTooltip"),
                ("ObjectiveGroup", "AgeTransform"), ("ObjectiveStatusDescriptionLabel", "AgePrimitiveLabel"), ("RewardGroup", "AgeTransform"),
                ("RewardDescriptionGroup", "AgeTransform"), ("PinToggle", "AgeControlToggle+AgeTooltip"), ("PinToggleLabel", "AgePrimitiveLabel"),
                ("ValidateButton", "AgeControlButton") }).Concat(QuestLoreGroup("QuestLoreGroup")).Concat(QuestObjectiveTitle("QuestObjectiveTitle"))
                .Concat(QuestRewards("")).Concat(new[] { ("QuestParticipants", "QuestParticipantTable"), ("QuestParticipants/TitleLabel", "AgePrimitiveLabel"),
                ("QuestParticipants/ParticipantsTable", "AgeTransform"), ("QuestChoicePanel", "QuestChoicePanel"), ("QuestChoicePanel/ChoicesRadioGroup", "GuiRadioGroup"),
                ("QuestChoicePanel/ChoicesTable", "AgeTransform"), ("QuestChoicePanel/ChoiceItemPrefab", "Gui/QuestChoiceItem"),
                ("QuestChoicePanel/SelectedChoiceModifier", "AgeModifierSet") }).Concat(QuestObjectiveTitle("QuestChoicePanel/ObjectiveTitle"))
                .Concat(QuestRewards("QuestChoicePanel/")).ToArray());
            // A quest completed: its lore, its objective's outcome and its rewards.
            RegisterWindow("Gui/QuestCompletedNotificationWindow", "QuestCompletedNotificationWindow+AgeModifierSet", notificationParts.Concat(new[] {
                ("DescriptionContentTable", "AgeTransform"), ("StatusContentGroup", "AgeTransform"), ("StatusTitle", "AgePrimitiveLabel"),
                ("OutcomeTitleGroup", "AgeTransform"), ("OutcomeDescriptionLabel", "AgePrimitiveLabel") }).Concat(QuestLoreGroup("QuestLoreGroup"))
                .Concat(QuestObjectiveTitle("ObjectiveTitle")).Concat(QuestRewards("")).ToArray());
            // The narrative screen (the pinned quest's click, F7): a card a quest of the chosen state, the selected quest's panel, and the
            // quests' report and narrative events' side panels.
            RegisterWindow("Gui/QuestCard", "QuestCard+AgeControlToggle", ("PinToggle", "AgeControlToggle"), ("Icon", "AgePrimitiveImage"),
                ("Title", "AgePrimitiveLabel"), ("Category", "AgePrimitiveLabel"));
            RegisterWindow("Gui/QuestReportSidePanel", "QuestReportSidePanel", ("ContentGroup", "AgeTransform"), ("CurrentQuestNumberLabel", "AgePrimitiveLabel"),
                ("CompletedQuestNumberLabel", "AgePrimitiveLabel"), ("FailedQuestNumberLabel", "AgePrimitiveLabel"), ("AllQuestNumberLabel", "AgePrimitiveLabel"),
                ("CompletedGauge", "AgePrimitiveArc"), ("FailedGauge", "AgePrimitiveArc"));
            RegisterWindow("Gui/NarrativeEventsSidePanel", "NarrativeEventsSidePanel", ("ContentGroup", "AgeTransform"), ("NoActiveEventsGroup", "AgeTransform"),
                ("ActiveEventsScrollView", "AgeControlScrollView"), ("ActiveEventsTable", "AgeTransform"));
            RegisterWindow("Gui/NarrativeScreen", "NarrativeScreen+GuiPlayerEmpireChangeNotifier", new[] { ("QuestsReportSidePanelPrefab", "Gui/QuestReportSidePanel"),
                ("NarrativeEventsSidePanelPrefab", "Gui/NarrativeEventsSidePanel"), ("QuestCardPrefab", "Gui/QuestCard"), ("QuestSelectionTogglesTable", "AgeTransform"),
                ("QuestListScrollView", "AgeControlScrollView"), ("QuestListScrollView/viewport", "AgeTransform"), ("QuestListScrollView/virtualArea", "AgeTransform"),
                ("QuestListTable", "AgeTransform"), ("QuestSelectionLineIndented", "AgePrimitiveLineIndented"), ("QuestFilteringRadioGroup", "GuiRadioGroup"),
                ("QuestSelectionLeftButton", "AgeControlButton"), ("QuestSelectionRightButton", "AgeControlButton"), ("CurrentQuestIndexText", "AgePrimitiveLabel"),
                ("MinorFactionButton", "AgeTransform"), ("MinorFactionImage", "AgePrimitiveImage"), ("SelectedQuestPanel", "NarrativeScreenSelectedQuestPanel"),
                ("SelectedQuestPanel/Title", "AgePrimitiveLabel"), ("SelectedQuestPanel/Image", "AgePrimitiveImage"),
                ("SelectedQuestPanel/PendingObjectiveChoiceGroup", "AgeTransform"), ("SelectedQuestPanel/ContentGroup", "AgeTransform"),
                ("SelectedQuestPanel/GameplayContentGroup", "AgeTransform"), ("SelectedQuestPanel/RewardGroup", "AgeTransform") }
                .Concat(QuestLoreGroup("SelectedQuestPanel/Lore")).Concat(QuestObjectiveTitle("SelectedQuestPanel/Objective")).Concat(new[] {
                ("SelectedQuestPanel/Rewards", "QuestRewardsTable"), ("SelectedQuestPanel/Rewards/RewardsTable", "AgeTransform"),
                ("SelectedQuestPanel/Rewards/RewardPrefab", "Gui/QuestRewardItem"), ("SelectedQuestPanel/Podium", "QuestPodiumTable"),
                ("SelectedQuestPanel/Podium/PodiumLineTable", "AgeTransform") }).ToArray());
            // A system's population gained or lost, a line each.
            RegisterWindow("Gui/PopulationChangeNotificationLine", "PopulationChangeNotificationLine", ("SystemName", "AgePrimitiveLabel"),
                ("PopulationName", "AgePrimitiveLabel"), ("PopulationNb", "AgePrimitiveLabel"), ("TooltipReason", "AgeTooltip"));
            RegisterWindow("Gui/PopulationChangeNotificationWindow", "PopulationChangeNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("PopulationChangeLinePrefab", "Gui/PopulationChangeNotificationLine"), ("PopulationChangeLinesTable", "AgeTransform"),
                ("ContentContainer", "AgeTransform") }).ToArray());
            // An outpost that became a colony (its manage button focuses the system).
            RegisterWindow("Gui/OutpostToColonyNotificationWindow", "OutpostToColonyNotificationWindow", notificationPartsWithoutDescription);
            // A relation changed between two empires (a war declared...), with the alliances' members; a contract proposed or answered.
            RegisterWindow("Gui/AllianceMemberLine", "AllianceMemberLine", ("NameLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/DiplomaticRelationChangeNotificationWindow", "DiplomaticRelationChangeNotificationWindow", notificationParts.Concat(new[] {
                ("DetailsGroup", "AgeTransform"), ("DetailsGroupMinor", "AgeTransform"), ("DidNotAgreeWarButton", "AgeTransform+AgeControlButton"),
                ("MemberLinePrefab", "Gui/AllianceMemberLine"), ("PortraitDisplay", "AnimatedPortraitDisplay"), ("PreviousRelationIcon", "AgePrimitiveImage"),
                ("PreviousRelationIconMinor", "AgePrimitiveImage"), ("PreviousRelationLabel", "AgePrimitiveLabel"), ("PreviousRelationLabelMinor", "AgePrimitiveLabel"),
                ("NewRelationIcon", "AgePrimitiveImage"), ("NewRelationIconMinor", "AgePrimitiveImage"), ("NewRelationLabel", "AgePrimitiveLabel"),
                ("NewRelationLabelMinor", "AgePrimitiveLabel"), ("MyAllianceGroup", "AgeTransform"), ("MyAllianceTable", "AgeTransform"),
                ("TheirAllianceGroup", "AgeTransform"), ("TheirAllianceTable", "AgeTransform") }).ToArray());
            RegisterWindow("Gui/DiplomaticInteractionNotificationWindow", "DiplomaticInteractionNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("ContributionPanel", "NegotiationContributionPanel"), ("ContributionPanel/ContributionTermLinePrefab", "Gui/ContributionTermLine"),
                ("ContributionPanel/TermsScrollView", "AgeControlScrollView"), ("ContributionPanel/TermsScrollView/virtualArea", "AgeTransform"),
                ("ContributionPanel/SymmetricalTermsTable", "AgeTransform"), ("ContributionPanel/MyTermsTable", "AgeTransform"), ("ContributionPanel/HisTermsTable", "AgeTransform"),
                ("ContributionPanel/PlaceholderTermLinePrefab", "Gui/PlaceholderTermLine"), ("ContributionPanel/MyPlaceholderTermsTable", "AgeTransform"),
                ("ContributionPanel/HisPlaceholderTermsTable", "AgeTransform"), ("DefyButton", "AgeTransform+AgeControlButton+AgeTooltip"),
                ("ComplyButton", "AgeTransform+AgeControlButton+AgeTooltip"), ("AcceptButton", "AgeTransform+AgeControlButton+AgeTooltip"),
                ("RefuseButton", "AgeTransform+AgeControlButton+AgeTooltip"), ("CounterOfferButton", "AgeTransform+AgeControlButton+AgeTooltip"),
                ("PortraitDisplay", "AnimatedPortraitDisplay"), ("DiplomaticStatusIcon", "AgePrimitiveImage+AgeTooltip"), ("AttitudeLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("MoodMessageLabel", "AgePrimitiveLabel+AgeModifierTypewriter"), ("EmpireInfoToggle", "AgeControlToggle"), ("EmpireInfoPanel", "NegotiationEmpireInfoPanel"),
                ("EmpireInfoPanel/FactionTraitItemPrefab", "Gui/FactionTrait"), ("EmpireInfoPanel/PersonalityLinePrefab", "Gui/FactionTrait"),
                ("EmpireInfoPanel/DiplomaticRelationStateLinePrefab", "Gui/DiplomaticRelationStateLine"), ("EmpireInfoPanel/TitleLabel", "AgePrimitiveLabel"),
                ("EmpireInfoPanel/ContentScrollView", "AgeControlScrollView"), ("EmpireInfoPanel/ContentScrollView/virtualArea", "AgeTransform"),
                ("EmpireInfoPanel/ContentTable", "AgeTransform"), ("EmpireInfoPanel/RelationsGroup", "AgeTransform"), ("EmpireInfoPanel/RelationsTable", "AgeTransform"),
                ("EmpireInfoPanel/RelationsSeparator", "AgeTransform"), ("EmpireInfoPanel/EmpireDescriptionLabel", "AgePrimitiveLabel"),
                ("EmpireInfoPanel/AffinityGroup", "AgeTransform"), ("EmpireInfoPanel/AffinityNameLabel", "AgePrimitiveLabel"),
                ("EmpireInfoPanel/AffinityDescriptionLabel", "AgePrimitiveLabel"), ("EmpireInfoPanel/TraitsGroupTable", "AgeTransform"),
                ("EmpireInfoPanel/TraitsTable", "AgeTransform"), ("EmpireInfoPanel/PersonalitiesGroupSeparator", "AgeTransform"),
                ("EmpireInfoPanel/PersonalitiesGroup", "AgeTransform"), ("EmpireInfoPanel/PersonalitiesTable", "AgeTransform") }).ToArray());
            // An alliance created, joined, left or renamed: its members; a forced truce proposed (its breakdown of the war points, the
            // refusal's cost) or answered: the winner, the loser and the war score.
            RegisterWindow("Gui/AllianceUpdateNotificationWindow", "AllianceUpdateNotificationWindow", notificationParts.Concat(new[] {
                ("MemberLinePrefab", "Gui/AllianceMemberLine"), ("MembersGroup", "AgeTransform"), ("MembersTable", "AgeTransform"), ("RenameGroup", "AgeTransform"),
                ("PreviousNameLabel", "AgePrimitiveLabel"), ("NewNameLabel", "AgePrimitiveLabel") }).ToArray());
            var forceTruceParts = notificationParts.Concat(new[] { ("WinnerTitle", "AgePrimitiveLabel"), ("WinnerLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("WinnerGradientBackground", "AgePrimitiveImage"), ("LooserTitle", "AgePrimitiveLabel"), ("LooserLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("LooserGradientBackground", "AgePrimitiveImage"), ("WarScoreGauge", "BattlePowerGauge"), ("WarScoreGauge/LeftPowerGauge", "AgePrimitiveSector"),
                ("WarScoreGauge/RightPowerGauge", "AgePrimitiveSector"), ("WarScoreLabel", "AgePrimitiveLabel") });
            RegisterWindow("Gui/ForceTruceBreakdownLine", "ForceTruceBreakdownLine", ("Icon", "AgePrimitiveImage"), ("Title", "AgePrimitiveLabel"), ("Value", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ForceTruceProposedNotificationWindow", "ForceTruceProposedNotificationWindow", forceTruceParts.Concat(new[] {
                ("BreakdownLinePrefab", "Gui/ForceTruceBreakdownLine"), ("WinnerBreakdownToggle", "AgeControlToggle"), ("WinnerBreakdownGroup", "AgeTransform"),
                ("WinnerBreakdownTable", "AgeTransform"), ("LooserBreakdownToggle", "AgeControlToggle"), ("LooserBreakdownGroup", "AgeTransform"),
                ("LooserBreakdownTable", "AgeTransform"), ("RefuseButton", "AgeTransform+AgeControlButton+AgeTooltip"), ("RefuseButtonCostLabel", "AgePrimitiveLabel") }).ToArray());
            RegisterWindow("Gui/ForceTruceAnsweredNotificationWindow", "ForceTruceAnsweredNotificationWindow", forceTruceParts.ToArray());
            // A minor faction met: its card (image, name, traits, relation with its gauge, ally) and the negotiation button; a constellation
            // gained or lost: its colony bonuses' effects.
            RegisterWindow("Gui/MinorEmpireMetNotificationWindow", "MinorEmpireMetNotificationWindow", notificationParts.Concat(new[] {
                ("MinorFactionCard", "MinorFactionCard"), ("MinorFactionCard/EmpireImage", "AgePrimitiveImage"), ("MinorFactionCard/NameLine", "AgeTransform"),
                ("MinorFactionCard/NameLabel", "AgePrimitiveLabel"), ("MinorFactionCard/MajorTraitLabel", "AgePrimitiveLabel"),
                ("MinorFactionCard/MinorTraitLabel", "AgePrimitiveLabel"), ("MinorFactionCard/RelationLabel", "AgePrimitiveLabel"),
                ("MinorFactionCard/RelationLabelTooltip", "AgeTooltip"), ("MinorFactionCard/RelationGauge", "ProgressGaugeWithAdaptiveBackground"),
                ("MinorFactionCard/RelationGauge/MainGauge", "AgeTransform+AgePrimitiveImage"), ("MinorFactionCard/RelationGauge/PositiveDiffGauge", "AgeTransform"),
                ("MinorFactionCard/RelationGauge/NegativeDiffGauge", "AgeTransform"), ("MinorFactionCard/RelationGauge/BackgroundGauge", "AgeTransform"),
                ("MinorFactionCard/RelationGaugeCursor", "AgePrimitiveImage"), ("MinorFactionCard/AllyLabel", "AgePrimitiveLabel"),
                ("NegotiationButton", "AgeTransform") }).ToArray());
            RegisterWindow("Gui/ConstellationEventNotificationWindow", "ConstellationEventNotificationWindow", notificationParts.Concat(new[] {
                ("ConstellationDescriptionGroup", "AgeTransform"), ("ConstellationEffectTitle", "AgePrimitiveLabel"), ("EffectMapper", "GuiEffectMapper"),
                ("EffectMapper/EffectLinePrefab", "Gui/EffectLine"), ("EffectMapper/EffectLinesTable", "AgeTransform") }).ToArray());
            // A battle's play card (the set-up window's selected play, the report's plays) and the parts that the battle notifications
            // share: each group's leader, the power gauge, the arena.
            RegisterWindow("Gui/BattlePlayCard", "BattlePlayCard", BattlePlayCard(""));
            var battleParts = notificationPartsWithoutDescription.Concat(new[] { ("BattlePlayCardPrefab", "Gui/BattlePlayCard"), ("BattleTitle", "AgePrimitiveLabel+AgeTooltip"),
                ("BattleDisk", "AgeTransform"), ("BattlePowerGauge", "BattlePowerGauge"), ("BattlePowerGauge/LeftPowerGauge", "AgePrimitiveSector"),
                ("BattlePowerGauge/RightPowerGauge", "AgePrimitiveSector"), ("ArenaGroupTooltip", "AgeTooltip"), ("ArenaNameLabel", "AgePrimitiveLabel") })
                .Concat(new[] { "LeftBattleGroupInfoPanel", "RightBattleGroupInfoPanel" }.SelectMany(panel => new[] { (panel, "BattleGroupInfoPanel"),
                    (panel + "/MainEmpireIcon", "AgePrimitiveImage"), (panel + "/MainEmpireColorGradient", "AgePrimitiveImage"), (panel + "/MainHeroPortrait", "AgePrimitiveImage+AgeTooltip"),
                    (panel + "/MainHeroLifeGauge", "AgePrimitiveImage"), (panel + "/MainLeaderName", "AgePrimitiveLabel") }));
            // A watched battle's loading window (whose visibility the game menu's save and load checks read, Gui.CanSave, Gui.CanLoad): the groups'
            // leaders, the power gauge and plays, the load's caption and progress, the plays' screen.
            RegisterWindow("Gui/BattleLoadingWindow", "BattleLoadingWindow", battleParts.Skip(notificationPartsWithoutDescription.Length)
                .Where(part => part.Item1 != "BattleDisk" && !part.Item1.StartsWith("Arena")).Concat(new[] { ("LeftPlayCardContainer", "AgeTransform"),
                ("RightPlayCardContainer", "AgeTransform"), ("Caption", "AgePrimitiveLabel"), ("ProgressValue", "AgeTransform"), ("Container3D", "AgeTransform"),
                ("EncounterPlayScreen3D", "EncounterPlayScreen3D"), ("BlinkModifier", "AgeModifierSet"), ("FightersStanceRatioLabel", "AgePrimitiveLabel") }).ToArray());
            // The battle's set-up: the groups' garrisons, the selected play and the start and retreat buttons.
            RegisterWindow("Gui/BattleSetupNotificationWindow", "BattleSetupNotificationWindow", battleParts.Concat(new[] { ("PreviousPlayButton", "AgeControlButton"),
                ("NextPlayButton", "AgeControlButton"), ("SelectedPlayCardContainer", "AgeTransform"), ("WatchBattleToggle", "AgeControlToggle"), ("StartBattleButton", "AgeTransform+AgeTooltip"),
                ("StartBattleLabel", "AgeTransform"), ("StartBattleReadyLabel", "AgePrimitiveLabel"), ("StartBattleIcon", "AgeTransform"), ("StartBattleReadyIconModifier", "AgeModifierSet"),
                ("RetreatButton", "AgeTransform"), ("ArenaGroup", "AgeTransform"), ("PowerBalanceGroup", "AgeTransform"), ("PlayInfoContainer", "AgeTransform"),
                ("AdvancedPlayButton", "AgeTransform"), ("MoveReinforcementUp", "AgeTransform"), ("MoveReinforcementDown", "AgeTransform"), ("PlayGroup", "AgeTransform"),
                ("ReplayFeedback", "AgeTransform"), ("TimerGauge", "AgeTransform") })
                .Concat(new[] { "LeftBattleGroupSetupPanel", "RightBattleGroupSetupPanel" }.SelectMany(panel => new[] { (panel, "BattleGroupSetupPanel"),
                    (panel + "/AllBattleGarrisonPanelsTable", "AgeTransform"), (panel + "/AllBattleGarrisonPanelsScrollView", "AgeControlScrollView"),
                    (panel + "/AvailableReinforcementTitle", "AgePrimitiveLabel"), (panel + "/ReinforcementGarrisonPanelsTable", "AgeTransform") })).ToArray());
            // The battle's report: each group's ships (the player's by flotilla), the plays, the rewards and the replay and watch buttons.
            RegisterWindow("Gui/BattleShipItem", "BattleShipItem", ("Icon", "AgePrimitiveImage"), ("RoleIcon", "AgePrimitiveImage+AgeTooltip"), ("MercenaryIcon", "AgePrimitiveImage"),
                ("Title", "AgePrimitiveLabel"), ("LifeGauge", "AgePrimitiveImage"), ("StatusGroup", "AgeTransform"), ("StatusIcon", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"),
                ("ResurrectionIcon", "AgePrimitiveImage"));
            RegisterWindow("Gui/FlotillaLine", "FlotillaLine", ("BattleShipItemPrefab", "Gui/BattleShipItem"), ("BattleShipItemsTable", "AgeTransform"),
                ("FlotillaIndexLabel", "AgePrimitiveLabel"), ("EmptyLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/BattleReportNotificationWindow", "BattleReportNotificationWindow", battleParts.Concat(new[] { ("BattlePlayCardsGroup", "AgeTransform"),
                ("HoveredBattlePlayCardContainer", "AgeTransform"), ("PlayerBattlePlayCard", "BattlePlayCard") }).Concat(BattlePlayCard("PlayerBattlePlayCard/"))
                .Concat(new[] { ("EnemyBattlePlayCard", "BattlePlayCard") }).Concat(BattlePlayCard("EnemyBattlePlayCard/")).Concat(new[] {
                ("OpponentHasRetreatedGroup", "AgeTransform"), ("OpponentHasRetreatedLabel", "AgePrimitiveLabel"), ("AdvancedReportButton", "AgeTransform+AgeTooltip"),
                ("ReplayButton", "AgeTransform"), ("WatchButton", "AgeTransform"), ("WatchButtonLabel", "AgePrimitiveLabel"), ("ReplayTimerSector", "AgePrimitiveSector"),
                ("WarExhaustGroup", "AgeTransform"), ("WarExhaustLabel", "AgePrimitiveLabel"), ("WarExhaustIcon", "AgePrimitiveImage"),
                ("LeftBattleGroupReportPanel", "PlayerBattleGroupReportPanel"), ("RightBattleGroupReportPanel", "EnemyBattleGroupReportPanel"),
                ("LeftBattleGroupReportPanel/RewardsTable", "AgeTransform"), ("LeftBattleGroupReportPanel/ResourcesEarnedTitleLabel", "AgePrimitiveLabel"),
                ("LeftBattleGroupReportPanel/TotalExperienceTitleLabel", "AgePrimitiveLabel"), ("LeftBattleGroupReportPanel/BattleFlotillasPanel", "BattleFlotillasPanel"),
                ("LeftBattleGroupReportPanel/BattleFlotillasPanel/FlotillaLinePrefab", "Gui/FlotillaLine"), ("LeftBattleGroupReportPanel/BattleFlotillasPanel/FlotillaLinesTable", "AgeTransform"),
                ("LeftBattleGroupReportPanel/BattleFlotillasPanel/GarrisonTitle", "AgePrimitiveLabel"), ("LeftBattleGroupReportPanel/BattleFlotillasPanel/CommandPointsLabel", "AgePrimitiveLabel"),
                ("RightBattleGroupReportPanel/BattleGarrisonPanel", "BattleGarrisonPanel"), ("RightBattleGroupReportPanel/BattleGarrisonPanel/BattleShipItemPrefab", "Gui/BattleShipItem"),
                ("RightBattleGroupReportPanel/BattleGarrisonPanel/BattleShipItemsTable", "AgeTransform"), ("RightBattleGroupReportPanel/BattleGarrisonPanel/GarrisonTitle", "AgePrimitiveLabel"),
                ("RightBattleGroupReportPanel/BattleGarrisonPanel/CommandPointsLabel", "AgePrimitiveLabel"), ("RightBattleGroupReportPanel/CamouflageRevealedLabel", "AgePrimitiveLabel") })
                .Concat(new[] { "LeftBattleGroupReportPanel", "RightBattleGroupReportPanel" }.SelectMany(panel => new[] { (panel + "/AllBattleGarrisonPanelsTable", "AgeTransform"),
                    (panel + "/AllBattleGarrisonPanelsScrollView", "AgeControlScrollView"), (panel + "/InvolvedReinforcementTitleLabel", "AgePrimitiveLabel"),
                    (panel + "/ReinforcementGarrisonPanelsTable", "AgeTransform"), (panel + "/ContentTable", "AgeTransform"), (panel + "/RetreatFailedLabel", "AgePrimitiveLabel") })).ToArray());
            // The ground battle's notifications: the battle's parts without the arena and the space battle's play card; each side's
            // troops by type (a line a type), its manpower and reinforcements. The set-up: the strategy cards, the start button and the
            // watch toggle; the report: each side's strategy, the system's losses and the attacker's continue and stand-by buttons.
            RegisterWindow("Gui/TroopLine", "TroopLine", ("TroopIcon", "AgePrimitiveImage"), ("TroopCount", "AgePrimitiveLabel"), ("TroopCountTooltip", "AgeTooltip"),
                ("TroopLifeBackgroundBar", "AgePrimitiveImage"), ("TroopLifeRemainingBar", "AgeTransform+AgePrimitiveImage"));
            var groundBattlePlayCardParts = new[] { ("Toggle", "AgeControlToggle"), ("PlayTitle", "AgePrimitiveLabel"), ("PlayImage", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip") };
            RegisterWindow("Gui/GroundBattlePlayCard", "GroundBattlePlayCard", groundBattlePlayCardParts);
            var groundBattleParts = battleParts.Where(part => !part.Item1.StartsWith("BattlePlayCard") && !part.Item1.StartsWith("Arena"))
                .Concat(new[] { "Left", "Right" }.SelectMany(side => new[] { (side + "TroopLinePrefab", "Gui/TroopLine"), (side + "ManpowerValueLabel", "AgePrimitiveLabel"),
                    (side + "TroopsTable", "AgeTransform"), (side + "Footer", "AgeTransform"), (side + "ReinforcementValueLabel", "AgePrimitiveLabel") }));
            RegisterWindow("Gui/GroundBattleSetupNotificationWindow", "GroundBattleSetupNotificationWindow", groundBattleParts.Concat(new[] {
                ("GroundBattlePlayCardPrefab", "Gui/GroundBattlePlayCard"), ("WatchBattleToggle", "AgeControlToggle"), ("GroundBattlePlayCardGroup", "AgeTransform"),
                ("GroundBattlePlayCardTable", "AgeTransform"), ("StartBattleButton", "AgeTransform+AgeTooltip"), ("StartBattleButtonAligner", "GuiButtonAligner"),
                ("StartBattleLabel", "AgePrimitiveLabel"), ("ReplayFeedback", "AgeTransform"), ("ReadyLabel", "AgePrimitiveLabel"), ("TimerGauge", "AgeTransform") }).ToArray());
            RegisterWindow("Gui/DestroyedImprovementItem", "DestroyedImprovementItem", ("ImprovementTitle", "AgePrimitiveLabel"), ("ImprovementImage", "AgePrimitiveImage"),
                ("ImprovementTooltip", "AgeTooltip"));
            RegisterWindow("Gui/GroundBattleReportNotificationWindow", "GroundBattleReportNotificationWindow", groundBattleParts.Concat(new[] {
                ("DestroyedPopulationItemPrefab", "Gui/PopulationCount"), ("DestroyedImprovementItemPrefab", "Gui/DestroyedImprovementItem"),
                ("LeftPlayCard", "GroundBattlePlayCard"), ("RightPlayCard", "GroundBattlePlayCard") })
                .Concat(new[] { "LeftPlayCard/", "RightPlayCard/" }.SelectMany(card => groundBattlePlayCardParts.Skip(1).Select(part => (card + part.Item1, part.Item2))))
                .Concat(new[] { ("PopulationDeathTooltip", "AgeTooltip"), ("DestroyedPopulationsTable", "AgeTransform"), ("ImprovementsDestroyedTooltip", "AgeTooltip"),
                ("DestroyedImprovementsScrollView", "AgeControlScrollView"), ("DestroyedImprovementsTable", "AgeTransform"), ("SystemReportPanel", "AgeTransform"),
                ("StandByButton", "AgeTransform"), ("ContinueButton", "AgeTransform"), ("WillContinueLabel", "AgeTransform"), ("PirateLairTitle", "AgePrimitiveLabel"),
                ("LootSeizedPanel", "AgeTransform"), ("LootSeizedTable", "AgeTransform"), ("WarExhaustGroup", "AgeTransform"), ("WarExhaustLabel", "AgePrimitiveLabel"),
                ("WarExhaustIcon", "AgePrimitiveImage"), ("ReplayButton", "AgeTransform"), ("ReplayTimerSector", "AgePrimitiveSector") }).ToArray());
            // Watching a ground battle: each side's card (its colour, icon, name and troop lines) and the introduction's labels.
            RegisterWindow("Gui/GroundBattleScreen", "GroundBattleScreen", new[] { "LeftCard", "RightCard" }.SelectMany(card => new[] { (card, "GroundBattleViewerCard"),
                (card + "/TroopLinePrefab", "Gui/TroopLine"), (card + "/TroopsTable", "AgeTransform"), (card + "/FactionIcon", "AgePrimitiveImage"),
                (card + "/ColoredImages", "AgePrimitiveImage"), (card + "/EmpireNameGroup", "AgeTransform"), (card + "/EmpireNameLabel", "AgePrimitiveLabel") })
                .Concat(new[] { ("IntroductionGroup", "AgeTransform"), ("SkipButton", "AgeTransform"), ("IntroductionLocationLabel", "AgePrimitiveLabel"),
                ("IntroductionLeftEmpireNameLabel", "AgePrimitiveLabel"), ("IntroductionLeftStrategyNameLabel", "AgePrimitiveLabel"),
                ("IntroductionRightEmpireNameLabel", "AgePrimitiveLabel"), ("IntroductionRightStrategyNameLabel", "AgePrimitiveLabel") }).ToArray());
            RegisterWindow("Gui/VictoryAchievedWinnerItem", "VictoryAchievedWinnerItem", ("EmpireLabel", "AgePrimitiveLabel"), ("VictoryLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/VictoryAchievedModalWindow", "VictoryAchievedModalWindow", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("OutcomeTitle", "AgePrimitiveLabel"), ("OutcomeImage", "AgePrimitiveImage"), ("WinnerListGroup", "AgeTransform"), ("WinnerList", "AgeTransform"),
                ("WinnerItemPrefab", "Gui/VictoryAchievedWinnerItem"), ("DescriptionLabel", "AgePrimitiveLabel"), ("ContinueButton", "AgeControlButton"),
                ("ScoreScreenButton", "AgeTransform+AgeTooltip"));
            // The labels follow the player's empire (its notifier on the window).
            // A docking slot's label: its fleets' lozenge (the count of their ships, their roles and empire).
            var garrisonLabelParts = new[] { ("LabelPole", "AgeTransform"), ("CenterTooltip", "AgeTooltip") }.Concat(Lozenge("FleetLozenge")).Concat(new[] {
                ("PrivateersIconGroup", "AgeTransform"), ("PrivateersIcon", "AgePrimitiveImage"), ("CamouflageIcon", "AgePrimitiveImage"),
                ("MinigameTeamsTable", "AgeTransform") }).ToArray();
            RegisterWindow("Gui/DockLabel", "DockLabel", garrisonLabelParts);
            RegisterWindow("Gui/DockLabelsWindow", "DockLabelsWindow+GuiPlayerEmpireChangeNotifier", ("LabelPrefab", "Gui/DockLabel"));
            // A moving fleet's label, as a docking slot's; labels that overlap merge into one, with a lozenge for the player's fleets and
            // one for the others.
            RegisterWindow("Gui/FleetLabel", "FleetLabel", garrisonLabelParts);
            RegisterWindow("Gui/MergedFleetLabels", "MergedFleetLabels", new[] { ("LabelPole", "AgeTransform"), ("CenterTooltip", "AgeTooltip"),
                ("GarrisonsButtons", "DualGarrisonsLabelButtons"), ("GarrisonsButtons/ButtonsTable", "AgeTransform"), ("MinigameTeamsTable", "AgeTransform") }
                .Concat(Lozenge("GarrisonsButtons/FriendlyGarrisonsButton")).Concat(Lozenge("GarrisonsButtons/HostileGarrisonsButton")).ToArray());
            RegisterWindow("Gui/DragDropWindow", "DragDropWindow", ("PopulationDraggedItem", "PopulationDraggedItem"),
                ("PopulationDraggedItem/AffinitySymbol", "AgePrimitiveImage"), ("PopulationDraggedItem/QuantityField", "AgePrimitiveLabel"),
                ("ShipDesignModuleDraggedItem", "ShipDesignModuleDraggedItem"), ("CoordinationRequestDraggedItem", "CoordinationRequestDraggedItem"));
            RegisterWindow("Gui/FleetActionItem", "FleetActionItem", ("Toggle", "AgeControlToggle"), ("Button", "AgeControlButton"), ("IconImage", "AgePrimitiveImage"),
                ("OnGoingGroup", "AgeTransform+AgeTooltip"), ("ActionPointGroup", "AgeTransform+AgeTooltip"), ("ExecutionStockGroup", "AgeTransform+AgeTooltip"),
                ("DurationGroup", "AgeTransform"), ("DurationLabel", "AgePrimitiveLabel+AgeTooltip"), ("ExecutionStockLabel", "AgePrimitiveLabel"), ("ButtonBlink", "AgeModifierSet"));
            RegisterWindow("Gui/FleetLine", "FleetLine", ("SelectionToggle", "AgeControlToggle"), ("SystemIcon", "AgePrimitiveImage+AgeTooltip"),
                ("SystemNameLabel", "AgePrimitiveLabel"), ("FleetIcon", "AgePrimitiveImage+AgeTooltip"), ("FleetNameLabel", "AgePrimitiveLabel"),
                ("CommandPointsGroup", "AgeTransform"), ("CommandPointsIcon", "AgePrimitiveImage+AgeTooltip"), ("CommandPointsLabel", "AgePrimitiveLabel"),
                ("EmptyMovementsGroup", "AgeTransform"), ("MovementPointsGroup", "AgeTransform"), ("MovementPointsLabel", "AgePrimitiveLabel"),
                ("MovementPointsIcon", "AgePrimitiveImage+AgeTooltip"), ("HealthGaugeIcon", "AgePrimitiveImage+AgeTooltip"), ("HealthGaugeImage", "AgePrimitiveImage"),
                ("ActionPointIcon", "AgePrimitiveImage+AgeTooltip"), ("FleetTooltip", "AgeTooltip"), ("BackgroundModifier", "AgeModifierSet"));
            // A garrison's ship: its selection toggle, drag area, icons, title, health gauge and its locked and attached mothership marks.
            RegisterWindow("Gui/ShipItem", "ShipItem+AgeTooltip+AgeControlDragArea", ("SelectionToggle", "AgeControlToggle"), ("Icon", "AgePrimitiveImage"),
                ("RoleIcon", "AgePrimitiveImage+AgeTooltip"), ("MercenaryIcon", "AgePrimitiveImage"), ("Title", "AgePrimitiveLabel"), ("LifeGauge", "AgePrimitiveImage"),
                ("ShipLockedInGarrisonGroup", "AgeTransform+AgeTooltip"), ("ShipLockedInGarrisonRemainingTurns", "AgePrimitiveLabel"), ("AttachedMothershipGroup", "AgeTransform"));
            RegisterWindow("Gui/GarrisonPanel", "GarrisonPanel", ("ShipTable", "AgeTransform"), ("ShipItemPrefab", "Gui/ShipItem"));
            // The screen follows the player's empire (its notifier on the window), and the hero panel's ship container slides by the first
            // item of its modifier set, whose duration the panel reads.
            RegisterWindow("Gui/FleetsScreen", "FleetsScreen+GuiPlayerEmpireChangeNotifier",
                ("FleetActionsPanel", "FleetActionsPanel"), ("FleetActionsPanel/FleetActionsTable", "AgeTransform"),
                ("FleetActionsPanel/FleetActionItemPrefab", "Gui/FleetActionItem"), ("FleetsManagementPanel", "FleetsManagementPanel"),
                ("FleetsManagementPanel/FleetLinePrefab", "Gui/FleetLine"), ("FleetsManagementPanel/FleetLinesTable", "AgeTransform"),
                ("FleetsManagementPanel/FleetLinesScrollView", "AgeControlScrollView"), ("FleetsManagementPanel/ActionBanner", "AgeTransform"),
                ("FleetsManagementPanel/SelectAllButton", "AgeControlButton+AgeTooltip"), ("FleetsManagementPanel/CreateButton", "AgeControlButton+AgeTooltip"),
                ("FleetsManagementPanel/MergeButton", "AgeControlButton+AgeTooltip"), ("FleetsManagementPanel/DisbandButton", "AgeControlButton+AgeTooltip"),
                ("FleetsManagementPanel/OtherEmpireBanner", "AgeTransform+AgeTooltip"), ("FleetsManagementPanel/OtherEmpireContent", "AgePrimitiveLabel"),
                ("HeroAndShipsPanel", "GuiPanel"), ("FleetHeroPanel", "FleetHeroPanel"), ("FleetHeroPanel/HeroShipContainer", "AgeTransform+AgeModifierSet"), ("FleetHeroPanel/HeroTooltip", "AgeTooltip"),
                // The hero panel's two assign/unassign buttons, both of which its refresh reads (the second alone for another empire's fleet).
                ("FleetHeroPanel/AssignUnassignButtons", "AgeTransform+AgeControlButton+AgeTooltip"), ("FleetHeroPanel/AssignUnassignButtons", "AgeTransform+AgeControlButton+AgeTooltip"),
                ("FleetHeroPanel/AssignIcon", "AgePrimitiveImage"), ("FleetHeroPanel/UnassignIcon", "AgePrimitiveImage"), ("FleetHeroPanel/AssignUnassignButtonTooltip", "AgeTooltip"),
                ("FleetHeroPanel/HeroImageContainer", "AgeTransform"), ("FleetHeroPanel/HeroPortraitIcon", "AgePrimitiveImage"), ("FleetHeroPanel/HeroShipItemPrefab", "Gui/ShipItem"),
                ("ShipsManagementPanel", "ShipsManagementPanel"),
                ("ShipsManagementPanel/GarrisonPanelPrefab", "Gui/GarrisonPanel"), ("ShipsManagementPanel/GarrisonPanelsTable", "AgeTransform"),
                ("ShipsManagementPanel/GarrisonPanelsScrollView", "AgeControlScrollView"), ("ShipsManagementPanel/GarrisonPanelsScrollView/viewport", "AgeTransform"),
                ("ShipsManagementPanel/ActionBanner", "AgeTransform"), ("ShipsManagementPanel/SelectAllButton", "AgeControlButton+AgeTooltip"),
                ("ShipsManagementPanel/CreateButton", "AgeControlButton+AgeTooltip"), ("ShipsManagementPanel/RepairButton", "AgeControlButton+AgeTooltip"),
                ("ShipsManagementPanel/RetrofitButton", "AgeControlButton+AgeTooltip"), ("ShipsManagementPanel/ScrapButton", "AgeControlButton+AgeTooltip"),
                ("ShipsManagementPanel/SellButton", "AgeControlButton+AgeTooltip"), ("ShipsManagementPanel/OtherEmpireBanner", "AgeTransform+AgeTooltip"),
                ("ShipsManagementPanel/OtherEmpireContent", "AgePrimitiveLabel"), ("ShipItemDragged", "ShipItemDragged"));
            // The GUI's style templates (Resources/GuiTemplates) that the windows look up by name.
            foreach (var template in new[] { "IconPassive", "IconParasited" })
                Resources.Register("GuiTemplates/" + template, () =>
                {
                    var modifierSetTemplate = ScriptableObject.CreateInstance<AgeModifierSetTemplate>();
                    modifierSetTemplate.name = template;
                    modifierSetTemplate.ModifierItems = new AgeModifierItem[0];
                    return modifierSetTemplate;
                });
            // The constructibles' filter (all, improvements, ships): its toggle and its icons.
            RegisterWindow("Gui/ConstructibleFilterIcon", "AgePrimitiveImage");
            RegisterWindow("Gui/ConstructibleFilter", "ConstructibleFilter", ("Toggle", "AgeControlToggle"), ("Tooltip", "AgeTooltip"), ("IconsTable", "AgeTransform"),
                ("IconPrefab", "Gui/ConstructibleFilterIcon"));
            // A constructible that the star system screen lists: its icon, title, role (a ship design's) and the infinite mark.
            RegisterWindow("Gui/StarSystemConstructibleItem", "StarSystemConstructibleItem+AgeTooltip", ("Button", "AgeControlButton"), ("Icon", "AgePrimitiveImage"),
                ("Title", "AgePrimitiveLabel"), ("RoleGroup", "AgeTransform"), ("RoleIcon", "AgePrimitiveImage+AgeTooltip"), ("InfiniteGroup", "AgeTransform+AgeTooltip"));
            RegisterWindow("Gui/StarSystemConstructiblePanel", "StarSystemConstructiblePanel", ("ExpandButton", "AgeControlButton"), ("ConstructibleTable", "AgeTransform"),
                ("ConstructibleFiltersTable", "AgeTransform"), ("ConstructibleFilterPrefab", "Gui/ConstructibleFilter"), ("ConstructiblePrefab", "Gui/StarSystemConstructibleItem"));
            // A construction in the queue: its rank, icon, title, progress, turns left and its money buyout's button.
            RegisterWindow("Gui/ConstructionLine", "ConstructionLine+AgeTooltip", ("Rank", "AgePrimitiveLabel"), ("RoleIcon", "AgePrimitiveImage+AgeTooltip"),
                ("Icon", "AgePrimitiveImage"), ("Title", "AgePrimitiveLabel"), ("Progress", "AgeTransform"), ("TurnIcon", "AgePrimitiveImage"),
                ("InvalidIcon", "AgePrimitiveImage"), ("RemainingTurnLabel", "AgePrimitiveLabel"), ("TurnTooltip", "AgeTooltip"), ("MainButton", "AgeTransform"),
                ("BuyoutButtons", "BuyoutButton"), ("BuyoutButtons/CostLabel", "AgePrimitiveLabel"), ("BuyoutButtons/Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/StarSystemQueuePanel", "StarSystemQueuePanel", ("ExpandButton", "AgeControlButton"), ("ConstructionLinesTable", "AgeTransform"),
                ("ConstructionLinesScrollView", "AgeControlScrollView"), ("ConstructionLinesScrollView/viewport", "AgeTransform"),
                ("ConstructionLinePrefab", "Gui/ConstructionLine"));
            RegisterWindow("Gui/StarSystemHangarPanel", "StarSystemHangarPanel", ("ExpandButton", "AgeControlButton"), ("RetrofitButton", "AgeControlButton+AgeTooltip"),
                ("GarrisonPanelPrefab", "Gui/GarrisonPanel"), ("GarrisonPanelsTable", "AgeTransform"), ("GarrisonPanelsScrollView", "AgeControlScrollView"),
                ("GarrisonPanelsScrollView/viewport", "AgeTransform"), ("ActionBanner", "AgeTransform"), ("SelectAllButton", "AgeControlButton+AgeTooltip"),
                ("CreateButton", "AgeControlButton+AgeTooltip"), ("RepairButton", "AgeControlButton+AgeTooltip"), ("ScrapButton", "AgeControlButton+AgeTooltip"),
                ("SellButton", "AgeControlButton+AgeTooltip"), ("OtherEmpireBanner", "AgeTransform+AgeTooltip"), ("OtherEmpireContent", "AgePrimitiveLabel"));
            // A figure of a system or a planet (growth, production, money, research, empire points...): its symbol and value.
            RegisterWindow("Gui/FidsiDuplet", "ValueDuplet+AgeTooltip", ("Value", "AgePrimitiveLabel"), ("Symbol", "AgePrimitiveImage"));
            RegisterWindow("Gui/ColonyInfoSidePanel", "ColonyInfoSidePanel", ("ContentGroup", "AgeTransform"), ("MothershipNameLabel", "AgePrimitiveLabel"),
                ("ResourcesBanner", "ResourcesPanel"), ("ResourcesBanner/ResourceItemsTable", "AgeTransform"), ("FidsiEnumerator", "FidsiEnumerator"),
                ("FidsiEnumerator/FidsiGroup", "AgeTransform"), ("FidsiEnumerator/FidsiDupletPrefab", "Gui/FidsiDuplet"), ("PolicyDroplist", "AgeControlDropList"), ("PolicyDroplist/CurrentItem", "AgeTransform"),
                ("PolicyDroplist/PopupMenu", "AgeControlPopup"), ("PolicyDroplist/PopupMenu/Table", "AgeTransform"), ("PolicyDroplist/PopupMenu/ItemTemplate", "AgeTransform"),
                ("SystemBanner", "AgePrimitiveImage"), ("LevelGroup", "AgeTransform+AgeTooltip"), ("LevelLabel", "AgePrimitiveLabel"), ("HomeSystemImage", "AgePrimitiveImage"),
                ("TradeInfrastructuremage", "AgePrimitiveImage+AgeTooltip"), ("SystemTitleLabel", "AgePrimitiveLabel"), ("RenameButton", "AgeControlButton+AgeTooltip"),
                ("MothershipGroup", "AgeTransform"), ("SecurityAndUpkeepGroup", "AgeTransform"), ("SecurityAndTroopsTooltip", "AgeTooltip"),
                ("SecurityValue", "AgePrimitiveLabel"), ("TroopsBreakdownValue", "AgePrimitiveLabel"), ("UpkeepLabel", "AgePrimitiveLabel"),
                ("MilitaryStatusAndOwnershipGroup", "AgeTransform"), ("SystemMilitaryStatusGroup", "AgeTransform+AgeTooltip"),
                ("SystemMilitaryStatusLabel", "AgePrimitiveLabel"), ("SystemMilitaryStatusIcon", "AgePrimitiveImage"), ("OwnershipGroup", "AgeTransform"),
                ("OwnershipTooltip", "AgeTooltip"), ("OwnershipLabel", "AgePrimitiveLabel"), ("SpecialFeaturesTable", "AgeTransform"),
                ("MothershipsGroup", "AgeTransform"), ("PolicyGroup", "AgeTransform"), ("TemporaryEffectsTable", "AgeTransform"));
            RegisterWindow("Gui/OutpostInfoSidePanel", "OutpostInfoSidePanel", ("ContentGroup", "AgeTransform"), ("ColonyGroup", "AgeTransform"),
                ("GrowthSourceName", "AgePrimitiveLabel"), ("TimerGroup", "AgeTransform"), ("ShipTimer", "AgePrimitiveLabel"), ("ShipTimerTooltip", "AgeTooltip"),
                ("GrowthGroup", "AgeTransform"), ("GrowthEstimation", "AgePrimitiveLabel"), ("ShipCountGroup", "AgeTransform"), ("ShipCount", "AgePrimitiveLabel"),
                ("HapinessGroup", "HappinessSidePanelItem"), ("HapinessGroup/HappinessValueLabel", "AgePrimitiveLabel"),
                ("HapinessGroup/HappinessStatusLabel", "AgePrimitiveLabel"), ("HapinessGroup/HappinessTooltip", "AgeTooltip"));
            // A population's count in a system: its bar, symbol and count.
            RegisterWindow("Gui/PopulationCount", "PopulationCount", ("Background", "AgePrimitiveImage"), ("Symbol", "AgePrimitiveImage+AgeModifierSet"),
                ("Count", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/ColonyPopulationSidePanel", "ColonyPopulationSidePanel",
                ("StarSystemPopulationDetails", "Cyrotor.Unity.Framework.StarSystemPopulationDetails"), ("StarSystemPopulationDetails/PopulationCountsContainer", "AgeTransform"),
                ("StarSystemPopulationDetails/TotalPopulationValue", "AgePrimitiveLabel"), ("StarSystemPopulationDetails/PopulationCountPrefab", "Gui/PopulationCount"),
                ("StarSystemPopulationDetails/OtherPopulationContainer", "AgeTransform"), ("StarSystemPopulationDetails/OtherPopulationValue", "AgePrimitiveLabel"),
                ("GrowthGaugeItem", "GrowthCircularGaugeItem"), ("GrowthGaugeItem/SystemGrowthTooltip", "AgeTooltip"),
                ("GrowthGaugeItem/TurnsBeforeNextPop", "AgePrimitiveLabel"), ("GrowthGaugeItem/NextPopulationIcon", "AgePrimitiveImage"),
                ("GrowthGaugeItem/NextPopulationLabel", "AgePrimitiveLabel"), ("GrowthGaugeItem/GlobalGrowthGauge", "ProgressCircularDiffGauge"),
                ("GrowthGaugeItem/GlobalGrowthGauge/MainGauge", "AgePrimitiveSector"), ("GrowthGaugeItem/GlobalGrowthGauge/PositiveDiffGauge", "AgePrimitiveSector"),
                ("GrowthGaugeItem/GlobalGrowthGauge/NegativeDiffGauge", "AgePrimitiveSector"), ("ContentGroup", "AgeTransform"), ("GrowthLine", "AgeTransform"),
                ("EmigrationGroup", "AgeTransform+AgeTooltip"), ("EmigrationLabel", "AgePrimitiveLabel"), ("ImmigrationGroup", "AgeTransform+AgeTooltip"),
                ("ImmigrationLabel", "AgePrimitiveLabel"), ("OutpostsGroup", "AgeTransform+AgeTooltip"), ("OutpostsLabel", "AgePrimitiveLabel"),
                ("HapinessGroup", "HappinessSidePanelItem"), ("HapinessGroup/HappinessValueLabel", "AgePrimitiveLabel"),
                ("HapinessGroup/HappinessStatusLabel", "AgePrimitiveLabel"), ("HapinessGroup/HappinessTooltip", "AgeTooltip"),
                ("RebellionGroup", "RebellionGroup"), ("RebellionGroup/RebellionStatusGroup", "AgeTransform"));
            // A system's governor: its assign, unassign and inspect buttons, its portrait, and the hero's name, class, affinity, experience and level.
            RegisterWindow("Gui/ColonyHeroSidePanel", "ColonyHeroSidePanel", ("HeroTooltip", "AgeTooltip"), ("ClassTooltip", "AgeTooltip"), ("AffinityTooltip", "AgeTooltip"),
                ("NoHeroButton", "AgeControlButton+AgeTooltip"), ("NoHeroPortraitIcon", "AgePrimitiveImage"), ("AssignButton", "AgeControlButton+AgeTooltip"),
                ("UnassignButton", "AgeControlButton+AgeTooltip"), ("InspectButton", "AgeControlButton"), ("HeroPortraitGroup", "AgeTransform"),
                ("HeroPortraitIcon", "AgePrimitiveImage"), ("HeroNoGovernorTitle", "AgePrimitiveLabel"), ("HeroInformationGroup", "AgeTransform"),
                ("HeroNameLabel", "AgePrimitiveLabel"), ("ClassIcon", "AgePrimitiveImage"), ("AffinityIcon", "AgePrimitiveImage"), ("ExperienceGauge", "ProgressCircularGauge"),
                ("ExperienceGauge/BackgroundGauge", "AgePrimitiveSector"), ("ExperienceGauge/MainGauge", "AgePrimitiveSector"), ("LevelLabel", "AgePrimitiveLabel"),
                ("UnspentSkillsGroup", "AgeTransform"), ("UnspentSkillsValue", "AgePrimitiveLabel"));
            // A politics' representatives in a system, and its support's gauge.
            RegisterWindow("Gui/SystemRepresentativeItem", "Cyrotor.Unity.Framework.SystemRepresentativeItem+AgeTooltip", ("ClassIcon", "AgePrimitiveImage"),
                ("ProbabilityLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/PoliticsSensitivityGauge", "PoliticsSensitivityGauge", ("Clipper", "AgeTransform"), ("Gauge", "AgePrimitiveImage"), ("Icon", "AgePrimitiveImage"));
            RegisterWindow("Gui/RepresentativesStarSystemSidePanel", "RepresentativesStarSystemSidePanel", ("PoliticsGaugesContainer", "AgeTransform"),
                ("NoRepresentativesGroup", "AgeTransform"), ("RepresentativeItemsTable", "AgeTransform"), ("RepresentativeItemPrefab", "Gui/SystemRepresentativeItem"),
                ("OpenPoliticalOverviewButton", "AgeTransform+AgeTooltip"), ("PoliticalSensitivityBreakdown", "AgeTransform"), ("PoliticsGaugesGrid", "AgePrimitiveImage"),
                ("PoliticsSensitivityGaugePrefab", "Gui/PoliticsSensitivityGauge"));
            // A system's spaceport: its populations' slots (a marker each, in its enumerator), its destination and the destination button's tooltip.
            RegisterWindow("Gui/PopulationMarker", "PopulationMarker+AgeTooltip", ("ColoredPrimitive", "AgePrimitiveImage"));
            RegisterWindow("Gui/SpaceportSidePanel", "SpaceportSidePanel", ("SpaceportPopulationEnumerator", "PopulationEnumerator"),
                ("SpaceportPopulationEnumerator/PopMarkerPrefab", "Gui/PopulationMarker"), ("DestinationLabel", "AgePrimitiveLabel"),
                ("DestinationBlink", "AgeModifierSet"), ("ButtonTooltip", "AgeTooltip"));
            // A system's improvements, which the player selects and scraps (the colony side panel's improvements button).
            RegisterWindow("Gui/ImprovementItem", "ImprovementItem+AgeTooltip", ("Toggle", "AgeControlToggle"), ("Icon", "AgePrimitiveImage"),
                ("Title", "AgePrimitiveLabel"), ("Upkeep", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ImprovementsManagementModalWindow", "ImprovementsManagementModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("UpkeepLabel", "AgePrimitiveLabel"), ("ImprovementsTable", "AgeTransform"),
                ("StarSystemImprovementItemPrefab", "Gui/ImprovementItem"), ("HeroGroup", "AgeTransform"), ("HeroPortrait", "AgePrimitiveImage"),
                ("HeroName", "AgePrimitiveLabel"), ("HeroUpkeepLabel", "AgePrimitiveLabel"), ("HeroTooltip", "AgeTooltip"),
                ("ScrapButton", "AgeControlButton"), ("ScrapButtonLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/StarSystemScreen", "StarSystemScreen", ("StarSystemConstructiblePanelPrefab", "Gui/StarSystemConstructiblePanel"),
                ("StarSystemQueuePanelPrefab", "Gui/StarSystemQueuePanel"), ("StarSystemHangarPanelPrefab", "Gui/StarSystemHangarPanel"),
                ("ConstructiblePanelContainer", "AgeTransform"), ("QueuePanelContainer", "AgeTransform"), ("HangarPanelContainer", "AgeTransform"),
                ("ColonyInfoSidePanelPrefab", "Gui/ColonyInfoSidePanel"), ("OutpostInfoSidePanelPrefab", "Gui/OutpostInfoSidePanel"),
                ("ColonyPopulationSidePanelPrefab", "Gui/ColonyPopulationSidePanel"), ("ColonyHeroSidePanelPrefab", "Gui/ColonyHeroSidePanel"),
                ("RepresentativesStarSystemSidePanelPrefab", "Gui/RepresentativesStarSystemSidePanel"), ("SpaceportStarSystemSidePanelPrefab", "Gui/SpaceportSidePanel"),
                ("ConstructionFeedbackFrame", "AgeTransform+AgeModifierSet"), ("ConstructionFeedbackImage", "AgePrimitiveImage"),
                ("PreviousSystemButton", "AgeControlButton"), ("NextSystemButton", "AgeControlButton"));
            RegisterWindow("Gui/PlanetInfoSidePanel", "PlanetInfoSidePanel", ("ContentGroup", "AgeTransform"), ("FidsiEnumerator", "FidsiEnumerator"),
                ("FidsiEnumerator/FidsiGroup", "AgeTransform"), ("FidsiEnumerator/FidsiDupletPrefab", "Gui/FidsiDuplet"), ("PlanetImage", "AgePrimitiveImage"),
                ("PlanetTitleLabel", "AgePrimitiveLabel"), ("PreviousPlanetButton", "AgeControlButton"), ("NextPlanetButton", "AgeControlButton"));
            RegisterWindow("Gui/PlanetPopulationSidePanel", "PlanetPopulationSidePanel", ("PopulationsContainer", "AgeTransform"), ("ContentGroup", "AgeTransform"),
                ("PopulationCountLabel", "AgePrimitiveLabel"), ("PopulationCountPrefab", "Gui/PopulationCount"));
            RegisterWindow("Gui/FidsScoreLine", "FidsScoreLine", ("Icon", "AgePrimitiveLabel"), ("ScoreCellsTable", "AgeTransform"), ("Caption", "AgePrimitiveLabel"));
            RegisterWindow("Gui/PlanetScreen", "PlanetScreen", ("PlanetInfoSidePanelPrefab", "Gui/PlanetInfoSidePanel"),
                ("PlanetPopulationSidePanelPrefab", "Gui/PlanetPopulationSidePanel"), ("PlanetLabel", "PlanetLabel_PlanetOverview"),
                ("PlanetLabel/ContentTable", "AgeTransform"), ("PlanetLabel/PlanetAnomaliesTable", "AgeTransform"),
                ("PlanetLabel/ResourceDepositsGroup", "AgeTransform"), ("PlanetLabel/PlanetCuriositiesTable", "AgeTransform"),
                ("PlanetLabel/FidsScoreTable", "AgeTransform"), ("PlanetLabel/FidsScoreLinePrefab", "Gui/FidsScoreLine"),
                ("PlanetLabel/PlanetTooltipFrame", "AgeTooltip"), ("PlanetLabel/InfoGroup", "AgeTransform"), ("PlanetLabel/PlanetTitle", "AgePrimitiveLabel"),
                ("PlanetLabel/UniquePlanet", "AgePrimitiveLabel"), ("PlanetLabel/PlanetStatus", "AgePrimitiveLabel+AgeTooltip"),
                ("PlanetLabel/PlanetType", "AgePrimitiveLabel+AgeTooltip"), ("PlanetLabel/PlanetSize", "AgePrimitiveLabel+AgeTooltip"),
                ("PlanetLabel/PlanetGameplayTypeTable", "AgeTransform"), ("PlanetLabel/PlanetAnomalyItemPrefab", "Gui/PlanetAnomalyItem"),
                ("PlanetLabel/PlanetCuriosityItemPrefab", "Gui/PlanetCuriosityItem"), ("PlanetLabel/ResourceDepositPrefab", "Gui/ResourceDepositItem"),
                ("PlanetLabel/DepletionLine", "AgeTransform"), ("PlanetLabel/DepletionLabel", "AgePrimitiveLabel"), ("PlanetLabel/DepletionTooltip", "AgeTooltip"),
                ("PlanetLabel/LoreGroup", "AgeTransform"), ("PlanetLabel/LoreLabel", "AgePrimitiveLabel"));
            // The empire screen (F1, the control banner's empire button): its systems list tab (the empire's star systems, a line each, with the
            // star system screen's panels for the chosen one) and its victory tab (a sector a victory condition), its description and status side panels.
            RegisterWindow("Gui/EmpireDescriptionSidePanel", "EmpireDescriptionSidePanel", ("ContentGroup", "AgeTransform"), ("PortraitImage", "AgePrimitiveImage"),
                ("PortraitDisplay", "AnimatedPortraitDisplay"), ("LeaderGroup", "AgeTransform+AgeTooltip"), ("LeaderLabel", "AgePrimitiveLabel"),
                ("FactionLabel", "AgePrimitiveLabel+AgeTooltip"), ("AffinityLabel", "AgePrimitiveLabel+AgeTooltip"), ("MajorPopulationLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("FactionTraitItemPrefab", "Gui/FactionTrait"), ("TraitsScrollView", "AgeControlScrollView"), ("TraitsList", "AgeTransform"));
            RegisterWindow("Gui/EmpireStatusSidePanel", "EmpireStatusSidePanel", ("ContentGroup", "AgeTransform"), ("HappinessValueLabel", "AgePrimitiveLabel"),
                ("HappinessStatusLabel", "AgePrimitiveLabel"), ("HappinessTooltip", "AgeTooltip"), ("RebellionGroup", "RebellionGroup"),
                ("RebellionGroup/RebellionStatusGroup", "AgeTransform"), ("OvercolonizationGroup", "AgeTransform"), ("OvercolonizationGauge", "AgeTransform+AgePrimitiveImage"),
                ("OvercolonizationValue", "AgePrimitiveLabel"), ("ActiveEffectsButton", "AgeControlButton"), ("ActiveEffectsTitle", "AgePrimitiveLabel"));
            RegisterWindow("Gui/VictoryConditionSector", "VictoryConditionSector", ("VictoryIconGroup", "AgeTransform+AgeTooltip"), ("VictoryActiveGlow", "AgePrimitiveImage"),
                ("VictoryTypeIcon", "AgePrimitiveImage"), ("VictoryCheckpointsContainer", "AgeTransform"), ("InnerLine", "AgePrimitiveLineRadial"),
                ("VictoryRankGroup", "AgeTransform+AgeModifierSet"), ("VictoryRankValue", "AgePrimitiveLabel"), ("RankCircle", "AgeTransform"), ("RankRibbon", "AgeTransform"),
                ("VictoryObjectives", "AgePrimitiveLabel+AgeTooltip"), ("EmpirePerformanceContainer", "AgeTransform"));
            // A planet of the system chosen in the systems list: its image, name, type, output, improvement, actions and populations (dragged to another card).
            RegisterWindow("Gui/PlanetCard", "PlanetCard", ("PlanetImage", "AgePrimitiveImage"), ("PlanetImageTooltip", "AgeTooltip"),
                ("PlanetNameLabel", "AgePrimitiveLabel"), ("PlanetTypeGroup", "AgeTransform"), ("PlanetTypeLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("PlanetGameplayTypesTable", "AgeTransform"), ("PlanetFeatureTablesTable", "AgeTransform"), ("ResourceDepositItemsTable", "AgeTransform"),
                ("AnomalyItemsTable", "AgeTransform"), ("CuriosityItemsTable", "AgeTransform"), ("PlanetActionsTable", "AgeTransform"),
                ("PlanetImprovementImage", "AgePrimitiveImage"), ("PlanetImprovementTooltip", "AgeTooltip"), ("ColonizeButton", "AgeControlButton+AgeTooltip"),
                ("BuildInfrastructureButton", "AgeControlButton+AgeTooltip"), ("ReduceAnomalyButton", "AgeControlButton+AgeTooltip"),
                ("TerraformButton", "AgeControlButton+AgeTooltip"), ("FidsiEnumerator", "FidsiEnumerator"), ("FidsiEnumerator/FidsiGroup", "AgeTransform"),
                ("FidsiEnumerator/FidsiDupletPrefab", "Gui/FidsiDuplet"), ("FidsiScoreLinePrefab", "Gui/FidsScoreLine"), ("FidsiScoreTable", "AgeTransform"),
                ("PlanetCardPopulationEnumerator", "PlanetPopulationEnumerator"), ("PlanetCardPopulationEnumerator/PopMarkersContainer", "AgeTransform"),
                ("PlanetCardPopulationEnumerator/PopMarkerPrefab", "Gui/PopulationMarker"), ("DragDropHighlightHoverArea", "AgeControlHoverArea"),
                ("HoverValueController", "GuiValueController"), ("HoverModifierSet", "AgeModifierSet"),
                ("PlanetCardDepositItemPrefab", "Gui/ResourceDepositItem"), ("PlanetCardAnomalyItemPrefab", "Gui/PlanetAnomalyItem"),
                ("PlanetCardCuriosityItemPrefab", "Gui/PlanetCuriosityItem"));
            // A planet's resource deposit on its card: its icon, title and amount.
            RegisterWindow("Gui/ResourceDepositItem", "ResourceDepositItem", ("IconImage", "AgePrimitiveImage"), ("TitleLabel", "AgePrimitiveLabel"),
                ("AmountLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/EmpireScreen", "EmpireScreen+GuiPlayerEmpireChangeNotifier", new[] { ("EmpireDescriptionSidePanelPrefab", "Gui/EmpireDescriptionSidePanel"),
                ("EmpireStatusSidePanelPrefab", "Gui/EmpireStatusSidePanel"), ("TabsToggleGroup", "GuiRadioGroup"), ("TabsToggleGroup/TogglesTable", "AgeTransform"),
                ("ToggleSystems", "AgeControlToggle"), ("ToggleVictory", "AgeControlToggle"),
                ("StarSystemsManagementPanel", "StarSystemsManagementPanel+GuiPlayerEmpireChangeNotifier"), ("StarSystemsManagementPanel/GuiTable", "GuiTable"),
                ("StarSystemsManagementPanel/GuiTable/HeaderPrefab", "Gui/GuiTableHeader"), ("StarSystemsManagementPanel/GuiTable/LinePrefab", "Gui/GuiTableLine"),
                ("StarSystemsManagementPanel/GuiTable/HeadersTable", "AgeTransform"), ("StarSystemsManagementPanel/GuiTable/LinesTable", "AgeTransform"),
                ("StarSystemsManagementPanel/GuiTable/LinesScrollView", "AgeControlScrollView"),
                ("StarSystemsManagementPanel/StarSystemConstructiblePanelPrefab", "Gui/StarSystemConstructiblePanel"),
                ("StarSystemsManagementPanel/StarSystemQueuePanelPrefab", "Gui/StarSystemQueuePanel"),
                ("StarSystemsManagementPanel/StarSystemHangarPanelPrefab", "Gui/StarSystemHangarPanel"),
                ("StarSystemsManagementPanel/StarSystemPlanetCardsPanel", "StarSystemPlanetCardsPanel"),
                ("StarSystemsManagementPanel/StarSystemPlanetCardsPanel/PlanetCardsTable", "AgeTransform"),
                ("StarSystemsManagementPanel/StarSystemPlanetCardsPanel/PlanetCardPrefab", "Gui/PlanetCard"),
                ("StarSystemsManagementPanel/StarSystemPlanetCardsPanel/PopulationDragFrame", "PopulationDraggedItem"),
                ("StarSystemsManagementPanel/StarSystemPlanetCardsPanel/PopulationDragFrame/AffinitySymbol", "AgePrimitiveImage"),
                ("StarSystemsManagementPanel/StarSystemPlanetCardsPanel/PopulationDragFrame/QuantityField", "AgePrimitiveLabel") }
                .Concat(PlanetConstructiblePanel("StarSystemsManagementPanel/StarSystemPlanetCardsPanel/ConstructiblePanel")).Concat(new[] {
                ("StarSystemsManagementPanel/ConstructiblePanelContainer", "AgeTransform"), ("StarSystemsManagementPanel/QueuePanelContainer", "AgeTransform"),
                ("StarSystemsManagementPanel/HangarPanelContainer", "AgeTransform"),
                ("VictoryAndPerformancePanel", "VictoryAndPerformancePanel+GuiPlayerEmpireChangeNotifier"),
                ("VictoryAndPerformancePanel/VictoryConditionSectorPrefab", "Gui/VictoryConditionSector"), ("VictoryAndPerformancePanel/MainFrame", "AgeTransform"),
                ("VictoryAndPerformancePanel/PerformanceCircle", "AgeTransform"), ("VictoryAndPerformancePanel/VictorySectorsContainer", "AgeTransform"),
                ("VictoryAndPerformancePanel/BackgroundHex", "AgeTransform"), ("VictoryAndPerformancePanel/CheckPointsHex", "AgeTransform"),
                ("VictoryAndPerformancePanel/RanksHex", "AgeTransform"), ("VictoryAndPerformancePanel/VictoryTypeHex", "AgeTransform"),
                ("VictoryAndPerformancePanel/CenterHex", "AgeTransform") }).ToArray());
            RegisterWindow("Gui/ControlBannerSeparator", "AgeTransform");
            // A screen's toggle on the control banner: its icon, the senate's and diplomacy's extra icon and alert.
            RegisterWindow("Gui/ControlBannerToggle", "ControlBannerToggle+AgeTooltip", ("Toggle", "AgeControlToggle"), ("ImageIcon", "AgePrimitiveImage"),
                ("AdditionalIcon", "AgePrimitiveImage+AgeTooltip"), ("ContextualAlertGroup", "AgeTransform"), ("HighlightTarget", "GuiHighlightShapeTarget"));
            RegisterWindow("Gui/SidePanelsWindow", "SidePanelsWindow", ("SidePanelsTable", "AgeTransform"));
            RegisterWindow("Gui/GameOverlayWindow", "GameOverlayWindow+GuiPlayerEmpireChangeNotifier", ("TopLeftBannersGroup", "AgeTransform"), ("TertiaryGroup", "AgeTransform"),
                ("ControlBanner", "ControlBanner"), ("ControlBanner/TogglesTable", "AgeTransform"), ("ControlBanner/TogglePrefab", "Gui/ControlBannerToggle"),
                ("ControlBanner/SeparatorPrefab", "Gui/ControlBannerSeparator"),
                ("EmpireBanner", "EmpireBanner+AgeTooltip"), ("EmpireBanner/MoneyLabel", "AgePrimitiveLabel"), ("EmpireBanner/ManpowerLabel", "AgePrimitiveLabel"),
                ("EmpireBanner/EmpirePointLabel", "AgePrimitiveLabel"), ("EmpireBanner/ResearchGroup", "AgeTransform"),
                ("EmpireBanner/ResearchLabel", "AgePrimitiveLabel+AgeTooltip"), ("EmpireBanner/ResearchBlink", "AgeModifierSet"),
                ("EmpireBanner/ResearchButton", "AgeControlButton"), ("EmpireBanner/BuyoutButton", "BuyoutButton"),
                ("EmpireBanner/BuyoutButton/CostLabel", "AgePrimitiveLabel"), ("EmpireBanner/BuyoutButton/Tooltip", "AgeTooltip"),
                ("StrategicsBanner", "ResourcesPanel"), ("StrategicsBanner/ResourceItemsTable", "AgeTransform"),
                ("LifeforceStatusPanel", "LifeforceStatusPanel"), ("LifeforceStatusPanel/LifeforceIcon", "AgePrimitiveImage"),
                ("GeneManagementShortcutPanel", "GeneManagementShortcutPanel"), ("GeneManagementShortcutPanel/AssimilationStatusLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("GeneManagementShortcutPanel/ReadyIcon", "AgePrimitiveImage+AgeTooltip"),
                ("TimeBubbleStockPanel", "TimeBubbleStockPanel"), ("TimeBubbleStockPanel/TimeBubbleTable", "AgeTransform"),
                ("GoldenAgePanel", "GoldenAgePanel"), ("GoldenAgePanel/GaugeThresholdItem", "Gui/GaugeThresholdItem"),
                ("GoldenAgePanel/GaugeThresholdTable", "AgeTransform"),
                ("PirateMarkPanel", "PirateMarkInventoryPanel"), ("PirateMarkPanel/AnimatedTargetingSystemLabel", "AgeModifierSet"),
                ("PirateMarkPanel/PirateMarkItem", "AgeTransform+AgeTooltip"), ("PirateMarkPanel/TargetSystemLabel", "AgePrimitiveLabel"),
                ("PirateMarkPanel/TargetedSystemLabelGroup", "AgeTransform"), ("PirateMarkPanel/TargetedSystemLabel", "AgePrimitiveLabel"),
                ("PirateMarkPanel/TargetedSystemRemainingTurnsLabel", "AgePrimitiveLabel"), ("PirateMarkPanel/ShowLocationButton", "AgeTransform"),
                ("PirateMarkPanel/ActiveMarkAnimation", "AgeTransform"),
                ("TopTitlePanel", "TopTitlePanel"), ("TopTitlePanel/TitleGroup", "AgeTransform"), ("TopTitlePanel/TitleLabel", "AgePrimitiveLabel"),
                ("TopTitlePanel/CloseButton", "AgeControlButton"), ("TopTitlePanel/CloseButtonLabel", "AgePrimitiveLabel"),
                ("TopTitlePanel/ScanGroup", "AgeTransform+AgeTooltip"), ("TopTitlePanel/ScanLabel", "AgePrimitiveLabel"), ("TopTitlePanel/ScanButton", "AgeControlButton"),
                ("UserIntructionGroup", "AgeTransform"), ("UserIntructionCaption", "AgePrimitiveLabel"),
                ("GameOverlayTooltipPanel", "GameOverlayTooltipPanel"), ("GameOverlayTooltipPanel/Label", "AgePrimitiveLabel"));
            // The end-turn button with its timers, the players' list and the coordination requests; the notifications' list (the table
            // scrolls by its vertical bar's thumb); the icon shown while saving; the screens' background.
            RegisterWindow("Gui/PlayerStatusLine", "PlayerStatusLine", ("FactionIcon", "AgePrimitiveLabel"), ("NameLabel", "AgePrimitiveLabel"),
                ("ScoreLabel", "AgePrimitiveLabel"), ("DiplomacyIcon", "AgePrimitiveImage"), ("StatusLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/CompetitorOrbitalSlot", "CompetitorOrbitalSlot", ("UnreadyIcon", "AgePrimitiveImage"), ("ReadyIcon", "AgePrimitiveImage"),
                ("Tooltip", "AgeTooltip"), ("BlinkingModifierSet", "AgeModifierSet"), ("SlotButton", "AgeControlButtonRadial"));
            RegisterWindow("Gui/EndTurnWindow", "EndTurnWindow+GuiPlayerEmpireChangeNotifier", ("EndTurnButton", "AgeControlButton"),
                ("EndTurnDisabler", "GuiTutorialDisablerTarget"), ("ApplyMovementsButton", "AgeControlButton"), ("NextIdleFleetButton", "AgeControlButton"),
                ("NextIdleFleetBlinkingAnimation", "AgeModifierSet"), ("DesyncButton", "AgeControlButton"), ("RequestToggle", "AgeControlToggle+AgeTooltip"),
                ("ToggleIconCrossed", "AgePrimitiveImage"), ("EndTurnTitle", "AgePrimitiveLabel+AgeModifierSet"), ("TurnLabel", "AgePrimitiveLabel"),
                ("GlobalTimerLabel", "AgePrimitiveLabel"), ("CommonTimerArc", "AgePrimitiveArc+AgeModifierSet"), ("OvertimeTimerArc", "AgePrimitiveArc+AgeModifierSet"),
                ("LastPlayerTimerArc", "AgePrimitiveArc+AgeModifierSet"), ("CommonTimerDot", "AgePrimitiveImage"), ("OvertimeTimerDot", "AgePrimitiveImage"),
                ("LastPlayerTimerDot", "AgePrimitiveImage"), ("EndingTurnAnimation", "AgeTransform"), ("TurnEndedAnimation1", "AgeTransform"),
                ("TurnEndedAnimation2", "AgeTransform"), ("ChampagneCap", "AgePrimitiveImage"), ("FourTriangles", "AgePrimitiveImage"),
                ("IdleFleetsCountLabel", "AgePrimitiveLabel+AgeModifierSet"), ("CompetitorsCircularTable", "AgeTransform"),
                ("PlayersListPanel", "PlayersListPanel+AgeModifierSet"), ("PlayersListPanel/PlayersTable", "AgeTransform"),
                ("PlayersListPanel/PlayerStatusLinePrefab", "Gui/PlayerStatusLine"), ("CompetitorOrbitalPrefab", "Gui/CompetitorOrbitalSlot"), ("RequestsListPanel", "RequestsListPanel"),
                ("RequestsListPanel/AttackRequestToggle", "AgeTransform+AgeTooltip+AgeControlToggle"), ("RequestsListPanel/DefendRequestToggle", "AgeTransform+AgeTooltip+AgeControlToggle"),
                ("SyncGroup", "AgeTransform"), ("SyncIcon", "AgePrimitiveImage"), ("SyncTooltip", "AgeTooltip"));
            RegisterWindow("Gui/NotificationItem", "NotificationItem", ("Toggle", "AgeControlToggle"), ("IconImage", "AgePrimitiveImage"), ("Tootlip", "AgeTooltip"));
            RegisterWindow("Gui/NotificationItemsWindow", "NotificationItemsWindow+GuiPlayerEmpireChangeNotifier", ("NotificationItemsSW", "AgeControlScrollView"),
                ("NotificationItemsSW/verticalScrollBar", "AgeControlScrollBar"), ("NotificationItemsSW/verticalScrollBar/thumb", "AgeTransform+AgeControlDragArea"),
                ("NotificationItemPrefab", "Gui/NotificationItem"), ("NotificationItemsTable", "AgeTransform"), ("Frame", "AgeTransform"), ("Background", "AgeTransform"));
            RegisterWindow("Gui/AnimatedLoadingIconWindow", "AnimatedLoadingIconWindow");
            RegisterWindow("Gui/GameScreenBackgroundWindow", "GameScreenBackgroundWindow", ("FallbackBackground", "AgePrimitiveImage"),
                ("AVProMovie", "AgePrimitiveAVProMovie"));
            // The scan views (shown in the scan view only), with the parts that their Load, a game's creation and its release touch, and
            // their tables' items: a node's diplomacy label, a system's resource label, a trade or hero output's sector.
            RegisterWindow("Gui/ScanViewDiplomacyLabel", "ScanViewDiplomacyLabel", ("StarPole", "AgeTransform"), ("MainLinesContainer", "AgeTransform"),
                ("EmpireNameLine", "AgeTransform"), ("RelationGroup", "AgeTransform"), ("RelationIcon", "AgePrimitiveImage"), ("EmpireNameLabel", "AgePrimitiveLabel"),
                ("BattleLine", "AgeTransform"), ("BattleOpponentLeftIcon", "AgePrimitiveImage"), ("BattleOpponentRightIcon", "AgePrimitiveImage"));
            RegisterWindow("Gui/DiplomacyScanViewWindow", "DiplomacyScanViewWindow", ("ScanViewDiplomacyLabelPrefab", "Gui/ScanViewDiplomacyLabel"),
                ("NodeLabelsContainer", "AgeTransform"));
            RegisterWindow("Gui/TradeScanViewWindow", "TradeScanViewWindow");
            RegisterWindow("Gui/EconomyScanViewWindow", "EconomyScanViewWindow");
            RegisterWindow("Gui/ScanViewSystemOverviewFidsiLabel", "ScanViewSystemOverviewFidsiLabel", ("ValueLabel", "AgePrimitiveLabel"), ("LabelPole", "AgeTransform"));
            RegisterWindow("Gui/ScanViewSystemEmpireRankBarStep", "ScanViewSystemEmpireRankBarStep", ("Mark", "AgeTransform"), ("Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ScanViewSystemRankHistogramStepX", "ScanViewSystemRankHistogramStepX", ("Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ScanViewSystemRankHistogramStepY", "ScanViewSystemRankHistogramStepY", ("Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/StarSystemOverviewScanViewWindow", "StarSystemOverviewScanViewWindow", ("InfoPanel", "ScanViewSystemOverviewInfoPanel"),
                ("InfoPanel/FidsiLabelsPanel", "ScanViewSystemOverviewFidsiLabelsPanel"),
                ("InfoPanel/FidsiLabelsPanel/FidsiLabelPrefab", "Gui/ScanViewSystemOverviewFidsiLabel"), ("InfoPanel/BarGraph", "ScanViewSystemEmpireRankBarGraph"),
                ("InfoPanel/BarGraph/BarGraphTable", "AgeTransform"), ("InfoPanel/BarGraph/OrdinateAxis", "GuiGraphAxis"),
                ("InfoPanel/BarGraph/OrdinateAxis/StepsGroup", "AgeTransform"),
                ("InfoPanel/BarGraph/OrdinateAxis/StepPrefab", "Gui/ScanViewSystemEmpireRankBarStep"), ("InfoPanel/SystemNameLabel", "AgePrimitiveLabel"),
                ("InfoPanel/NameUnderline", "AgePrimitiveCurve"), ("InfoPanel/GlobalRankHistogram", "ScanViewSystemGlobalRankHistogram"),
                ("InfoPanel/GlobalRankHistogram/KnownEmpiresHistogram", "AgePrimitivePolyline"),
                ("InfoPanel/GlobalRankHistogram/GlobalRankHistogram", "AgePrimitivePolyline"), ("InfoPanel/GlobalRankHistogram/OrdinateAxis", "GuiGraphAxis"),
                ("InfoPanel/GlobalRankHistogram/OrdinateAxis/StepsGroup", "AgeTransform"),
                ("InfoPanel/GlobalRankHistogram/OrdinateAxis/StepPrefab", "Gui/ScanViewSystemRankHistogramStepY"), ("InfoPanel/GlobalRankHistogram/AbscisseAxis", "GuiGraphAxis"),
                ("InfoPanel/GlobalRankHistogram/AbscisseAxis/StepsGroup", "AgeTransform"),
                ("InfoPanel/GlobalRankHistogram/AbscisseAxis/StepPrefab", "Gui/ScanViewSystemRankHistogramStepX"),
                ("InfoPanel/GlobalRankHistogram/GlobalRankLabel", "AgePrimitiveLabel"), ("InfoPanel/InformationInaccessibleLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/StarSystemManagementScanViewFidsiSector", "StarSystemManagementScanViewFidsiSector", ("FillingSector", "AgePrimitiveSector"),
                ("StartLine", "AgePrimitiveLineRadial"), ("StopLine", "AgePrimitiveLineRadial"), ("InnerArc", "AgePrimitiveArc"), ("OuterArc", "AgePrimitiveArc"));
            // A planet's label in a system's scan view: its title, underlined to the planet, its yields' sectors and miniatures around it, its
            // status and its populations' synergies.
            RegisterWindow("Gui/StarSystemManagementScanViewPopulationSynergyItem", "StarSystemManagementScanViewPopulationSynergyItem",
                ("AffinityIcon", "AgePrimitiveImage"), ("FidsiIcon", "AgePrimitiveImage"));
            RegisterWindow("Gui/PlanetLabel_SystemManagementScanView", "PlanetLabel_SystemManagementScanView", ("PlanetTitle", "AgePrimitiveLabel"),
                ("PlanetTitleUnderline", "AgePrimitiveCurve"), ("PlanetGroup", "AgeTransform"), ("FidsiSectorsGroup", "AgeTransform"),
                ("FidsiSectorPrefab", "Gui/StarSystemManagementScanViewFidsiSector"), ("FidsiMiniaturesGroup", "AgeTransform"), ("FidsiMiniaturePrefab", "Gui/FidsiDuplet"),
                ("PlanetStatusGroup", "AgeTransform"), ("PlanetStatusIcon", "AgePrimitiveImage"), ("SynergiesTable", "AgeTransform"),
                ("SynergyItemPrefab", "Gui/StarSystemManagementScanViewPopulationSynergyItem"));
            RegisterWindow("Gui/StarSystemManagementScanViewRatingThreshold", "AgePrimitiveLineRadial");
            RegisterWindow("Gui/StarSystemManagementScanViewWindow", "StarSystemManagementScanViewWindow", ("HeroPanel", "StarSystemManagementScanViewHeroPanel"),
                ("HeroPanel/OutputSectorGroup", "AgeTransform"), ("HeroPanel/OuputPrefab", "Gui/StarSystemManagementScanViewFidsiSector"),
                ("HeroPanel/HeroEfficiencyIcon", "AgePrimitiveImage"), ("HeroPanel/PortraitImage", "AgePrimitiveImage"),
                ("HeroPanel/PortraitDisplay", "AnimatedPortraitDisplay"), ("HeroPanel/EfficiencyGroup", "AgeTransform"), ("HeroPanel/EfficiencySector", "AgePrimitiveSector"),
                ("HeroPanel/EmptySector", "AgePrimitiveSector"), ("HeroPanel/OutputGroup", "AgeTransform"), ("HeroPanel/OutputGroupNoneLabel", "AgeTransform"),
                ("HeroPanel/LeftFidsiLabel", "AgePrimitiveLabel"), ("HeroPanel/RightFidsiLabel", "AgePrimitiveLabel"), ("OutputSectorGroup", "AgeTransform"),
                ("OutputSectorPrefab", "Gui/StarSystemManagementScanViewFidsiSector"), ("TradeRating", "StarSystemManagementScanViewItemRating"),
                ("TradeRating/EmptySector", "AgePrimitiveSector"), ("TradeRating/PotentialSector", "AgePrimitiveSector"), ("TradeRating/EfficiencySector", "AgePrimitiveSector"),
                ("TradeRating/ThresholdsGroup", "AgeTransform"), ("TradeRating/ThesholdModel", "Gui/StarSystemManagementScanViewRatingThreshold"),
                ("TradingGroup", "AgeTransform"), ("OutputGroup", "AgeTransform"), ("TradingStructureGroup", "AgeTransform"), ("TradingStructureIcon", "AgePrimitiveImage"),
                ("TradingStructureLabel", "AgePrimitiveLabel"), ("NeighborsCountLabel", "AgePrimitiveLabel"), ("LeftOutputLabel", "AgePrimitiveLabel"),
                ("RightOutputLabel", "AgePrimitiveLabel"), ("PlanetLabelsGroup", "AgeTransform"), ("PlanetLabelPrefab", "Gui/PlanetLabel_SystemManagementScanView"));
            // The planet's scan view: its stats, a category an item in its left or right column, a line a stat.
            RegisterWindow("Gui/PlanetStatLine", "PlanetStatLine", ("Title", "AgePrimitiveLabel"), ("DetailTitle", "AgePrimitiveLabel"), ("Value", "AgePrimitiveLabel"),
                ("Unit", "AgePrimitiveLabel"));
            RegisterWindow("Gui/PlanetStatsCategoryItem", "PlanetStatsCategoryItem", ("Icon", "AgePrimitiveImage"), ("Title", "AgePrimitiveLabel"),
                ("StatLinesTable", "AgeTransform"), ("PlanetStatLinePrefab", "Gui/PlanetStatLine"));
            RegisterWindow("Gui/PlanetScanViewWindow", "PlanetScanViewWindow", ("PlanetStatsCategoryItemsTableLeft", "AgeTransform"),
                ("PlanetStatsCategoryItemsTableRight", "AgeTransform"), ("PlanetStatsCategoryItemPrefab", "Gui/PlanetStatsCategoryItem"));
            RegisterWindow("Gui/BattleScanViewWindow", "BattleScanViewWindow");
            // Watching a space battle: its introduction's, main phase's and outcome's panels.
            RegisterWindow("Gui/BattleScreen", "BattleScreen", ("IntroductionPanel", "GuiPanel"), ("MainPanel", "GuiPanel"), ("OutcomePanel", "GuiPanel"));
            // The planet labels of the focused star system, in orbit, in its management and in its discovery, following the player's empire.
            // An orbital planet label: its card (name, size and type, status), its outpost's timer, its yields or score lines, its
            // anomalies', curiosities' and deposits' tables with their places around the planet, and its buttons (colonise, buy an
            // outpost, destroy, the minor faction's); a curiosity's item, whose click sends the system's expedition fleet to search it.
            RegisterWindow("Gui/PlanetOrbitalFeatureContainer", "PlanetOrbitalFeatureContainer");
            RegisterWindow("Gui/PlanetAnomalyItem", "PlanetAnomalyItem", ("Icon", "AgePrimitiveImage"), ("Title", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/PlanetCuriosityItem", "PlanetCuriosityItem", ("Icon", "AgePrimitiveImage"), ("Title", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/PlanetLabel_SystemOrbital", "PlanetLabel_SystemOrbital", ("PlanetTooltipFrame", "AgeTooltip"), ("PlanetCardBackground", "AgePrimitiveImage"),
                ("PlanetName", "AgePrimitiveLabel"), ("PlanetSizeAndType", "AgePrimitiveLabel"), ("ColonizeStatus", "AgePrimitiveLabel+AgeTooltip"),
                ("OutpostTimer", "AgePrimitiveLabel"), ("OutpostTooltip", "AgeTooltip"), ("OutpostCancelIcon", "AgeTransform+AgeTooltip"),
                ("HuntingGroundsIcon", "AgeTransform+AgeTooltip"), ("FidsiEnumerator", "FidsiEnumerator"), ("FidsiEnumerator/FidsiGroup", "AgeTransform"),
                ("FidsiEnumerator/FidsiDupletPrefab", "Gui/FidsiDuplet"), ("FidsiScoreLinePrefab", "Gui/FidsScoreLine"), ("FidsiScoreTable", "AgeTransform"),
                ("OrbitalFeatureContainerPrefab", "Gui/PlanetOrbitalFeatureContainer"), ("OrbitalFeatureContainersTable", "AgeTransform"),
                ("PlanetAnomaliesTable", "AgeTransform"), ("PlanetAnomalyItemPrefab", "Gui/PlanetAnomalyItem"), ("PlanetCuriositiesTable", "AgeTransform"),
                ("PlanetCuriosityItemPrefab", "Gui/PlanetCuriosityItem"), ("ResourceDepositsGroup", "AgeTransform"), ("PlanetInfoTooltip", "AgeTooltip"),
                ("ColonizeButton", "AgeControlButton+AgeTooltip"), ("VodyaniHintButton", "AgeControlButton+AgeTooltip"), ("BuyOutpostButton", "AgeControlButton+AgeTooltip"),
                ("ColonizeWave", "AgeTransform"), ("BuyOutpostWave", "AgeTransform"), ("ColonizeWithoutResourcesIcon", "AgeTransform"),
                ("ColonizeWithResourcesIcon", "AgeTransform"), ("DestroyButton", "AgeControlButton+AgeTooltip"), ("MinorFactionButton", "AgeControlButton+AgeTooltip"),
                ("MinorFactionIcon", "AgePrimitiveImage"), ("PirateLairGroup", "AgeTransform"), ("PirateIcon", "AgePrimitiveImage"));
            RegisterWindow("Gui/PlanetLabelsWindow_SystemOrbital", "PlanetLabelsWindow_SystemOrbital+GuiPlayerEmpireChangeNotifier", ("StarTooltip", "AgeTooltip"),
                ("PlanetLabelsContainer", "AgeTransform"), ("PlanetLabelPrefab", "Gui/PlanetLabel_SystemOrbital"));
            // A system management planet label: its yields (or, uncolonised, its score lines), its name, type and size, its tables, its
            // populations' radial enumerators (simple and focused, their markers' sectors), its improvement, buttons and outpost's growth.
            RegisterWindow("Gui/PlanetPopulationMarkerRadial", "PlanetPopulationMarkerRadial", ("Sector", "AgePrimitiveSector"),
                ("PopulationIcon", "AgePrimitiveImage"), ("UnmovableIcon", "AgePrimitiveImage"), ("ColoredPrimitive", "AgePrimitiveSector"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/PlanetPopulationMarkerRadialFocused", "PlanetPopulationMarkerRadialFocused", ("Sector", "AgePrimitiveSector"),
                ("PopulationIcon", "AgePrimitiveImage"), ("UnmovableIcon", "AgePrimitiveImage"), ("ColoredPrimitive", "AgePrimitiveSector"), ("Tooltip", "AgeTooltip"),
                ("RotatingContainer", "AgeTransform"));
            RegisterWindow("Gui/PlanetPopulationSeparator", "AgePrimitiveLineRadial");
            RegisterWindow("Gui/PlanetLabel_SystemManagement", "PlanetLabel_SystemManagement", new[] { ("VerticalLineTop", "AgeTransform+AgeModifierAnchor"),
                ("IncomeTable", "AgeTransform"), ("FidsiEnumerator", "FidsiEnumerator"), ("FidsiEnumerator/FidsiGroup", "AgeTransform"),
                ("FidsiEnumerator/FidsiDupletPrefab", "Gui/FidsiDuplet"), ("FidsiScoreLinePrefab", "Gui/FidsScoreLine"), ("FidsiScoreTable", "AgeTransform"),
                ("PlanetRenameButton", "AgeTransform+AgeTooltip"), ("PlanetTitle", "AgePrimitiveLabel"), ("PlanetTypeGroup", "AgeTransform"),
                ("PlanetType", "AgePrimitiveLabel+AgeTooltip"), ("PlanetSizeGroup", "AgeTransform"), ("PlanetSize", "AgePrimitiveLabel+AgeTooltip"),
                ("PlanetGameplayTypeTable", "AgeTransform"), ("PlanetAnomaliesTable", "AgeTransform"), ("PlanetCuriositiesTable", "AgeTransform"),
                ("ResourceDepositsGroup", "AgeTransform"), ("PlanetDepletionStatusItem", "PlanetDepletionStatusItem"),
                ("PlanetDepletionStatusItem/Icon", "AgePrimitiveImage"), ("PlanetDepletionStatusItem/Title", "AgePrimitiveLabel"),
                ("PlanetDepletionStatusItem/Tooltip", "AgeTooltip"), ("PlanetStatus", "AgePrimitiveLabel+AgeTooltip"), ("MouseCatchingBackground", "AgeTransform"),
                ("BottomGroup", "AgeTransform"), ("ImprovementStatus", "AgeTransform"), ("ImprovementTooltip", "AgeTooltip"), ("ImprovementImage", "AgePrimitiveImage"),
                ("ImprovementTitle", "AgePrimitiveLabel"), ("ImprovementNoneLabel", "AgePrimitiveLabel"), ("ImprovementConstructingLabel", "AgePrimitiveLabel"),
                ("OutpostOwnerLabel", "AgePrimitiveLabel"), ("PlanetButtonsContainer", "AgeTransform"), ("PlanetButtonsTable", "AgeTransform"),
                ("ColonizeButton", "AgeControlButton+AgeTooltip"), ("TerraformButton", "AgeControlButton+AgeTooltip"),
                ("BuildInfrastructureButton", "AgeControlButton+AgeTooltip"), ("ReduceAnomalyButton", "AgeControlButton+AgeTooltip"), ("OutpostGroup", "AgeTransform"),
                ("GrowthLine", "GrowthGaugeItem"), ("GrowthLine/SystemGrowthTooltip", "AgeTooltip"), ("GrowthLine/TurnsBeforeNextPop", "AgePrimitiveLabel"),
                ("GrowthLine/NextPopulationIcon", "AgePrimitiveImage+AgeTooltip"), ("GrowthLine/NextPopulationLabel", "AgePrimitiveLabel"),
                ("GrowthLine/GlobalGrowthGauge", "ProgressGauge"), ("GrowthLine/GlobalGrowthGauge/MainGauge", "AgeTransform+AgePrimitiveImage"),
                ("GrowthLine/GlobalGrowthGauge/PositiveDiffGauge", "AgeTransform+AgePrimitiveImage"),
                ("GrowthLine/GlobalGrowthGauge/NegativeDiffGauge", "AgeTransform+AgePrimitiveImage"), ("OutpostActionsTable", "AgeTransform"),
                ("OutpostActionsScrollView", "AgeControlScrollView"), ("ActionsLine", "AgeTransform"), ("DecolonizeToggle", "AgeControlToggle+AgeTooltip"),
                ("OutpostBottomCaption", "AgePrimitiveLabel+AgeTooltip"), ("OutpostActionHighlightTarget", "GuiHighlightShapeTarget"),
                ("HoverValueController", "GuiValueController"), ("HoverModifierSet", "AgeModifierSet"), ("PlanetTooltipFrame", "AgeTooltip") }
                .Concat(new[] { "PlanetPopulationEnumeratorSimple", "PlanetPopulationEnumeratorFocused" }.SelectMany(enumerator => new[] {
                    (enumerator, "PlanetPopulationEnumeratorRadial"), (enumerator + "/PopMarkersContainer", "AgeTransform"),
                    (enumerator + "/PopMarkerPrefab", enumerator.EndsWith("Focused") ? "Gui/PlanetPopulationMarkerRadialFocused" : "Gui/PlanetPopulationMarkerRadial"),
                    (enumerator + "/PopSeparatorContainer", "AgeTransform"), (enumerator + "/PopSeparatorPrefab", "Gui/PlanetPopulationSeparator"),
                    (enumerator + "/OverPopulationSector", "AgePrimitiveSector"), (enumerator + "/OverPopulationIcon", "AgePrimitiveImage+AgeTooltip") })).ToArray());
            RegisterWindow("Gui/PlanetLabelsWindow_SystemManagement", "PlanetLabelsWindow_SystemManagement+GuiPlayerEmpireChangeNotifier",
                PlanetConstructiblePanel("ConstructiblePanel").Concat(new[] { ("MouseCatchingBackground", "AgeTransform"), ("PlanetLabelsContainer", "AgeTransform"),
                ("PlanetLabelPrefab", "Gui/PlanetLabel_SystemManagement") }).ToArray());
            RegisterWindow("Gui/PlanetLabelsWindow_SystemDiscovery", "PlanetLabelsWindow_SystemDiscovery", DiscoveryPlanetLabel());
            // The scan view's node labels, one a game node, sized by their name.
            RegisterWindow("Gui/ScanNodeLabel", "ScanNodeLabel", ("NameLabel", "AgePrimitiveLabel"), ("NameGroup", "AgeTransform"),
                ("RelationBar", "AgePrimitiveImage"), ("BattleSymbol", "AgePrimitiveImage"), ("TradeInfrastructureGroup", "AgeTransform"),
                ("TradeInfrastructureSymbol", "AgePrimitiveImage"), ("SystemIncomeGroup", "AgeTransform"), ("TradeCompanyGroup", "AgeTransform"),
                ("TradeCompanyIcon", "AgePrimitiveImage"), ("CompanyIncomeGroup", "AgeTransform"));
            RegisterWindow("Gui/ScanNodeLabelsWindow", "ScanNodeLabelsWindow+GuiPlayerEmpireChangeNotifier", ("ScanNodeLabelPrefab", "Gui/ScanNodeLabel"),
                ("LabelsContainer", "AgeTransform"));
            // The election: a step toggle a step, a panel a step (the election action and candidate, the systems' votes, the seated
            // senators), in the order of the steps; the next step button holds its label and aligner.
            RegisterWindow("Gui/ElectionModalWindow", "ElectionModalWindow+GuiPlayerEmpireChangeNotifier", new[] { ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("GovernmentTitle", "AgePrimitiveLabel+AgeTooltip"), ("StepToggles", "AgeControlToggle"),
                ("StepToggles", "AgeControlToggle"), ("StepToggles", "AgeControlToggle") }.Concat(ElectionBeforePanel("ElectionPanels"))
                .Concat(ElectionLocalPanel("ElectionPanels")).Concat(ElectionFinalPanel("ElectionPanels")).Concat(new[] {
                ("NextStepButton", "AgeControlButton+AgeTooltip+GuiButtonAligner+AgePrimitiveLabel"), ("SkipElectionButton", "AgeControlButton") }).ToArray());
            // The chat, with its one tab (the global one).
            RegisterWindow("Gui/InGameChatWindow", "InGameChatWindow", ("InGameChatPanel", "InGameChatPanel"),
                ("InGameChatPanel/ChatLinesTable", "AgeTransform"), ("InGameChatPanel/ChatLinesScrollView", "AgeControlScrollView"),
                ("InGameChatPanel/ChatLinesScrollView/verticalScrollBar", "AgeControlScrollBar"), ("InGameChatPanel/ChatTextField", "AgeControlTextField"),
                ("InGameChatPanel/ChatTextField/Label", "AgePrimitiveLabel"), ("InGameChatPanel/LinesBackground", "GuiPanel"),
                ("InGameChatPanel/ChatTabScrollView", "AgeTransform"), ("InGameChatPanel/ChatLinesScrollViewContainer", "AgeTransform"),
                ("InGameChatPanel/TabsRadioGroup", "GuiRadioGroup"), ("InGameChatPanel/TabsRadioGroup/TogglesTable", "AgeTransform"),
                ("InGameChatPanel/ChatTabs", "ChatTab"), ("InGameChatPanel/ChatTabs/NotificationImage", "AgePrimitiveImage"),
                ("InGameChatPanel/ChatTabs/TabToggle", "AgeControlToggle"), ("InGameChatPanel/NotificationButton", "AgeControlButton"));
            // The galaxy view's labels, which follow the player's empire (its notifier on each window): the constellations' and the star
            // systems' labels, one a constellation and one a node, and the windows of the fleets', probes', requests', hangars' labels.
            RegisterWindow("Gui/ConstellationLabel", "ConstellationLabel", ("ConstellationNameLabel", "AgePrimitiveLabel"), ("ConstellationTooltip", "AgeTooltip"),
                ("OwnershipBonusGroup", "AgeTransform"), ("OwnershipBonus", "GuiEffectMapper"), ("OwnershipBonus/EffectLinesTable", "AgeTransform"));
            RegisterWindow("Gui/ConstellationLabelsWindow", "ConstellationLabelsWindow+GuiPlayerEmpireChangeNotifier", ("ConstellationLabelPrefab", "Gui/ConstellationLabel"));
            RegisterWindow("Gui/EmpireColoredBar", "AgePrimitiveImage");
            // A planet's circle on its system's label.
            RegisterWindow("Gui/PlanetCircleItem", "PlanetCircleItem+AgeTooltip", ("CircleImage", "AgePrimitiveImage"), ("CuriosityAnimatedCircle", "AgeTransform"),
                ("UniquePlanetFeedback", "AgePrimitiveImage"));
            RegisterWindow("Gui/StarSystemLabel", "StarSystemLabel",
                ("EmpireColoredBarPrefab", "Gui/EmpireColoredBar"),
                ("StarPole", "AgeTransform+LabelMetaModifier"), ("StarTooltip", "AgeTooltip"),
                ("MainLinesContainer", "AgeTransform+LabelMetaModifier"), ("HighlightTarget", "GuiHighlightProjectedTarget"),
                ("PlanetsLine", "AgeTransform+LabelMetaModifier"), ("PlanetCirclesTable", "AgeTransform"), ("EmpireColoredBarsTable", "AgeTransform"),
                ("StarSystemNameLine", "AgeTransform"), ("StarSystemNameGroup", "AgeTransform+LabelMetaModifier"),
                ("StarSystemNameLabel", "AgePrimitiveLabel+AgeModifierAlpha+AgeTooltip"), ("StarSystemNameBackground", "AgePrimitiveImage"),
                ("RequestManagementViewButton", "AgeTransform"), ("StarSystemNameLevelFrame", "AgePrimitiveImage"),
                ("LeftContextualIconGroup", "AgeTransform"), ("ContextualIconBattle", "AgeTransform"), ("ContextualIconPortal", "AgeTransform"),
                ("ContextualIconBlockedFleetPortal", "AgeTransform"), ("RightContextualIconGroup", "AgeTransform"),
                ("PirateMarkGroup", "AgeTransform"), ("PirateMarkBuyoutButton", "AgeControlButton+AgeTooltip"),
                ("PirateMarkBuyoutHoverArea", "AgeControlHoverArea"), ("PirateMarkIcon", "AgePrimitiveImage"),
                ("PirateMarkIconColorModifier", "AgeModifierColor"), ("PacificConversionButton", "AgeControlButton+AgeTooltip"),
                ("PacificConversionGauge", "AgePrimitiveImage"), ("ContextualIconInvasion", "AgeTransform+AgeTooltip"),
                ("ContextualIconSiege", "AgeTransform+AgeTooltip"), ("PopulationAndQueueLine", "AgeTransform"),
                ("PopulationAndQueueContainer", "AgeTransform"), ("PopulationCountGroup", "AgeTransform+AgeTooltip"),
                ("PopulationCountLabel", "AgePrimitiveLabel"), ("QueuedConstructionGroup", "AgeTransform+AgeTooltip"),
                ("SubConstructionGroup", "AgeTransform"), ("ConstructionImage", "AgePrimitiveImage"), ("ConstructionTurnsLabel", "AgePrimitiveLabel"),
                ("NoConstructionCross", "AgePrimitiveImage"), ("RebellionGroup", "RebellionGroup"),
                ("RebellionGroup/RebellionStatusGroup", "AgeTransform"), ("RebellionGroup/RebellionGauge", "ProgressCircularGauge"),
                ("RebellionGroup/RebellionTimerLabel", "AgePrimitiveLabel"), ("RebellionGroup/RebellionSuppressionActionsTable", "AgeTransform"),
                ("DepositsMainLine", "AgeTransform"), ("DepositsMainTable", "AgeTransform"), ("DepositsSecondaryLine", "AgeTransform"),
                ("DepositsSecondaryTable", "AgeTransform"), ("HomeAndTradingLine", "AgeTransform"), ("HomeAndTradingTable", "AgeTransform"),
                ("HomeSystemIconGroup", "AgeTransform"), ("HomeSystemIcon", "AgePrimitiveImage"),
                ("MinorRelationPraiseGroup", "AgeTransform+AgeTooltip"), ("MinorRelationPraiseIcon", "AgeTransform"),
                ("MinorRelationQuestStartedGroup", "AgeTransform"), ("GoldenAgeIconGroup", "AgeTransform+AgeTooltip"),
                ("GoldenAgeIcon", "AgePrimitiveImage"), ("AcademyIconGroup", "AgeTransform"), ("AcademyIcon", "AgePrimitiveImage"),
                ("MarketplaceIconGroup", "AgeTransform"), ("MarketplaceIcon", "AgePrimitiveImage"),
                ("TradingCompanyIconGroup", "AgeTransform+AgeTooltip"), ("TradingCompanyIcon", "AgePrimitiveImage"),
                ("DecayingSystemGroup", "AgeTransform+AgeTooltip"), ("DualGarrisonsButtons", "DualGarrisonsLabelButtons"),
                ("DualGarrisonsButtons/ButtonsTable", "AgeTransform"), ("DiplomacyButton", "AgeTransform+LabelMetaModifier+AgeTooltip"),
                ("DiplomacyArcModifierSet", "AgeModifierSet+AgePrimitiveArc"), ("DiplomacyFactionIcon", "AgePrimitiveImage"),
                ("MinorRelationGauge", "ProgressCircularDiffGauge"), ("PirateGroup", "PirateGroup+LabelMetaModifier+AgeTooltip"),
                ("PirateGroup/PirateFleetTimerGroup", "AgeTransform+AgeTooltip"), ("PirateGroup/PiratePowerGroup", "AgeTransform"),
                ("PirateGroup/PirateEmpireImage", "AgePrimitiveImage"), ("PirateGroup/PirateFleetTimerLabel", "AgePrimitiveLabel"),
                ("PirateGroup/PiratePowerLabel", "AgePrimitiveLabel"), ("PirateGroup/PiratePowerGauge", "ProgressCircularGauge"),
                ("ExplorationWinnerGroup", "AgeTransform"), ("KingOfTheHillTable", "AgeTransform"));
            RegisterWindow("Gui/StarSystemLabelsWindow", "StarSystemLabelsWindow+GuiPlayerEmpireChangeNotifier", ("StarSystemLabelPrefab", "Gui/StarSystemLabel"));
            RegisterWindow("Gui/FleetLabelsWindow", "FleetLabelsWindow+GuiPlayerEmpireChangeNotifier", ("LabelPrefab", "Gui/FleetLabel"),
                ("MergedFleetLabelsPrefab", "Gui/MergedFleetLabels"));
            RegisterWindow("Gui/ProbeLabelsWindow", "ProbeLabelsWindow+GuiPlayerEmpireChangeNotifier", ("ProbeLabelsContainer", "AgeTransform"));
            // A coordination request's label: its sender, its type, its message's field and its dismiss button.
            RegisterWindow("Gui/CoordinationRequestLabel", "CoordinationRequestLabel+AgeModifierAlpha", ("SenderTooltip", "AgeTooltip"), ("RequestTooltip", "AgeTooltip"),
                ("ButtonDismissTooltip", "AgeTooltip"), ("TextFieldContainer", "AgeTransform+AgeTooltip"), ("RequestTypeImage", "AgePrimitiveImage"),
                ("SenderBackgroundImage", "AgePrimitiveImage"), ("SenderEmpireImage", "AgePrimitiveImage"), ("DismissButtonContainer", "AgeTransform"),
                ("BottomAnchor", "AgeTransform"), ("TextField", "AgeControlTextField"), ("TextField/Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/CoordinationRequestLabelsWindow", "CoordinationRequestLabelsWindow+GuiPlayerEmpireChangeNotifier", ("RequestLabelsContainer", "AgeTransform"),
                ("RequestLabelPrefab", "Gui/CoordinationRequestLabel"));
            RegisterWindow("Gui/HangarLabelsWindow", "HangarLabelsWindow+GuiPlayerEmpireChangeNotifier");
            RegisterWindow("Gui/WreckedMothershipLabelWindow", "WreckedMothershipLabelWindow+GuiPlayerEmpireChangeNotifier", ("TitleGroup", "AgeTransform"),
                ("TitleLabel", "AgePrimitiveLabel"), ("CuriositiesTable", "AgeTransform"), ("OrbitalFeatureBackgrounds", "AgeTransform"));
            // The technology screen's side panels: the research status (net research, queue) and the key to the technologies' states.
            RegisterWindow("Gui/ResearchStatusSidePanel", "ResearchStatusSidePanel", ("ContentGroup", "AgeTransform"), ("ResearchQueue", "AgeTransform"),
                ("NetScienceLabel", "AgePrimitiveLabel"), ("NetScienceTooltip", "AgeTooltip"), ("ScienceSurplusGroup", "AgeTransform+AgeTooltip"),
                ("ScienceSurplusLabel", "AgePrimitiveLabel"), ("ResearchQueueSW", "AgeControlScrollView"), ("EmptyResearchQueueLabel", "AgePrimitiveLabel"),
                ("InsertionMarker", "AgeTransform"), ("DragFrame", "AgeTransform"), ("ResearchQueueItemPrefab", "Gui/ResearchQueueItem"),
                ("DragImage", "AgePrimitiveImage"));
            RegisterWindow("Gui/ResearchKeySidePanel", "ResearchKeySidePanel", new[] { ("ContentGroup", "AgeTransform"), ("ZoomInToggle", "AgeControlToggle"),
                ("DisplayUnlocksToggle", "AgeControlToggle"), ("DisplayKeyToggle", "AgeControlToggle") }
                .Concat(KeyGroups("Technology", "TechnologyKeyGroup", new[] { "NotAvailable", "Disabled", "Available", "Queued", "InProgress", "Researched" },
                    ("Tooltip", "AgeTooltip"), ("MainDisk", "AgePrimitiveSector"), ("OuterCircle", "AgePrimitiveSector"), ("MinimalImage", "AgePrimitiveImage"),
                    ("Key", "AgePrimitiveLabel")))
                .Concat(new[] { ("ExclusionLinkGroup", "AgeTransform+AgeTooltip"), ("ExclusionLinkArc1", "AgePrimitiveArc"),
                    ("ExclusionLinkArc2", "AgePrimitiveArc"), ("ExclusionLinkLine", "AgePrimitiveLineRadial"), ("ExclusionLinkKey", "AgePrimitiveLabel"),
                    ("CostReductionLinkGroup", "AgeTransform+AgeTooltip"), ("CostReductionLinkLine", "AgePrimitiveLineRectilinear"),
                    ("CostReductionLinkSpark", "AgePrimitiveImage"), ("CostReductionLinkKey", "AgePrimitiveLabel") })
                .Concat(KeyGroups("Deed", "DeedKeyGroup", new[] { "NotAvailable", "Disabled", "Available", "Researched" },
                    ("Tooltip", "AgeTooltip"), ("DeedBackground", "AgePrimitiveImage"), ("HighlightGroup", "AgeTransform"), ("MinimalImage", "AgePrimitiveImage"),
                    ("Key", "AgePrimitiveLabel"))).ToArray());
            // The technology wheel's quadrant and its icon, the tables' items.
            RegisterWindow("Gui/TechnologyStageItem", "TechnologyStageItem", ("TopArc", "AgePrimitiveArc"), ("BottomArc", "AgePrimitiveArc"),
                ("LockGroup", "AgeTransform+AgeModifierSet"), ("BottomShadow", "AgePrimitiveSector+AgeModifierSet"), ("Arcs", "AgePrimitiveArc+AgeModifierSet"), ("BottomLockedArc", "AgePrimitiveArc"),
                ("StageNameGroup", "AgeTransform"), ("StageTooltip", "AgeTooltip"), ("StageNameBackground", "AgePrimitiveSector"),
                ("StageNumber", "AgePrimitiveLabel+GuiValueObserverMultiplier"), ("StageFrameLeft", "AgePrimitiveLineRadial"), ("StageFrameRight", "AgePrimitiveLineRadial"),
                ("StageFrameTop", "AgePrimitiveArc"), ("StageNameHighlightTarget", "GuiHighlightShapeTarget"), ("BackgroundSector", "AgePrimitiveSector+AgeModifierSet"),
                ("GodCursorUnlock", "AgeControlButton"), ("HighlightSector", "AgePrimitiveSector"), ("UnlockProgressContainer", "AgeTransform"),
                ("TechnologyUnlocksContainer", "AgeTransform"), ("DeedItem", "DeedItem2+GuiValueObserverMultiplier"),
                ("DeedItem/MinimizedGroup", "AgeTransform+GuiValueObserverBlender"), ("DeedItem/DetailedGroup", "AgeTransform+GuiValueObserverBlender"),
                ("DeedItem/HighlightBackground", "AgeModifierSet+GuiValueObserverMultiplier"), ("DeedItem/Tooltip", "AgeTooltip"),
                ("DeedItem/GodButton", "AgeControlButton"));
            // A technology of the wheel, a link between two, an item of the research queue.
            RegisterWindow("Gui/TechnologyItem2", "TechnologyItem2+GuiValueObserverMultiplier+AgeModifierSet", ("MainDisk", "AgePrimitiveSector"), ("Hover", "AgePrimitiveSector"),
                ("MinimizedGroup", "AgeTransform+GuiValueObserverBlender"), ("DetailedGroup", "AgeTransform+GuiValueObserverBlender"), ("Toggle", "AgeControlToggle"), ("Tooltip", "AgeTooltip"),
                ("TitleGroup", "AgeTransform"), ("TitleLabel", "AgePrimitiveLabel"), ("FirstInQueueGroup", "AgeTransform"),
                ("PositionInQueueGroup", "AgeTransform"), ("PositionInQueueLabel", "AgePrimitiveLabel"), ("PulseCircle1", "AgePrimitiveArc+AgeModifierSet"),
                ("PulseCircle2", "AgePrimitiveArc+AgeModifierSet"), ("TechnologyImage", "AgePrimitiveImage"), ("MinimalTechnologyImage", "AgePrimitiveImage"),
                ("OuterCircle", "AgePrimitiveSector"), ("ProgressGauge", "AgePrimitiveSector"), ("AffinityGroup", "AgeTransform"),
                ("TopSuggestionGroup", "AgeTransform"), ("BottomSuggestionGroup", "AgeTransform"), ("BottomSuggestionTitle", "AgePrimitiveLabel"),
                ("BottomSuggestionTooltip", "AgeTooltip"), ("AffinityTooltip", "AgeTooltip"), ("AffinityIcon", "AgePrimitiveImage"),
                ("CostModifierGroup", "AgeTransform+AgeTooltip"), ("CostModifierReduced", "AgeTransform"), ("CostModifierIncreased", "AgeTransform"),
                ("TechnologyUnlocksContainer", "AgeTransform+AgeModifierSet"), ("TechnologyUnlockArcsContainer", "AgeTransform+AgeModifierSet"),
                ("TechnologyUnlocksHover", "AgeControlHoverArea+GuiValueObserverMultiplier"), ("BlinkingFrame", "AgeTransform"),
                ("HighlightTarget", "GuiHighlightShapeTarget"), ("TurnsGroup", "AgeTransform"), ("TurnsLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/TechnologyLinkItem2", "TechnologyLinkItem2", ("Line1", "AgePrimitiveLineRadial"), ("Line2", "AgePrimitiveLineRadial"),
                ("Arc1", "AgePrimitiveArc"), ("Arc2", "AgePrimitiveArc"), ("Spark", "TechnologyLinkSpark"));
            RegisterWindow("Gui/ResearchQueueItem", "ResearchQueueItem", ("DragArea", "AgeControlDragArea"), ("MainDisk", "AgePrimitiveSector"),
                ("Hover", "AgePrimitiveSector"), ("Button", "AgeControlButton"), ("Tooltip", "AgeTooltip"), ("FirstInQueueGroup", "AgeTransform"),
                ("TurnsGroup", "AgeTransform"), ("TurnsLabel", "AgePrimitiveLabel"), ("TechnologyImage", "AgePrimitiveImage"));
            RegisterWindow("Gui/TechnologyQuadrantItem", "TechnologyQuadrantItem", ("TechnologyStagePrefab", "Gui/TechnologyStageItem"), ("TechnologyStagesContainer", "AgeTransform"),
                ("TransparencyController", "GuiValueController"), ("DeedBackground", "AgeTransform+GuiValueObserverMultiplier"),
                ("BackgroundSector", "AgePrimitiveSector"), ("HighlightSector", "AgePrimitiveSector+GuiValueObserverMultiplier"),
                ("CenterBackgroundDesaturated", "AgePrimitiveSector"), ("CenterBackground", "AgePrimitiveSector"),
                ("CenterSelector", "AgePrimitiveSector+GuiValueObserverMultiplier"), ("QuadrantBackground", "AgePrimitiveLabel+GuiValueObserverMultiplier"),
                ("QuadrantTitle", "AgePrimitiveLabel+AgeTooltip"), ("RadialSeparator", "AgePrimitiveLineRadial"));
            RegisterWindow("Gui/TechnologyQuadrantIcon", "AgePrimitiveImage+AgeTooltip");
            RegisterWindow("Gui/TechnologyScreen", "TechnologyScreen+GuiPlayerEmpireChangeNotifier",
                ("ResearchStatusSidePanelPrefab", "Gui/ResearchStatusSidePanel"), ("ResearchKeySidePanelPrefab", "Gui/ResearchKeySidePanel"),
                ("MainContainer", "AgeTransform"), ("Viewport", "AgeTransform+GuiValueController+GuiValueObserverMultiplier+AgeModifierSet+AgeControlDragArea"),
                ("TechnologyQuadrantPrefab", "Gui/TechnologyQuadrantItem"), ("TechnologyQuadrantsContainer", "AgeTransform"), ("CenterWheel", "AgeTransform"),
                ("TechnologyQuadrantIconPrefab", "Gui/TechnologyQuadrantIcon"), ("QuadrantIconsContainer", "AgeTransform"),
                ("TechnologyItemPrefab", "Gui/TechnologyItem2"), ("TechnologiesContainer", "AgeTransform"), ("TechnologyLinkItemPrefab", "Gui/TechnologyLinkItem2"),
                ("TechnologyLinksContainer", "AgeTransform+GuiValueObserverBlender"), ("HighlightFrame", "AgeTransform"), ("StageHighlightTargetsGroup", "AgeTransform"),
                ("TechnologyLookupPanel", "TechnologyLookupPanel"), ("TechnologyLookupPanel/LookupTextField", "AgeControlTextField"),
                ("TechnologyLookupPanel/LookupTextField/Label", "AgePrimitiveLabel"), ("TechnologyLookupPanel/MatchesGroup", "AgeTransform"),
                ("TechnologyLookupPanel/MatchesCountField", "GuiValueField"));
            // The military screen: its fleets' table, ships' list, design list (an item a design) and overview, its manpower and play deck side
            // panels; the design window, whose edition panel lists the modules (an item a module) and the hull's slots (an item a slot).
            RegisterWindow("Gui/ShipDesignItem", "ShipDesignItem", ("SelectionToggle", "AgeControlToggle"), ("Icon", "AgePrimitiveImage"),
                ("RoleIcon", "AgePrimitiveImage+AgeTooltip"), ("Title", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"), ("HighlightTarget", "GuiHighlightShapeTarget"));
            RegisterWindow("Gui/ShipDesignResourceItem", "ShipDesignResourceItem", ("ResourceIcon", "AgePrimitiveImage"), ("StockLabel", "AgePrimitiveLabel"),
                ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/ShipDesignModuleItem", "ShipDesignModuleItem", ("Icon", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"),
                ("DragControl", "AgeControlDragArea"), ("HighlightTarget", "GuiHighlightShapeTarget"));
            RegisterWindow("Gui/ShipDesignEditionSlotItem", "ShipDesignEditionSlotItem", ("SlotTooltip", "AgeTooltip"), ("DragArea", "AgeControlDragArea"),
                ("UnequipedModuleGroup", "AgeTransform"), ("EquipedModuleGroup", "AgeTransform"), ("ModuleImage", "AgePrimitiveImage"),
                ("SlotPairingFlag", "AgeTransform"), ("SlotMultiplier2", "AgeTransform"), ("SlotMultiplier3", "AgeTransform"), ("SlotMultiplier4", "AgeTransform"),
                ("SlotCategoriesTable", "AgeTransform"), ("EquipedModuleButton", "AgeControlButton+AgeTooltip"), ("ValidTargetMarker", "AgeTransform"),
                ("JustSelectedMarker", "AgeTransform"), ("PositionMarker", "AgeTransform"), ("SpecialCostMarker", "AgeTransform"),
                ("SpecialCostImage", "AgePrimitiveImage"), ("DragDropHighlightBackground", "AgeTransform"));
            RegisterWindow("Gui/ShipDesignOverviewSlotItem", "ShipDesignOverviewSlotItem", ("SlotTooltip", "AgeTooltip"), ("SlotSector", "AgePrimitiveSector"));
            RegisterWindow("Gui/MilitaryManPowerSidePanel", "MilitaryManPowerSidePanel", ("ContentGroup", "AgeTransform"), ("ManPowerStockLabel", "AgePrimitiveLabel"),
                ("ManPowerRawGainLabel", "AgePrimitiveLabel"), ("ManPowerFleetSystemUpkeepLabel", "AgePrimitiveLabel"), ("ManPowerNetGainLabel", "AgePrimitiveLabel"),
                ("InfantryArc", "AgePrimitiveArc"), ("InfantryGroup", "AgeTransform"), ("InfantryTooltip", "AgeTooltip"),
                ("InfantryPowerValueLabel", "AgePrimitiveLabel"), ("InfantryCurve", "AgePrimitiveCurve"), ("TankArc", "AgePrimitiveArc"), ("TankGroup", "AgeTransform"),
                ("TankTooltip", "AgeTooltip"), ("TanksPowerValueLabel", "AgePrimitiveLabel"), ("TankCurve", "AgePrimitiveCurve"), ("PlaneGroup", "AgeTransform"),
                ("PlaneArc", "AgePrimitiveArc"), ("PlaneTooltip", "AgeTooltip"), ("PlanesPowerValueLabel", "AgePrimitiveLabel"), ("PlaneCurve", "AgePrimitiveCurve"),
                ("ManPowerTitleGroup", "AgeTransform"), ("GroundBattleUnitsGroup", "AgeTransform"), ("EnrollButton", "AgeControlButton+AgeTooltip"),
                ("EnrollTooltip", "AgeTooltip"));
            RegisterWindow("Gui/MilitaryPlayCardDeckSidePanel", "MilitaryPlayCardDeckSidePanel", ("ContentGroup", "AgeTransform"), ("Description", "AgePrimitiveLabel"),
                ("OpenDeckPanelButton", "AgeTransform+AgeTooltip"));
            RegisterWindow("Gui/ShipDesignEditionPanel", "ShipDesignEditionPanel+GuiPlayerEmpireChangeNotifier", ("ShipDesignSlotItemPrefab", "Gui/ShipDesignEditionSlotItem"),
                ("ShipDesignSlotItemsContainer", "AgeTransform"), ("ShipViewport", "AgeTransform+AgeControlDragArea"), ("ShipViewportTexture", "AgePrimitiveTexture"),
                ("TooltipAnchor", "AgeTransform"), ("SimpleStatsGroup", "AgeTransform"), ("HealthLabel", "AgePrimitiveLabel+AgeTooltip"), ("ManPowerLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("OffensivePowerLabel", "AgePrimitiveLabel+AgeTooltip"), ("DefensivePowerLabel", "AgePrimitiveLabel+AgeTooltip"), ("MovementPointsLabel", "AgePrimitiveLabel"),
                ("CommandPointsLabel", "AgePrimitiveLabel"), ("ShipDesignModulePrefab", "Gui/ShipDesignModuleItem"), ("TopLeftTable", "AgeTransform"),
                ("TopLeftTableMainContent", "AgeTransform"), ("CharacteristicsTable", "AgeTransform"), ("NameTextField", "AgeControlTextField"),
                ("NameTextField/Label", "AgePrimitiveLabel"), ("NameTextFieldReadOnlyModifier", "GuiReadOnlyModifier"), ("HullDropList", "AgeControlDropList"),
                ("HullDropList/CurrentItem", "AgeTransform"), ("HullDropList/PopupMenu", "AgeControlPopup"), ("HullDropList/PopupMenu/Table", "AgeTransform"),
                ("HullDropList/PopupMenu/ItemTemplate", "AgeTransform+AgeControlToggle"), ("HullDropListTooltip", "AgeTooltip"), ("HullLabel", "AgePrimitiveLabel"),
                ("HullLabelTooltip", "AgeTooltip"), ("SizeLabel", "AgePrimitiveLabel"), ("SizeLabelTooltip", "AgeTooltip"),
                ("SizeModuleMultiplierLabel", "AgePrimitiveLabel"), ("SizeModuleMultiplierLabelTooltip", "AgeTooltip"), ("RoleLabel", "AgePrimitiveLabel"),
                ("RoleLabelTooltip", "AgeTooltip"), ("BonusesGroup", "AgeTransform"), ("Bonus1Label", "AgePrimitiveLabel"), ("Bonus1LabelTooltip", "AgeTooltip"),
                ("Bonus2Label", "AgePrimitiveLabel"), ("Bonus2LabelTooltip", "AgeTooltip"), ("CostsTable", "AgeTransform"),
                ("ResourceItemPrefab", "Gui/ShipDesignResourceItem"), ("ResourceItemLargePrefab", "Gui/ShipDesignResourceItem"),
                ("ConstructionCostGroup", "AgeTransform"), ("ConstructionCostTitle", "AgePrimitiveLabel"), ("ConstructionCostMainGroup", "AgeTransform"),
                ("ConstructionCostStrategyGroup", "AgeTransform"), ("UpgradeCostGroup", "AgeTransform"), ("UpgradeCostTitle", "AgePrimitiveLabel+AgeTooltip"),
                ("UpgradeCostDust", "ShipDesignResourceItem"), ("UpgradeCostStrategyGroup", "AgeTransform"), ("UpkeepLabel", "AgePrimitiveLabel"),
                ("UpkeepTooltip", "AgeTooltip"), ("EmpireResourcesPanel", "ResourcesPanel"), ("EmpireResourcesPanel/ResourceItemsTable", "AgeTransform"),
                ("EmpireMoneyLabel", "AgePrimitiveLabel"), ("ArksVisualNoticeLabel", "AgePrimitiveLabel"), ("ModulesGroup", "AgeTransform"),
                ("ModuleCategoriesGroup", "GuiRadioGroup"), ("ModuleCategoriesGroup/TogglesTable", "AgeTransform"), ("ModulesScrollView", "AgeControlScrollView"),
                ("ModulesTable", "AgeTransform"), ("ShowObsoleteModulesToggle", "AgeControlToggle"), ("StatisticsTable", "AgeTransform"),
                ("OffensiveBalanceGauge", "RepartitionHorizontalGauge"), ("OffensiveBalanceGauge/LeftGauge", "AgeTransform"),
                ("OffensiveBalanceGauge/RightGauge", "AgeTransform"), ("DefensiveBalanceGauge", "RepartitionHorizontalGauge"),
                ("DefensiveBalanceGauge/LeftGauge", "AgeTransform"), ("DefensiveBalanceGauge/RightGauge", "AgeTransform"), ("RangeEfficienciesTable", "AgeTransform"),
                ("LongRangeEfficiencyLabel", "AgePrimitiveLabel"), ("MediumRangeEfficiencyLabel", "AgePrimitiveLabel"),
                ("ShortRangeEfficiencyLabel", "AgePrimitiveLabel"), ("ShowDetailedStatsToggle", "AgeControlToggle"), ("ShowDetailedStatsTitle", "AgePrimitiveLabel"),
                ("KineticPowerLabel", "AgePrimitiveLabel"), ("KineticPowerTooltip", "AgeTooltip"), ("MissilePowerLabel", "AgePrimitiveLabel"),
                ("MissilePowerTooltip", "AgeTooltip"), ("LaserPowerLabel", "AgePrimitiveLabel"), ("LaserPowerTooltip", "AgeTooltip"),
                ("BeamPowerLabel", "AgePrimitiveLabel"), ("BeamPowerTooltip", "AgeTooltip"), ("FighterCountLabel", "AgePrimitiveLabel"),
                ("BomberCountLabel", "AgePrimitiveLabel"), ("PlatingHealthBonusLabel", "AgePrimitiveLabel"), ("PlatingAbsorptionLabel", "AgePrimitiveLabel"),
                ("PlatingAbsorptionTooltip", "AgeTooltip"), ("ShieldCapacityLabel", "AgePrimitiveLabel"), ("ShieldAbsorptionLabel", "AgePrimitiveLabel"),
                ("ShieldAbsorptionTooltip", "AgeTooltip"), ("LongRangeDPSLabel", "AgePrimitiveLabel"), ("MediumRangeDPSLabel", "AgePrimitiveLabel"),
                ("ShortRangeDPSLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ShipDesignModalWindow", "ShipDesignModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"),
                ("ShipDesignEditionPanelPrefab", "Gui/ShipDesignEditionPanel"), ("TitleShipDesignName", "AgePrimitiveLabel"),
                ("AutoDesignButton", "AgeControlButton+AgeTooltip"), ("ResetDesignButton", "AgeControlButton+AgeTooltip"),
                ("ApplyDesignButton", "AgeControlButton+AgeTooltip"), ("CreateDesignButton", "AgeControlButton+AgeTooltip"),
                ("EditLatestDesignButton", "AgeControlButton+AgeTooltip"), ("ReadOnlyLabel", "AgePrimitiveLabel+AgeTooltip"), ("TooltipAnchor", "AgeTransform"));
            // The troop management window (the manpower side panel's upgrade button): a line a troop type, its share of the troops'
            // weight, its description and its upgrades (an item each, linked from one rank to the next), the upgrades' cost and the
            // empire's resources.
            RegisterWindow("Gui/GroundTroopRepartiter", "GroundTroopRepartiter", ("FilterGroup", "AgeTransform"), ("RatioGauge", "AgePrimitiveArc"),
                ("PositiveRatioGauge", "AgePrimitiveArc"), ("NegativeRatioGauge", "AgePrimitiveArc"), ("RatioLabel", "AgePrimitiveLabel"), ("CostLabel", "AgePrimitiveLabel"),
                ("PlusButton", "AgeControlButton"), ("MinusButton", "AgeControlButton"), ("LockToggle", "AgeControlToggle"), ("HintButton", "AgeControlButton+AgeTooltip"));
            RegisterWindow("Gui/GroundTroopDescription", "GroundTroopDescription", ("TypeMiniature", "AgePrimitiveImage"), ("TypeImage", "AgePrimitiveImage"),
                ("NameLabel", "AgePrimitiveLabel"), ("TroopStats", "PanelFeatureTroopStats"), ("TroopStats/HPLabel", "AgePrimitiveLabel"),
                ("TroopStats/DamageLabel", "AgePrimitiveLabel"), ("TroopStats/CostLabel", "AgePrimitiveLabel"), ("HintButton", "AgeControlButton+AgeTooltip"));
            RegisterWindow("Gui/GroundTroopUpgrade", "GroundTroopUpgrade+AgeTooltip", ("HeaderGroup", "AgeTransform"), ("ContentGroup", "AgeTransform"),
                ("UnlockedGroup", "AgeTransform"), ("RequirementGroup", "AgeTransform"), ("HeaderBackgroundModifier", "AgeModifierSet"),
                ("TechnologyGroup", "AgeTransform+AgeTooltip"), ("TechnologyName", "AgePrimitiveLabel"), ("ResourceItemPrefab", "Gui/ResourceItem"),
                ("CostGroup", "AgeTransform"), ("CostTable", "AgeTransform"), ("Toggle", "AgeControlToggle"), ("Effects", "PanelFeatureEffects"),
                ("Effects/TitleLabel", "AgePrimitiveLabel"), ("Effects/EffectMapper", "GuiEffectMapper"), ("Effects/EffectMapper/EffectLinePrefab", "Gui/EffectLine"),
                ("Effects/EffectMapper/EffectLinesTable", "AgeTransform"));
            RegisterWindow("Gui/GroundTroopUpgradeLink", "GroundTroopUpgradeLink", ("Line", "AgePrimitiveLine"));
            RegisterWindow("Gui/GroundTroopUpgradeList", "GroundTroopUpgradeList", ("GroundTroopUpgradePrefab", "Gui/GroundTroopUpgrade"), ("UpgradeGroup", "AgeTransform"),
                ("LinkPrefab", "Gui/GroundTroopUpgradeLink"), ("LinkGroup", "AgeTransform"));
            RegisterWindow("Gui/GroundTroopManagementModalWindow", "GroundTroopManagementModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("RepartiterPrefab", "Gui/GroundTroopRepartiter"), ("DescriptionPrefab", "Gui/GroundTroopDescription"),
                ("UpgradeListPrefab", "Gui/GroundTroopUpgradeList"), ("RepartitersTable", "AgeTransform"), ("DescriptionsTable", "AgeTransform"),
                ("UpgradeListsTable", "AgeTransform"), ("EmpireResources", "ResourcesPanel"), ("EmpireResources/ResourceItemsTable", "AgeTransform"),
                ("ResourceItemPrefab", "Gui/ResourceItem"), ("CostGroup", "AgeTransform"), ("CostTable", "AgeTransform"), ("ResetButton", "AgeControlButton"),
                ("ValidateButton", "AgeControlButton+AgeTooltip"));
            RegisterWindow("Gui/MilitaryScreen", "MilitaryScreen+GuiPlayerEmpireChangeNotifier", new[] { ("MilitaryManPowerSidePanelPrefab", "Gui/MilitaryManPowerSidePanel"),
                ("MilitaryPlayCardDeckSidePanelPrefab", "Gui/MilitaryPlayCardDeckSidePanel"), ("FleetsTable", "GuiTable"),
                ("FleetsTable/HeaderPrefab", "Gui/GuiTableHeader"), ("FleetsTable/LinePrefab", "Gui/GuiTableLine"), ("FleetsTable/HeadersTable", "AgeTransform"),
                ("FleetsTable/LinesTable", "AgeTransform"), ("FleetsTable/LinesScrollView", "AgeControlScrollView"), ("ShipsListPanel", "MilitaryShipsListPanel"),
                ("ShipsListPanel/FleetHeroPanel", "FleetHeroPanel"), ("ShipsListPanel/GarrisonPanelPrefab", "Gui/GarrisonPanel"),
                ("ShipsListPanel/GarrisonPanelsTable", "AgeTransform"), ("ShipsListPanel/GarrisonPanelsScrollView", "AgeControlScrollView"),
                ("ShipsListPanel/ActionBanner", "AgeTransform"), ("ShipsListPanel/SelectAllButton", "AgeControlButton+AgeTooltip"),
                ("ShipsListPanel/CreateButton", "AgeControlButton+AgeTooltip"), ("ShipsListPanel/RepairButton", "AgeControlButton+AgeTooltip"),
                ("ShipsListPanel/RetrofitButton", "AgeControlButton+AgeTooltip"), ("ShipsListPanel/ScrapButton", "AgeControlButton+AgeTooltip"),
                ("ShipsListPanel/SellButton", "AgeControlButton+AgeTooltip"), ("ShipsListPanel/OtherEmpireBanner", "AgeTransform"),
                ("ShipsListPanel/OtherEmpireContent", "AgePrimitiveLabel"), ("ShipDesignsPanel", "ShipDesignsListPanel"),
                ("ShipDesignsPanel/ShipDesignItemPrefab", "Gui/ShipDesignItem"), ("ShipDesignsPanel/ShipDesignScrollview", "AgeControlScrollView"),
                ("ShipDesignsPanel/ShipDesignItemsTable", "AgeTransform"), ("ShipDesignsPanel/CreateShipDesignButton", "AgeControlButton+AgeTooltip"),
                ("ShipDesignsPanel/EditShipDesignButton", "AgeControlButton+AgeTooltip"), ("ShipDesignsPanel/DeleteShipDesignButton", "AgeControlButton+AgeTooltip"),
                ("ShipDesignsPanel/AutoUpgradeShipDesignButton", "AgeControlButton+AgeTooltip"), ("ShipDesignsPanel/CreateShipCircle", "AgeTransform"),
                ("RenameFleetButton", "AgeControlButton+AgeTooltip"), ("RetrofitFleetButton", "AgeControlButton+AgeTooltip"),
                ("DisbandFleetButton", "AgeControlButton+AgeTooltip"), ("FleetButtonsGroup", "AgeTransform"), ("ShipButtonsGroup", "AgeTransform"),
                ("ShipDesignButtonsGroup", "AgeTransform") }.Concat(ShipDesignOverview("ShipDesignOverviewPanel")).ToArray());
            // The academy screen (the control banner's academy button): the empire's heroes, a card each with its navigation pill, and their
            // buttons; its academy and hero unlock side panels; the window where a hero's star system is chosen.
            (string, string)[] Tooltipped(params string[] names) => names.Select(name => (name, "AgeTransform+AgeTooltip")).ToArray();
            RegisterWindow("Gui/AcademyInfoSidePanel", "AcademyInfoSidePanel", new[] { ("ContentGroup", "AgeTransform"), ("Banner", "AgePrimitiveImage"),
                ("AcademyTitle", "AgePrimitiveLabel"), ("ProgressCircularGauge", "ProgressCircularGauge"), ("ProgressCircularGauge/BackgroundGauge", "AgePrimitiveSector"),
                ("ProgressCircularGauge/MainGauge", "AgePrimitiveSector"), ("LevelLabel", "AgePrimitiveLabel"), ("AcademyLocationValue", "AgePrimitiveLabel"),
                ("AcademyOwnerValue", "AgePrimitiveLabel"), ("AcademyHeroesCountTitle", "AgePrimitiveLabel"), ("AcademyLocationGroup", "AgeTransform"),
                ("AcademyOwnerGroup", "AgeTransform"), ("AcademyDestroyedLabel", "AgeTransform") }.Concat(Tooltipped("LocateSystemButton", "AcademyOwnerButton")).ToArray());
            // The hero unlock side panel's gauges, an item a gauge with a line for each of its classes.
            RegisterWindow("Gui/HeroUnlockGaugeLineItem", "HeroUnlockGaugeLineItem+AgeTooltip", ("Background", "AgePrimitiveImage"), ("ClassIcon", "AgePrimitiveImage"));
            RegisterWindow("Gui/HeroUnlockGaugeItem", "HeroUnlockGaugeItem", ("GaugeGroup", "AgeTransform"), ("OddsGroup", "AgeTransform"),
                ("HeroGenericImage", "AgePrimitiveImage"), ("PercentageLabel", "AgePrimitiveLabel"), ("GaugeStockPoints", "AgeTransform"), ("GaugeNetPoints", "AgeTransform"),
                ("ClassOddPrefab", "Gui/HeroUnlockGaugeLineItem"), ("ClassOddsTable", "AgeTransform"), ("Separator", "AgeTransform"), ("GaugeTooltip", "AgeTooltip"),
                ("MetaplotEndedLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/HeroUnlockSidePanel", "HeroUnlockSidePanel", ("ContentGroup", "AgeTransform"), ("HeroUnlockGaugesTable", "AgeTransform"),
                ("HeroUnlockGaugePrefab", "Gui/HeroUnlockGaugeItem"));
            RegisterWindow("Gui/AcademyHeroNavigationPill", "AcademyHeroNavigationPill", ("Toggle", "AgeControlToggle"));
            RegisterWindow("Gui/HeroDetailedCard", "HeroDetailedCard+AgeTooltip", HeroCard(""));
            RegisterWindow("Gui/SystemSelectionModalWindow", "SystemSelectionModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("GuiTable", "GuiTable"), ("GuiTable/HeaderPrefab", "Gui/GuiTableHeader"), ("GuiTable/LinePrefab", "Gui/GuiTableLine"),
                ("GuiTable/HeadersTable", "AgeTransform"), ("GuiTable/LinesTable", "AgeTransform"), ("GuiTable/LinesScrollView", "AgeControlScrollView"),
                ("ValidateButton", "AgeControlButton+AgeTooltip"));
            // The window where a hero's fleet is chosen (the academy's assign to fleet button), its table the empire's fleets.
            RegisterWindow("Gui/FleetSelectionModalWindow", "FleetSelectionModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("GuiTable", "GuiTable"),
                ("GuiTable/HeaderPrefab", "Gui/GuiTableHeader"), ("GuiTable/LinePrefab", "Gui/GuiTableLine"), ("GuiTable/HeadersTable", "AgeTransform"),
                ("GuiTable/LinesTable", "AgeTransform"), ("GuiTable/LinesScrollView", "AgeControlScrollView"), ("ValidateButton", "AgeControlButton"),
                ("ValidateTooltip", "AgeTooltip"));
            // The window where a star system's hero is chosen (the systems list's hero cell), a card an active hero.
            RegisterWindow("Gui/HeroSelectionModalWindow", "HeroSelectionModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("HeroesScrollview", "AgeControlScrollView"), ("HeroCardPrefab", "Gui/HeroDetailedCard"),
                ("HeroCardsTable", "AgeTransform"), ("ValidateButton", "AgeControlButton+AgeTooltip"), ("InspectButton", "AgeControlButton+AgeTooltip"));
            // The hero inspection window (the academy's inspect button): its overview (the hero's card, ship design and skill tree), its skill tree,
            // whose skills the player picks for the hero's skill points and applies, and its ship design. A skill tree is a prefab, its stages
            // one each (a ring) and their skills an item each: the skill tree's to pick, the overview's to show.
            RegisterWindow("Gui/HeroSkillTreeSkillItem", "HeroSkillTreeSkillItem", ("Background", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"),
                ("Toggle", "AgeControlToggle"), ("Icon", "AgePrimitiveImage"), ("OwnershipArc", "AgePrimitiveArc"), ("SelectionArc", "AgePrimitiveArc"),
                ("LevelArcContainer", "AgeTransform"));
            RegisterWindow("Gui/HeroSkillTreeOverviewSkillItem", "HeroSkillTreeSkillItemBase", ("Background", "AgePrimitiveImage"));
            foreach (string view in new[] { "", "Overview" })
            {
                RegisterWindow("Gui/HeroSkillTree" + view + "StageItem", "HeroSkillTreeStageItem", ("SkillTreeSkillsTable", "AgeTransform"),
                    ("SkillTreeSkillPrefab", "Gui/HeroSkillTree" + view + "SkillItem"), ("Border", "AgePrimitiveArc"));
                RegisterWindow("Gui/HeroSkillTree" + view + "Item", "HeroSkillTreeItem", ("SkillTreeStagesTable", "AgeTransform"),
                    ("SkillTreeStagePrefab", "Gui/HeroSkillTree" + view + "StageItem"), ("IconImage", "AgePrimitiveImage+AgeTooltip"), ("CoreSector", "AgePrimitiveSector"),
                    ("CoreBorder", "AgePrimitiveArc"), ("BackgroundSector", "AgePrimitiveSector+AgeModifierSet"), ("PointsGaugeStock", "AgePrimitiveLineRadial+AgeModifierSet"),
                    ("PointsGaugeBackground", "AgePrimitiveLineRadial+AgeModifierSet"), ("PointsGaugeExtremity", "AgePrimitiveArc+AgeModifierSet"));
                // The tree's gauge of points spent, and its background up to the last stage open, grow from one radius to another.
                foreach (var (gauge, className, radius) in new[] { ("BackgroundSector", "AgePrimitiveSector", "MaxRadius"), ("PointsGaugeStock", "AgePrimitiveLineRadial", "MaxRadius"),
                    ("PointsGaugeBackground", "AgePrimitiveLineRadial", "MinRadius"), ("PointsGaugeExtremity", "AgePrimitiveArc", "Radius") })
                    PartValues["Gui/HeroSkillTree" + view + "Item/" + gauge] = part => part.GetComponent<AgeModifierSet>().ModifierItems = new[] { Interpolation(className, radius) };
            }
            RegisterWindow("Gui/SkillTreeCompletionLine", "SkillTreeCompletionLine", ("PointsLabel", "AgePrimitiveLabel"), ("NameLabel", "AgePrimitiveLabel"),
                ("Stock", "AgePrimitiveImage"), ("Background", "AgeTransform"));
            RegisterWindow("Gui/HeroInspectionModalWindow", "HeroInspectionModalWindow+GuiPlayerEmpireChangeNotifier", new[] { ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("HubPanelsTable", "AgeTransform+AgeModifierSet"), ("OverviewPanel", "HeroOverviewPanel+AgeModifierSet"),
                ("OverviewPanel/HeroInspectionCard", "HeroDetailedCard") }.Concat(HeroCard("OverviewPanel/HeroInspectionCard/"))
                .Concat(ShipDesignOverview("OverviewPanel/ShipDesignOverviewPanel")).Concat(SkillTreePanel("OverviewPanel/SkillTreeOverviewPanel", "SkillTreeBasePanel", "Overview"))
                .Concat(SkillTreePanel("SkillTreeEditionPanel", "SkillTreeEditionPanel", "")).Concat(new[] { ("SkillTreeEditionPanel/StageLevelLabels", "AgePrimitiveLabel"),
                ("SkillTreeEditionPanel/SkillEffectsTable", "AgeTransform"), ("SkillTreeEditionPanel/TreeCompletionLinesTable", "AgeTransform"),
                ("SkillTreeEditionPanel/TreeCompletionLinePrefab", "Gui/SkillTreeCompletionLine"), ("SkillTreeEditionPanel/RequiredSkillLinesTable", "AgeTransform"),
                ("SkillTreeEditionPanel/StartingSkillItemsTable", "AgeTransform"), ("SkillTreeEditionPanel/TooltipAnchor", "AgeTransform"),
                ("SkillTreeEditionPanel/HeroMasteryPanel", "HeroMasteryPanel"), ("SkillTreeEditionPanel/HeroMasteryPanel/MasteryLinesContainer", "AgeTransform"),
                ("SkillTreeEditionPanel/AssignmentLabel", "AgePrimitiveLabel"), ("SkillTreeEditionPanel/AssignmentIcon", "AgePrimitiveImage"),
                ("ShipDesignPanelTitle", "AgePrimitiveLabel"), ("ShipDesignEditionPanelPrefab", "Gui/ShipDesignEditionPanel"), ("ShipDesignHolder", "GuiPanelHolder+AgeModifierSet"),
                ("ReadOnlyDescription", "AgePrimitiveLabel"), ("TooltipAnchor", "AgeTransform") }).Concat(new[] { "ApplyDesignButton", "ApplySkillsButton", "ApplyAllButton",
                "ResetDesignButton", "ResetSkillsButton", "AutoDesignButton", "BackToOverviewLeftButton", "BackToOverviewRightButton" }
                .Select(button => (button, "AgeControlButton+AgeTooltip"))).ToArray());
            RegisterWindow("Gui/AcademyScreen", "AcademyScreen+GuiPlayerEmpireChangeNotifier", new[] { ("AcademyInfoSidePanelPrefab", "Gui/AcademyInfoSidePanel"),
                ("HeroUnlockSidePanelPrefab", "Gui/HeroUnlockSidePanel"), ("HeroCardPrefab", "Gui/HeroDetailedCard"), ("HeroCardsTable", "AgeTransform+AgeModifierSet"),
                ("HeroCardsTableContainer", "AgeTransform"), ("HeroPillPrefab", "Gui/AcademyHeroNavigationPill"), ("HeroPillsTable", "AgeTransform"),
                ("HeroNavigationLeftButton", "AgeTransform"), ("HeroNavigationRightButton", "AgeTransform"), ("HeroNavigationIndexLabel", "AgePrimitiveLabel"),
                ("HeroButtonsGroup", "AgeTransform"), ("HeroHealButtonLabel", "AgePrimitiveLabel") }.Concat(Tooltipped("HeroHealButton", "HeroInspectButton",
                "HeroAssignFleetButton", "HeroAssignSystemButton", "HeroCreateFleetButton", "HeroUnassignButton", "HeroShowAssignmentLocationButton")).ToArray());
            // The academy discovered, and its offer of heroes, a card each, of which the player recruits one.
            RegisterWindow("Gui/AcademyDiscoveredNotificationWindow", "AcademyDiscoveredNotificationWindow", notificationParts);
            RegisterWindow("Gui/HeroRecruitmentNotificationWindow", "HeroRecruitmentNotificationWindow", notificationPartsWithoutDescription.Concat(new[] {
                ("HeroCardPrefab", "Gui/HeroDetailedCard"), ("HeroCardsTable", "AgeTransform"), ("ValidateButton", "AgeControlButton"),
                ("RecruitementCaption", "AgePrimitiveLabel") }).ToArray());
            // The economy screen (F3, the control banner's economy button): its economy tab (the luxuries' and strategics' stocks, an item a
            // resource, the recipes and the trading companies) and its marketplace tab (the salable resources, an item each, and the lots to buy,
            // a line each, with their sections' tab radios; the taxes, the exchange's transactions, the events and ads banners); its inflation
            // and trade overview side panels.
            RegisterWindow("Gui/ResourceItem", "ResourceItem+AgeTooltip", ("IconImage", "AgePrimitiveImage"), ("StockLabel", "AgePrimitiveLabel"),
                ("NetLabel", "AgePrimitiveLabel"), ("Button", "AgeControlButton"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/ResourceHeader", "AgePrimitiveImage+AgeTooltip");
            // A recipe slot's line (its ingredients' slots) in the recipes panel and the recipe creation window, and an ingredient's item in the window.
            RegisterWindow("Gui/IngredientSlot", "IngredientSlot", ("Tooltip", "AgeTooltip"), ("FilledGroup", "AgeTransform"), ("IngredientAmountLabel", "AgePrimitiveLabel"),
                ("EffectIcon", "AgePrimitiveImage"), ("EmptyGroup", "AgeTransform"), ("Button", "AgeControlButton"));
            RegisterWindow("Gui/RecipeLine", "RecipeLine", ("IngredientSlotPrefab", "Gui/IngredientSlot"), ("LineButton", "AgeControlButton"),
                ("RecipeTitleLabel", "AgePrimitiveLabel+AgeTooltip"), ("ClickToCreateRecipeTitleLabel", "AgePrimitiveLabel"), ("RecipeImage", "AgePrimitiveImage"),
                ("IngredientSlotsTable", "AgeTransform"), ("Tooltip", "AgeTooltip"), ("HighlightTarget", "GuiHighlightShapeTarget"));
            RegisterWindow("Gui/IngredientItem", "IngredientItem", ("IconImage", "AgePrimitiveImage"), ("StockLabel", "AgePrimitiveLabel"), ("Button", "AgeControlButton"),
                ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/TradableTransactionLine", "TradableTransactionLine", ("MessageLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/TradableHistoryCurve", "TradableHistoryCurve", ("Dot", "AgePrimitiveImage"), ("Polyline", "AgePrimitivePolyline"));
            RegisterWindow("Gui/TradableHistoryStep", "TradableHistoryStep", ("Label", "AgePrimitiveLabel"));
            RegisterWindow("Gui/MarketTabRadio", "MarketTabRadio", ("Label", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"), ("Toggle", "AgeControlToggle"));
            RegisterWindow("Gui/SalableItem", "SalableItem+AgeTooltip", ("IconImage", "AgePrimitiveImage"), ("StockLabel", "AgePrimitiveLabel"),
                ("SelectionToggle", "AgeControlToggle"));
            RegisterWindow("Gui/GuiTableLineBuyable", "GuiTableLineBuyable", ("CellsTable", "AgeTransform"), ("SelectionToggle", "AgeControlToggle"),
                ("DoubleClickButton", "AgeControlButton"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/InflationSidePanel", "InflationSidePanel", ("ContentGroup", "AgeTransform"), ("ContentLabel", "AgePrimitiveLabel"),
                ("CategoryIcon", "AgePrimitiveImage"));
            RegisterWindow("Gui/TradeOverviewSidePanel", "TradeOverviewSidePanel", ("ContentGroup", "AgeTransform"),
                ("NumberOfTradingCompaniesValue", "AgePrimitiveLabel"), ("NumberOfTradingCompanySubsidiariesValue", "AgePrimitiveLabel"),
                ("NumberOfExternalTradingCompanySubsidiariesValue", "AgePrimitiveLabel"), ("ContentTable", "AgeTransform"),
                ("HeadquarterLocationsTable", "AgeTransform"), ("BranchLocationsTable", "AgeTransform"), ("ExternalBranchLocationsTable", "AgeTransform"));
            (string, string)[] TradableItems(string panel) => new[] { (panel + "/MarketTabRadioPrefab", "Gui/MarketTabRadio"),
                (panel + "/MarketTabRadiosGroup", "GuiRadioGroup"), (panel + "/MarketTabRadiosGroup/TogglesTable", "AgeTransform"),
                (panel + "/MarketTabRadiosTable", "AgeTransform"), (panel + "/QuantityGroup", "AgeTransform"), (panel + "/UnitPriceLabel", "AgePrimitiveLabel"),
                (panel + "/TotalPriceLabel", "AgePrimitiveLabel"), (panel + "/TradeButton", "AgeControlButton+AgeTooltip"),
                (panel + "/QuantityTextField", "AgeControlTextField+AgeTooltip"), (panel + "/QuantityTextField/Label", "AgePrimitiveLabel"),
                (panel + "/QuantityMinusButton", "AgeControlButton"), (panel + "/QuantityPlusButton", "AgeControlButton") };
            RegisterWindow("Gui/EconomyScreen", "EconomyScreen+GuiPlayerEmpireChangeNotifier", new[] { ("InflationSidePanelPrefab", "Gui/InflationSidePanel"),
                ("TradeOverviewSidePanelPrefab", "Gui/TradeOverviewSidePanel"), ("TabsToggleGroup", "GuiRadioGroup"),
                ("TabsToggleGroup/TogglesTable", "AgeTransform"), ("ToggleEconomy", "AgeControlToggle"), ("MarketplaceTabToggle", "AgeTransform+AgeControlToggle+AgeTooltip"),
                ("EconomyPanel", "EconomyPanel+GuiPlayerEmpireChangeNotifier"), ("EconomyPanel/ResourceHeaderPrefab", "Gui/ResourceHeader"),
                ("EconomyPanel/LuxuryResourcesHeaderTable", "AgeTransform"), ("EconomyPanel/StrategicResourcesHeaderTable", "AgeTransform"),
                ("EconomyPanel/LuxuriesPanel", "ResourcesPanel"), ("EconomyPanel/LuxuriesPanel/ResourceItemPrefab", "Gui/ResourceItem"),
                ("EconomyPanel/LuxuriesPanel/ResourceItemsTable", "AgeTransform"), ("EconomyPanel/StrategicsGroup", "AgeTransform"),
                ("EconomyPanel/StrategicsPanel", "ResourcesPanel"), ("EconomyPanel/StrategicsPanel/ResourceItemPrefab", "Gui/ResourceItem"),
                ("EconomyPanel/StrategicsPanel/ResourceItemsTable", "AgeTransform"), ("EconomyPanel/RecipesPanel", "RecipesPanel"),
                ("EconomyPanel/RecipesPanel/RecipeLinePrefab", "Gui/RecipeLine"),
                ("EconomyPanel/RecipesPanel/RecipeLinesTable", "AgeTransform"), ("EconomyPanel/RecipesPanel/NoAvailableRecipeLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("EconomyPanel/TradeCompaniesPanel", "TradeCompaniesPanel"), ("EconomyPanel/TradeCompaniesPanel/TradeCompanyLinesTablesTable", "AgeTransform"),
                ("EconomyPanel/TradeCompaniesPanel/TradeCompanyLinesTable", "AgeTransform"),
                ("EconomyPanel/TradeCompaniesPanel/UnusedTradeCompanyLinesTable", "AgeTransform"),
                ("EconomyPanel/TradeCompaniesPanel/LockedTradeCompanyLinesTable", "AgeTransform"),
                ("EconomyPanel/TradeCompaniesPanel/NoTradeCompaniesLabel", "AgePrimitiveLabel+AgeTooltip"), ("EconomyPanel/MarketUpdateGroup", "AgeTransform"),
                ("MarketplacePanel", "MarketplacePanel+GuiPlayerEmpireChangeNotifier"), ("MarketplacePanel/SalableItemsPanel", "MarketplaceSalableItemsPanel") }
                .Concat(TradableItems("MarketplacePanel/SalableItemsPanel")).Concat(new[] {
                ("MarketplacePanel/SalableItemsPanel/SalableItemPrefab", "Gui/SalableItem"),
                ("MarketplacePanel/SalableItemsPanel/SalableItemsTable", "AgeTransform"), ("MarketplacePanel/SalableItemsPanel/BottomGroup", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel", "MarketplaceBuyableItemsPanel") })
                .Concat(TradableItems("MarketplacePanel/BuyableItemsPanel")).Concat(new[] {
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel", "TradableHistoryCurvesPanel"),
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel/TradableHistoryCurvePrefab", "Gui/TradableHistoryCurve"),
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel/TradableHistoryStepXPrefab", "Gui/TradableHistoryStep"),
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel/TradableHistoryStepYPrefab", "Gui/TradableHistoryStep"),
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel/TradableHistoryCurvesContainer", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel/NoDataAvailableGroup", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel/TradableHistoryStepXTable", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/TradableHistoryCurvesPanel/TradableHistoryStepYTable", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/SelectedBuyableNameGroup", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/SelectedBuyableNameLabel", "AgePrimitiveLabel"),
                ("MarketplacePanel/BuyableItemsPanel/BuyableItemsGuiTable", "GuiTable"),
                ("MarketplacePanel/BuyableItemsPanel/BuyableItemsGuiTable/HeaderPrefab", "Gui/GuiTableHeader"),
                ("MarketplacePanel/BuyableItemsPanel/BuyableItemsGuiTable/LinePrefab", "Gui/GuiTableLineBuyable"),
                ("MarketplacePanel/BuyableItemsPanel/BuyableItemsGuiTable/HeadersTable", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/BuyableItemsGuiTable/LinesTable", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/BuyableItemsGuiTable/LinesScrollView", "AgeControlScrollView"),
                ("MarketplacePanel/BuyableItemsPanel/BuyableItemsGuiTable/LinesScrollView/virtualArea", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/TotalDustPriceLabel", "AgePrimitiveLabel"),
                ("MarketplacePanel/BuyableItemsPanel/DustTradeButton", "AgeControlButton+AgeTooltip"),
                ("MarketplacePanel/BuyableItemsPanel/TotalEmpirePointPriceLabel", "AgePrimitiveLabel"),
                ("MarketplacePanel/BuyableItemsPanel/EmpirePointTradeButton", "AgeControlButton+AgeTooltip"),
                ("MarketplacePanel/BuyableItemsPanel/ShipSpawnPointButtonGroup", "AgeTransform"),
                ("MarketplacePanel/BuyableItemsPanel/ShipSpawnPointButtonLabel", "AgePrimitiveLabel"),
                ("MarketplacePanel/TaxesPanel", "MarketplaceTaxesPanel"), ("MarketplacePanel/TaxesPanel/NotOwnedGroup", "AgeTransform"),
                ("MarketplacePanel/TaxesPanel/NotOwnedOwnerNameLabel", "AgePrimitiveLabel"), ("MarketplacePanel/TaxesPanel/NotOwnedLocationLabel", "AgePrimitiveLabel"),
                ("MarketplacePanel/TaxesPanel/NotOwnedLocationButton", "AgeTransform+AgeTooltip"), ("MarketplacePanel/TaxesPanel/NotOwnedTaxRateLabel", "AgePrimitiveLabel"),
                ("MarketplacePanel/TaxesPanel/NotOwnedTaxRateTooltip", "AgeTooltip"), ("MarketplacePanel/TaxesPanel/OwnedGroup", "AgeTransform"),
                ("MarketplacePanel/TaxesPanel/OwnedLocationLabel", "AgePrimitiveLabel"), ("MarketplacePanel/TaxesPanel/OwnedLocationButton", "AgeTransform+AgeTooltip"),
                ("MarketplacePanel/TaxesPanel/OwnedTaxRateTooltip", "AgeTooltip"), ("MarketplacePanel/TaxesPanel/TaxRateTextField", "AgeControlTextField"),
                ("MarketplacePanel/TaxesPanel/TaxRateTextField/Label", "AgePrimitiveLabel"),
                ("MarketplacePanel/TaxesPanel/ApplyTaxRateButtonLabel", "AgePrimitiveLabel"), ("MarketplacePanel/TaxesPanel/ApplyTaxRateButton", "AgeTransform+AgeTooltip"),
                ("MarketplacePanel/TaxesPanel/IncreaseTaxRateButton", "AgeControlButton"), ("MarketplacePanel/TaxesPanel/DecreaseTaxRateButton", "AgeControlButton"),
                ("MarketplacePanel/ExchangeInformationsPanel", "MarketplaceExchangeInformationsPanel"),
                ("MarketplacePanel/ExchangeInformationsPanel/TradableTransactionline", "Gui/TradableTransactionLine"),
                ("MarketplacePanel/ExchangeInformationsPanel/TradableTransactionsTable", "AgeTransform"),
                ("MarketplacePanel/ExchangeInformationsPanel/TradableTransactionsScrollView", "AgeControlScrollView"),
                ("MarketplacePanel/ExchangeInformationsPanel/NotOwnerLabel", "AgePrimitiveLabel"), ("MarketplacePanel/AdsBanner", "MarketplaceAdBanner"),
                ("MarketplacePanel/AdsBanner/TravelatorParent", "AgeTransform"), ("MarketplacePanel/EventsBanner", "MarketplaceEventsBanner"),
                ("MarketplacePanel/EventsBanner/TravelatorParent", "AgeTransform") }).ToArray());
            // The recipe creation window (a free slot's line in the economy screen's recipes panel): the ingredients' headers and items, the
            // recipe's line, its effects and special effects, its reset and create buttons.
            RegisterWindow("Gui/RecipeCreationModalWindow", "RecipeCreationModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("IngredientHeaderPrefab", "Gui/ResourceHeader"),
                ("IngredientHeaderLuxuriesTable", "AgeTransform"), ("IngredientHeaderStrategicsTable", "AgeTransform"), ("IngredientItemPrefab", "Gui/IngredientItem"),
                ("RecipeLinePrefab", "Gui/RecipeLine"), ("ContentTable", "AgeTransform"), ("AvailableIngredientsLuxuriesGroup", "AgeTransform"),
                ("AvailableIngredientsStrategicsGroup", "AgeTransform"), ("RecipeContentGroup", "AgeTransform"), ("IngredientItemsLuxuriesTable", "AgeTransform"),
                ("IngredientItemsStrategicsTable", "AgeTransform"), ("RecipeContainer", "AgeTransform"), ("RecipeEffectMapper", "GuiEffectMapper"),
                ("RecipeEffectMapper/EffectLinePrefab", "Gui/EffectLine"), ("RecipeEffectMapper/EffectLinesTable", "AgeTransform"), ("RecipeSpecialEffectPanel", "GuiPanel"),
                ("RecipeSpecialEffectMapper", "GuiEffectMapper"), ("RecipeSpecialEffectMapper/EffectLinePrefab", "Gui/EffectLine"),
                ("RecipeSpecialEffectMapper/EffectLinesTable", "AgeTransform"), ("ResetRecipeButton", "AgeControlButton"), ("CreateRecipeButton", "AgeControlButton+AgeTooltip"));
            // The senate screen (the control banner's senate button): its assembly (a support line a politics, the pie chart), its
            // senators (a card each), its active laws (a card a slot, the vote button that opens the laws window), the population census;
            // its government, next election and support history side panels. The laws window: its filters, a card a law, the selected
            // law's details and its vote and abrogate buttons.
            RegisterWindow("Gui/EffectLine", "AgePrimitiveLabel");
            RegisterWindow("Gui/PoliticalSupportLine", "PoliticalSupportLine", ("TitleLabel", "AgePrimitiveLabel"), ("SupportLabel", "AgePrimitiveLabel"),
                ("HoverArea", "AgeControlButton"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/SenatorCard", "SenatorCard", new[] { ("MainGroup", "AgeTransform"), ("NoSkillsLabel", "AgePrimitiveLabel"),
                ("NoMatchingHeroLabel", "AgePrimitiveLabel"), ("SenatorSkillsTable", "AgeTransform"), ("HoverArea", "AgeControlHoverArea"), ("LockedGroup", "AgeTransform"),
                ("LockIcon", "AgePrimitiveImage"), ("EmptyGroup", "AgeTransform"), ("EmptyIcon", "AgePrimitiveImage"), ("HighlightTarget", "GuiHighlightShapeTarget") }
                .Concat(SenatorBaseCardParts).Append(("ExperienceMarkersGroup", "AgeTransform")).ToArray());
            RegisterWindow("Gui/LawCard", "LawCard", ("Toggle", "AgeControlToggle"), ("DoubleClickButton", "AgeControlButton"), ("IconGroup", "AgeTransform"),
                ("LawIcon", "AgePrimitiveImage"), ("TitleGroup", "AgeTransform"), ("LawShortTitle", "AgePrimitiveLabel"), ("UnsupportedForeground", "AgeTransform"),
                ("BannerGroup", "AgeTransform"), ("PoliticsIcon", "AgePrimitiveImage"), ("ForcedLawFrame", "AgeTransform"), ("ForcedLawIcon", "AgePrimitiveImage+AgeTooltip"),
                ("Tooltip", "AgeTooltip"), ("ActiveSymbol", "AgeTransform"), ("ContextualAlertIcon", "AgeTransform"), ("HighlightTarget", "GuiHighlightShapeTarget"));
            RegisterWindow("Gui/PopulationCensusArc", "PopulationCensusArc", ("Arc", "AgePrimitiveArc"), ("LabelsContainer", "AgeTransform"),
                ("AffinityLabel", "AgePrimitiveLabel"), ("CountLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"), ("MultiLine", "Horizontal4MultiLine"),
                ("Point", "AgeTransform"), ("SubInfosTable", "AgeTransform"), ("CollectionTable", "AgeTransform"), ("PopulationBoostLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/ElectionActionToggle", "ElectionActionToggle", ("Toggle", "AgeControlToggle"), ("TitleLabel", "AgePrimitiveLabel"),
                ("CostLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            // A government's item (its parts) in the government window, as the window's active one and as a table item.
            var governmentItemParts = new[] { ("Toggle", "AgeControlToggle"), ("ContentTable", "AgeTransform"), ("TitleLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("GovernmentImage", "AgePrimitiveImage+AgeTooltip"), ("HappinessValue", "AgePrimitiveLabel"), ("CostValue", "AgePrimitiveLabel"),
                ("PanelFeatureEffects", "PanelFeatureEffects"), ("PanelFeatureEffects/TitleLabel", "AgePrimitiveLabel"), ("PanelFeatureEffects/EffectMapper", "GuiEffectMapper"),
                ("PanelFeatureEffects/EffectMapper/EffectLinePrefab", "Gui/EffectLine"), ("PanelFeatureEffects/EffectMapper/EffectLinesTable", "AgeTransform"),
                ("ElectionActionsNoneLabel", "AgePrimitiveLabel"), ("ElectionActionsTable", "AgeTransform"), ("ElectionActionPrefab", "Gui/ElectionActionToggle") };
            RegisterWindow("Gui/GovernmentItem", "GovernmentItem", governmentItemParts);
            // The government window: the happiness label's tooltip is its parent's (the window's).
            RegisterWindow("Gui/GovernmentModalWindow", "GovernmentModalWindow+GuiPlayerEmpireChangeNotifier+AgeTooltip", new[] { ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("ActiveGovernmentItem", "GovernmentItem") }.Concat(governmentItemParts.Select(part => ("ActiveGovernmentItem/" + part.Item1, part.Item2)))
                .Concat(new[] { ("AvailableGovernmentsTable", "AgeTransform"), ("ActiveGovernmentTitle", "AgeTransform"), ("NextGovernmentTitle", "AgeTransform"),
                ("GovernmentSelectionGroup", "AgeTransform"), ("AnarchyTitleLabel", "AgePrimitiveLabel"), ("ValidateButton", "AgeTransform+AgeTooltip"),
                ("ValidateControlButton", "AgeControlButton"), ("ValidateTitle", "AgePrimitiveLabel"), ("AnarchyDurationGroup", "AgeTransform"),
                ("AnarchyDurationTitle", "AgePrimitiveLabel"), ("AnarchyDurationValue", "AgePrimitiveLabel"), ("EmpireMoneyLabel", "AgePrimitiveLabel"),
                ("EmpirePointLabel", "AgePrimitiveLabel"), ("EmpireHappinessLabel", "AgePrimitiveLabel"), ("GovernmentItemPrefab", "Gui/GovernmentItem") }).ToArray());
            RegisterWindow("Gui/SupportHistoryCurve", "Cyrotor.Unity.Framework.SupportHistoryCurve", ("PoliticsGroup", "AgeTransform"), ("PoliticsImage", "AgePrimitiveImage"),
                ("PoliticsTooltip", "AgeTooltip"), ("Polyline", "AgePrimitivePolyline"));
            RegisterWindow("Gui/GovernmentTypeSidePanel", "GovernmentTypeSidePanel", ("ContentGroup", "AgeTransform"), ("GovernmentTypeImage", "AgePrimitiveImage+AgeTooltip"),
                ("GovernmentTypeLabel", "AgePrimitiveLabel+AgeTooltip"), ("GovernmentTypeTooltip", "AgeTooltip"), ("PanelFeatureEffects", "PanelFeatureEffects"),
                ("PanelFeatureEffects/TitleLabel", "AgePrimitiveLabel"), ("PanelFeatureEffects/EffectMapper", "GuiEffectMapper"),
                ("PanelFeatureEffects/EffectMapper/EffectLinePrefab", "Gui/EffectLine"), ("PanelFeatureEffects/EffectMapper/EffectLinesTable", "AgeTransform"),
                ("GovernmentChangeButton", "AgeControlButton+AgeTooltip"));
            RegisterWindow("Gui/NextElectionSidePanel", "NextElectionSidePanel", ("ContentGroup", "AgeTransform"), ("TurnsBeforeNextElectionLabel", "AgePrimitiveLabel"),
                ("ElectionActionsGroup", "AgeTransform"), ("ElectionActionsNoneLabel", "AgePrimitiveLabel"), ("ElectionActionsTable", "AgeTransform"),
                ("ElectionActionPrefab", "Gui/ElectionActionToggle"), ("SurveyButton", "AgeTransform+AgeTooltip"), ("SurveyLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/SupportHistorySidePanel", "SupportHistorySidePanel", ("ContentGroup", "AgeTransform"), ("SupportHistoryContainer", "AgeTransform"),
                ("SupportHistoryPrefab", "Gui/SupportHistoryCurve"), ("InsufficientDataLabel", "AgePrimitiveLabel"), ("InsufficientDataImage", "AgePrimitiveImage"));
            RegisterWindow("Gui/SenateScreen", "SenateScreen+GuiPlayerEmpireChangeNotifier", ("GovernmentTypeSidePanelPrefab", "Gui/GovernmentTypeSidePanel"),
                ("NextElectionSidePanelPrefab", "Gui/NextElectionSidePanel"), ("SupportHistorySidePanelPrefab", "Gui/SupportHistorySidePanel"),
                ("PoliticalAssemblyPanel", "PoliticalAssemblyPanel"), ("PoliticalAssemblyPanel/PoliticalSupportLinePrefab", "Gui/PoliticalSupportLine"),
                ("PoliticalAssemblyPanel/PoliticalSupportLinesTable", "AgeTransform"), ("PoliticalAssemblyPanel/PoliticalSupportLinesScrollView", "AgeControlScrollView"),
                ("PoliticalAssemblyPanel/PoliticalSupportPieChart", "PieChart+AgePrimitiveViewport"), ("PoliticalAssemblyPanel/PoliticalSupportPieChart/PieChart3D", "Senate3DPieChart"),
                ("PoliticalAssemblyPanel/PieChartTooltip", "AgeTooltip"), ("PoliticalAssemblyPanel/TotalRepresentativesCount", "AgePrimitiveLabel"),
                ("PoliticalAssemblyPanel/TooltipAnchor", "AgeTransform"), ("PoliticalAssemblyPanel/HighlightContainer", "AgeTransform"),
                ("SenatorsPanel", "SenatorsPanel"), ("SenatorsPanel/SenatorCardPrefab", "Gui/SenatorCard"), ("SenatorsPanel/SenatorCardsTable", "AgeTransform"),
                ("SenatorsPanel/HighlightContainer", "AgeTransform"), ("ActiveLawsPanel", "ActiveLawsPanel"), ("ActiveLawsPanel/LawCardPrefab", "Gui/LawCard"),
                ("ActiveLawsPanel/LawCardsTable", "AgeTransform"), ("ActiveLawsPanel/HighlightContainer", "AgeTransform"),
                ("ActiveLawsPanel/AbrogateButton", "AgeControlButton+AgeTooltip"), ("ActiveLawsPanel/VoteLawsButton", "AgeControlButton+AgeTooltip"),
                ("ActiveLawsPanel/LawUpkeepLabel", "AgePrimitiveLabel"), ("PopulationCensusPanel", "PopulationCensusPanel"),
                ("PopulationCensusPanel/PopulationCensusArcPrefab", "Gui/PopulationCensusArc"), ("PopulationCensusPanel/PopulationCensusArcsContainer", "AgeTransform"),
                ("PopulationCensusPanel/TotalCountLabel", "AgePrimitiveLabel"), ("PopulationCensusPanel/PopulationDetailsButton", "AgeControlButton"),
                ("PopulationCensusPanel/GeneManagementButton", "AgeControlButton"), ("PopulationCensusPanel/HighlightContainer", "AgeTransform"));
            // The population window (the population census panel's details button): a filter a population, with its boost button, its
            // details (effects, political opinion, assimilation, traits) and the politics' wheel, a sector and a label a politics.
            RegisterWindow("Gui/PopulationAffinityFilter", "PopulationAffinityFilter", ("Toggle", "AgeControlToggle"), ("AffinityLabel", "AgePrimitiveLabel"),
                ("MajorIcon", "AgeTransform"), ("ReadyForAssimilationIcon", "AgeTransform"), ("PopulationGroup", "AgeTransform"), ("PopulationCountLabel", "AgePrimitiveLabel"),
                ("AssimilatedGroup", "AgeTransform"), ("AssimilableHighlightTarget", "GuiHighlightShapeTarget"), ("PopulationBoostButton", "AgeTransform+AgeTooltip"),
                ("PopulationBoostLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/PoliticsIconAndLabel", "PoliticsIconAndLabel", ("Icon", "AgePrimitiveImage"), ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"),
                ("HighlightFrame", "AgeTransform"), ("HoverArea", "AgeControlHoverArea"));
            RegisterWindow("Gui/PoliticsImpactDisk", "PoliticsImpactDisk", ("PoliticsLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/PoliticsFilterSector", "PoliticsFilterSector", ("Sector", "AgePrimitiveSector"), ("HighlightSector", "AgePrimitiveSector"),
                ("BasePoliticsDisk", "PoliticsImpactDisk"), ("BasePoliticsDisk/PoliticsLabel", "AgePrimitiveLabel"), ("ImpactArrow", "AgeTransform"),
                ("PoliticsImpactContainer", "AgeTransform"), ("PoliticsImpactDiskPrefab", "Gui/PoliticsImpactDisk"), ("Tooltip", "AgeTooltip"), ("HoverArea", "AgeControlDragAreaRadial"));
            RegisterWindow("Gui/PsychoTraitItem", "PsychoTraitItem+AgeModifierSet", ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/PopulationModalWindow", "PopulationModalWindow+GuiPlayerEmpireChangeNotifier", new[] { ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("PopulationAffinityFilterPrefab", "Gui/PopulationAffinityFilter"), ("PopulationAffinityFiltersTable", "AgeTransform"),
                ("AffinityPortrait", "AgePrimitiveImage"), ("AffinityTitle", "AgePrimitiveLabel"), ("EffectsAndPersonalityGroup", "AgeTransform"),
                ("AffinityDescription", "AgePrimitiveLabel+AgeModifierTypewriter"), ("EffectsOnPlanet", "PanelFeatureEffects"), ("EffectsOnPlanet/TitleLabel", "AgePrimitiveLabel"),
                ("EffectsOnPlanet/EffectMapper", "GuiEffectMapper"), ("EffectsOnPlanet/EffectMapper/EffectLinePrefab", "Gui/EffectLine"),
                ("EffectsOnPlanet/EffectMapper/EffectLinesTable", "AgeTransform"), ("PoliticalOpinion", "PanelFeaturePoliticalOpinion"),
                ("PoliticalOpinion/PoliticalOpinionTable", "AgeTransform"), ("PoliticalOpinion/PoliticalOpinionPrefab", "Gui/PoliticalOpinionLine"),
                ("PoliticalOpinion/TitleLabel", "AgeTransform"), ("CollectionEffectsItem", "Gui/EffectLine"), ("CollectionEffectsTable", "AgeTransform"),
                ("AssimilationGroup", "AgeTransform"), ("AssimilationEffectsSW", "AgeControlScrollView"), ("AssimilationEffects", "PanelFeatureAssimilationEffects"),
                ("AssimilationEffects/TitleLabel", "AgePrimitiveLabel"), ("AssimilationEffects/EffectMapper", "GuiEffectMapper"),
                ("AssimilationEffects/EffectMapper/EffectLinePrefab", "Gui/EffectLine"), ("AssimilationEffects/EffectMapper/EffectLinesTable", "AgeTransform"),
                ("AssimilateButton", "AgeControlButton+AgeTooltip"), ("PopulationThresholdsTable", "AgeTransform"), ("PsychoTraitItemPrefab", "Gui/PsychoTraitItem"),
                ("PsychoTraitItemsTable", "AgeTransform"), ("PoliticsIconAndLabelPrefab", "Gui/PoliticsIconAndLabel"), ("PoliticsLabelsTable", "AgeTransform"),
                ("PoliticsFilterSectorPrefab", "Gui/PoliticsFilterSector"), ("PoliticsFiltersContainer", "AgeTransform"), ("InnerCircle", "AgePrimitiveArc"),
                ("MediumCircle", "AgePrimitiveArc"), ("OuterCircle", "AgePrimitiveArc") });
            RegisterWindow("Gui/LawFilter", "LawFilter", ("Toggle", "AgeControlToggle"), ("TitleLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/LawsManagementModalWindow", "LawsManagementModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("LawFilterPrefab", "Gui/LawFilter"), ("LawCardPrefab", "Gui/LawCard"), ("LawFiltersRadioGroup", "GuiRadioGroup"),
                ("LawFiltersRadioGroup/TogglesTable", "AgeTransform"), ("LawFiltersTable", "AgeTransform"), ("LawCardsTable", "AgeTransform"),
                ("VotedLawSlotsLabel", "AgePrimitiveLabel+AgeTooltip"), ("CurrentPrestigeLabel", "AgePrimitiveLabel"), ("LawTitle", "AgePrimitiveLabel"),
                ("LawShortTitle", "AgePrimitiveLabel"), ("LawIcon", "AgePrimitiveImage"), ("PoliticsIcon", "AgePrimitiveImage"), ("LawDescription", "AgePrimitiveLabel"),
                ("LawDetails", "AgeTransform"), ("VoteButton", "AgeControlButton+AgeTooltip"), ("AbrogateButton", "AgeControlButton+AgeTooltip"),
                ("VoteButtonTooltip", "AgeTooltip"), ("PanelFeatureEffects", "PanelFeatureEffects"), ("PanelFeatureEffects/TitleLabel", "AgePrimitiveLabel"),
                ("PanelFeatureEffects/EffectMapper", "GuiEffectMapper"), ("PanelFeatureEffects/EffectMapper/EffectLinePrefab", "Gui/EffectLine"),
                ("PanelFeatureEffects/EffectMapper/EffectLinesTable", "AgeTransform"), ("PanelFeatureLawUpkeep", "PanelFeatureLawUpkeep"),
                ("PanelFeatureLawUpkeep/TitleLabel", "AgePrimitiveLabel"), ("PanelFeatureLawUpkeep/EffectMapper", "GuiEffectMapper"),
                ("PanelFeatureLawUpkeep/EffectMapper/EffectLinePrefab", "Gui/EffectLine"), ("PanelFeatureLawUpkeep/EffectMapper/EffectLinesTable", "AgeTransform"),
                ("PanelFeatureLawUpkeep/NoUpkeepLabel", "AgePrimitiveLabel"), ("TotalUpkeepLabel", "AgePrimitiveLabel"),
                ("PanelFeatureExperience", "PanelFeaturePoliticsExperiencePrerequisite"), ("PanelFeatureExperience/ExperienceMarkersGroup", "AgeTransform"),
                ("PanelFeatureExperience/PoliticsCurrentExperienceMarker", "AgeTransform"), ("PanelFeatureExperience/PoliticsExperienceGauge", "AgeTransform"),
                ("PanelFeatureExperience/PoliticsExperienceValue", "AgePrimitiveLabel"));
            // The diplomacy screen (the control banner's diplomacy button): a sector of the ring an other major empire (its gauges, its
            // tributes), a band a relation state, a leader card an empire, the alliance side panel. The negotiation window (a sector's
            // click): the two empires' banners and terms (a filter a term type, a line a term), the contract's contribution lines,
            // the relation's abilities and the pressure gauge.
            RegisterWindow("Gui/DiplomaticAbilityItem", "DiplomaticAbilityItem", ("Icon", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/EmpireSector", "EmpireSector", ("ButtonSector", "AgeControlButtonRadial"), ("ButtonSector/referenceSector", "AgePrimitiveSector"), ("FactionIconGroup", "AgeTransform"),
                ("FactionIcon", "AgePrimitiveImage"), ("FactionIconCircle", "AgePrimitiveArc"), ("LeaderCardAnchor", "AgeTransform"),
                ("PositiveGaugeSector", "AgePrimitiveSector"), ("NegativeGaugeSector", "AgePrimitiveSector"), ("DiffGaugeSector", "AgePrimitiveSector"),
                ("ButtonRadial", "AgeControlButtonRadial"), ("DimmingModifierSet", "AgeModifierSet"), ("ContextualAlertMarker", "AgeTransform"),
                ("Highlight", "GuiHighlightProjectedSectorTarget"), ("GaugeTrendSector", "AgePrimitiveSector+AgeModifierSector"),
                ("GaugeTrendModifierSector", "AgeModifierSector"), ("WatchingTributeItem", "TributeItem+AgeTooltip"), ("WatchingTributeItem/TributeButton", "AgeControlButton"), ("InspectedTributeItem", "TributeItem+AgeTooltip"), ("InspectedTributeItem/TributeButton", "AgeControlButton"));
            RegisterWindow("Gui/RelationStateSector", "RelationStateSector", ("RelationStateIcon", "AgePrimitiveImage"),
                ("RelationStateBackgroundSector", "AgePrimitiveSector"), ("FirstRadialLine", "AgePrimitiveLineRadial"), ("LastRadialLine", "AgePrimitiveLineRadial"),
                ("ArcSectorStart", "AgePrimitiveArc"), ("DimmingModifierSet", "AgeModifierSet"));
            RegisterWindow("Gui/LeaderCard", "LeaderCard", ("CardModifierSet", "AgeModifierSet"), ("DimmingGlobalModifierSet", "AgeModifierSet"),
                ("PortraitDisplay", "AnimatedPortraitDisplay"), ("DimmingHologramModifierSet", "AgeModifierSet"), ("ContextMenu", "AgeTransform"),
                ("ContentTable", "AgeTransform"), ("ContextMenuModifierSet", "AgeModifierSet"), ("Link", "AgeTransform"), ("LinkModifierPosition", "AgeModifierPosition"),
                ("LinkModifierAnchor", "AgeModifierAnchor"), ("EmpireColorBarImage", "AgePrimitiveImage"), ("EmpireNameLabel", "AgePrimitiveLabel"),
                ("EmpireIcon", "AgePrimitiveImage"), ("AllianceGroup", "AgeTransform"), ("AllianceNameLabel", "AgePrimitiveLabel"), ("DiplomaticStatusGroup", "AgeTransform"),
                ("DiplomaticStatusIcon", "AgePrimitiveImage"), ("DiplomaticStatusLabel", "AgePrimitiveLabel"), ("DiplomaticStatusPressureLabel", "AgePrimitiveLabel"),
                ("AttitudeGroup", "AgeTransform"), ("AttitudeLabel", "AgePrimitiveLabel"), ("AttitudeTowardsLabel", "AgePrimitiveLabel"), ("PressureGroup", "AgeTransform"),
                ("PressureImage", "AgePrimitiveImage"), ("PressureTitle", "AgePrimitiveLabel"), ("PressureLabel", "AgePrimitiveLabel"),
                ("PressureDescription", "AgePrimitiveLabel"), ("EffectMapperPressure", "GuiEffectMapper"), ("EffectMapperPressure/EffectLinePrefab", "Gui/EffectLine"),
                ("EffectMapperPressure/EffectLinesTable", "AgeTransform"), ("TributeGroup", "AgeTransform"), ("TributeImage", "AgePrimitiveImage"),
                ("TributeLabel", "AgePrimitiveLabel"), ("TributeDescription", "AgePrimitiveLabel"), ("DiplomaticAbilityItemPrefab", "Gui/DiplomaticAbilityItem"),
                ("DiplomaticAbilitiesGroup", "AgeTransform"), ("DiplomaticAbilitiesTableSmall", "AgeTransform"), ("DiplomaticAbilitiesTableLarge", "AgeTransform"),
                ("ClickLabel", "AgePrimitiveLabel"));
            RegisterWindow("Gui/DiplomacyAllianceSidePanel", "DiplomacyAllianceSidePanel", ("ContentGroup", "AgeTransform"), ("AllianceRenameButton", "AgeTransform"),
                ("AllianceNameLabel", "AgePrimitiveLabel"), ("AllianceTooltip", "AgeTooltip"), ("FactionPactGroup", "AgeTransform"), ("FactionPactEffectMapper", "GuiEffectMapper"),
                ("FactionPactEffectMapper/EffectLinePrefab", "Gui/EffectLine"), ("FactionPactEffectMapper/EffectLinesTable", "AgeTransform"), ("LeaveAllianceButton", "AgeTransform"));
            RegisterWindow("Gui/DiplomacyScreen", "DiplomacyScreen+GuiPlayerEmpireChangeNotifier", ("BackgroundImage", "AgePrimitiveImage"), ("EmpireSectorPrefab", "Gui/EmpireSector"),
                ("RelationStateSectorPrefab", "Gui/RelationStateSector"), ("LeaderCardPrefab", "Gui/LeaderCard"), ("AgeScreen", "AgeScreen"),
                ("EmpireSectorsContainer", "AgeTransform"), ("RelationStateSectorsContainer", "AgeTransform"), ("LeaderCardsContainer", "AgeTransform"),
                ("HoverSector", "AgeTransform+AgePrimitiveSector"), ("HoverSectorModifierSet", "AgeModifierSet"), ("CenterRingIconDummy", "AgeTransform"),
                ("DiplomacyAllianceSidePanelPrefab", "Gui/DiplomacyAllianceSidePanel"), ("SwapModeToggle", "AgeControlToggle"), ("CenterEmpireTitle", "AgePrimitiveLabel"),
                ("CenterEmpireHologramAgeTransform", "AgeTransform"), ("CenterEmpireHologram", "HologramPortaitDisplay"));
            var termLineParts = new[] { ("TypeIcon", "AgePrimitiveImage"), ("NameLabel", "AgePrimitiveLabel"), ("AIPreviewLabel", "AgePrimitiveLabel"),
                ("CostLabel", "AgePrimitiveLabel"), ("CooldownLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip") };
            RegisterWindow("Gui/TermLine", "TermLine", termLineParts);
            // A contract's term line in the negotiation window's contribution panel: a resource term's amount, typed or stepped.
            RegisterWindow("Gui/ContributionTermLine", "ContributionTermLine", termLineParts.Concat(new[] {
                ("NameGroup", "AgeTransform"), ("ConsequencesIcon", "AgeTransform+AgeTooltip"), ("QuantityGroup", "AgeTransform"),
                ("QuantityTextField", "AgeControlTextField+AgeTooltip"), ("QuantityTextField/Label", "AgePrimitiveLabel"),
                ("QuantityMinusButton", "AgeControlButton"), ("QuantityPlusButton", "AgeControlButton") }).ToArray());
            RegisterWindow("Gui/TermTypeFilter", "TermTypeFilter", ("Label", "AgePrimitiveLabel"), ("Icon", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"),
                ("Toggle", "AgeControlToggle"), ("ContextualAlertMarker", "AgeTransform"));
            RegisterWindow("Gui/PlaceholderTermLine", "PlaceholderTermLine", ("TypeIcon", "AgePrimitiveImage"), ("NameLabel", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/DiplomaticRelationStateLine", "DiplomaticRelationStateLine", ("RelationStateIcon", "AgePrimitiveImage"),
                ("EmpireNameLabel", "AgePrimitiveLabel"), ("RelationTooltip", "AgeTooltip"));
            RegisterWindow("Gui/GaugeThresholdItem", "GaugeThresholdItem", ("SeparatorIcon", "AgePrimitiveImage"), ("Tooltip", "AgeTooltip"), ("Highlight", "GuiHighlightShapeTarget"));
            RegisterWindow("Gui/NegotiationModalWindow", "NegotiationModalWindow", ("BackgroundGroup", "AgeTransform"), ("MainContainer", "AgeTransform"), ("MainContent", "AgeTransform"), ("DiplomaticAbilityItemPrefab", "Gui/DiplomaticAbilityItem"),
                ("GaugeThresholdItem", "Gui/GaugeThresholdItem"), ("FactionMoodImage", "AgePrimitiveImage"), ("WindowTitle", "AgePrimitiveLabel"),
                ("EmpireInfoToggle", "AgeControlToggle"), ("EmpireInfoPanel", "NegotiationEmpireInfoPanel"), ("EmpireInfoPanel/FactionTraitItemPrefab", "Gui/FactionTrait"),
                ("EmpireInfoPanel/PersonalityLinePrefab", "Gui/FactionTrait"), ("EmpireInfoPanel/DiplomaticRelationStateLinePrefab", "Gui/DiplomaticRelationStateLine"),
                ("EmpireInfoPanel/ContentTable", "AgeTransform"), ("EmpireInfoPanel/ContentScrollView", "AgeControlScrollView"), ("EmpireInfoPanel/ContentScrollView/virtualArea", "AgeTransform"), ("EmpireInfoPanel/TitleLabel", "AgePrimitiveLabel"),
                ("EmpireInfoPanel/RelationsGroup", "AgeTransform"), ("EmpireInfoPanel/RelationsTable", "AgeTransform"), ("EmpireInfoPanel/RelationsSeparator", "AgeTransform"),
                ("EmpireInfoPanel/EmpireDescriptionLabel", "AgePrimitiveLabel"), ("EmpireInfoPanel/AffinityGroup", "AgeTransform"),
                ("EmpireInfoPanel/AffinityNameLabel", "AgePrimitiveLabel"), ("EmpireInfoPanel/AffinityDescriptionLabel", "AgePrimitiveLabel"),
                ("EmpireInfoPanel/TraitsGroupTable", "AgeTransform"), ("EmpireInfoPanel/TraitsTable", "AgeTransform"), ("EmpireInfoPanel/PersonalitiesGroupSeparator", "AgeTransform"),
                ("EmpireInfoPanel/PersonalitiesGroup", "AgeTransform"), ("EmpireInfoPanel/PersonalitiesTable", "AgeTransform"),
                ("MyEmpireBanner", "NegotiationEmpireBannerPanel"), ("MyEmpireBanner/ReputationBadgeItemPrefab", "Gui/DiplomaticAbilityItem"),
                ("MyEmpireBanner/GradientBackground", "AgePrimitiveImage"), ("MyEmpireBanner/EmpireTitleLabel", "AgePrimitiveLabel"),
                ("MyEmpireBanner/AllianceNameLabel", "AgePrimitiveLabel"), ("MyEmpireBanner/InfluenceStockLabel", "AgePrimitiveLabel"),
                ("MyEmpireBanner/ReputationBadgesTable", "AgeTransform"), ("MyEmpireBanner/AttitudeLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("HisEmpireBanner", "NegotiationEmpireBannerPanel"), ("HisEmpireBanner/ReputationBadgeItemPrefab", "Gui/DiplomaticAbilityItem"),
                ("HisEmpireBanner/GradientBackground", "AgePrimitiveImage"), ("HisEmpireBanner/EmpireTitleLabel", "AgePrimitiveLabel"),
                ("HisEmpireBanner/AllianceNameLabel", "AgePrimitiveLabel"), ("HisEmpireBanner/InfluenceStockLabel", "AgePrimitiveLabel"),
                ("HisEmpireBanner/ReputationBadgesTable", "AgeTransform"), ("HisEmpireBanner/AttitudeLabel", "AgePrimitiveLabel+AgeTooltip"),
                ("DiplomaticStatusIcon", "AgePrimitiveImage"), ("DiplomaticStatusLabel", "AgePrimitiveLabel"), ("DiplomaticAbilitiesTable", "AgeTransform"),
                ("NoDiplomaticAbilitiesLabel", "AgeTransform"), ("PressureGroupTitle", "AgePrimitiveLabel+AgeTooltip"), ("TruceButton", "AgeTransform+AgeControlButton+AgeTooltip"),
                ("TruceButtonLabel", "AgeTransform"), ("PressureGauge", "DualityGauge+AgeTooltip"), ("PressureGauge/LeftGauge", "AgeTransform"), ("PressureGauge/RightGauge", "AgeTransform"),
                ("PressureGauge/DiffGauge", "AgeTransform"), ("PressureGauge/GaugeStripeMask", "AgeTransform"), ("PressureGauge/GaugeStripeImage", "AgePrimitiveImage"),
                ("PressureGauge/LeftGaugeImage", "AgePrimitiveImage"), ("PressureGauge/RightGaugeImage", "AgePrimitiveImage"), ("PressureGauge/DiffGaugeImage", "AgePrimitiveImage"),
                ("PressureGauge/GaugeTrendImage", "AgePrimitiveImage"), ("PressureGauge/GaugeTrendModifierAnchor", "AgeModifierAnchor"), ("PressureThresholdTable", "AgeTransform"),
                ("MyTermsPanel", "NegotiationTermsPanel"), ("MyTermsPanel/TermTypeFilterPrefab", "Gui/TermTypeFilter"), ("MyTermsPanel/TermLinePrefab", "Gui/TermLine"),
                ("MyTermsPanel/TermsScrollView", "AgeTransform+AgeControlScrollView"), ("MyTermsPanel/TermsTable", "AgeTransform"), ("MyTermsPanel/FiltersRadioGroup", "GuiRadioGroup"),
                ("MyTermsPanel/FiltersRadioGroup/TogglesTable", "AgeTransform"), ("MyTermsPanel/TermFiltersTable", "AgeTransform"), ("MyTermsPanelMainContent", "AgeTransform"),
                ("MyAtWarLabel", "AgePrimitiveLabel"), ("HisTermsPanel", "NegotiationTermsPanel"), ("HisTermsPanel/TermTypeFilterPrefab", "Gui/TermTypeFilter"),
                ("HisTermsPanel/TermLinePrefab", "Gui/TermLine"), ("HisTermsPanel/TermsScrollView", "AgeTransform+AgeControlScrollView"), ("HisTermsPanel/TermsTable", "AgeTransform"),
                ("HisTermsPanel/FiltersRadioGroup", "GuiRadioGroup"), ("HisTermsPanel/FiltersRadioGroup/TogglesTable", "AgeTransform"), ("HisTermsPanel/TermFiltersTable", "AgeTransform"),
                ("HisTermsPanelMainContent", "AgeTransform"), ("HisAtWarLabel", "AgePrimitiveLabel"), ("ContributionPanel", "NegotiationContributionPanel"),
                ("ContributionPanel/ContributionTermLinePrefab", "Gui/ContributionTermLine"), ("ContributionPanel/TermsScrollView", "AgeControlScrollView"), ("ContributionPanel/TermsScrollView/virtualArea", "AgeTransform"),
                ("ContributionPanel/SymmetricalTermsTable", "AgeTransform"), ("ContributionPanel/MyTermsTable", "AgeTransform"), ("ContributionPanel/HisTermsTable", "AgeTransform"),
                ("ContributionPanel/PlaceholderTermLinePrefab", "Gui/PlaceholderTermLine"), ("ContributionPanel/MyPlaceholderTermsTable", "AgeTransform"),
                ("ContributionPanel/HisPlaceholderTermsTable", "AgeTransform"), ("DealApprovalGroup", "AgeTransform"), ("DealApprovalTooltip", "AgeTooltip"),
                ("DealApprovalGauge", "BiDirectionalGauge"), ("DealApprovalGauge/PositiveGauge", "AgeTransform"), ("DealApprovalGauge/NegativeGauge", "AgeTransform"),
                ("AIEvaluationFeedbackContainer", "AgeTransform"), ("AIEvaluationFeedbackEffect", "AgeTransform"), ("ResetButton", "AgeTransform+AgeControlButton+AgeTooltip"),
                ("SuggestTermsButton", "AgeTransform+AgeControlButton+AgeTooltip"), ("SuggestTermsStaticIcon", "AgeTransform"), ("SuggestTermsAnimatedIcon", "AgeTransform"),
                ("MakeOfferButton", "AgeTransform+AgeControlButton+AgeTooltip"), ("MakeOfferButtonLabel", "AgeTransform+AgePrimitiveLabel"), ("OfferCostLabel", "AgePrimitiveLabel"),
                ("CustomTooltipAnchor", "AgeTransform"), ("ContextualAlertMarkerForceTruce", "AgeTransform"));
            // The minor faction's diplomacy window (a star system label's diplomacy button on a minor's system): its button a minor
            // action (the window's GUI element lists them), the relation's gauge, modifiers and effects.
            RegisterWindow("Gui/PoliticalOpinionLine", "PoliticalOpinionLine+AgeTooltip", ("Value", "AgePrimitiveLabel"));
            RegisterWindow("Gui/MinorRelationModifierLine", "MinorRelationModifierLine", ("Icon", "AgePrimitiveImage"), ("Label", "AgePrimitiveLabel"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/EmpireActionButtonMinorDiplomacy", "EmpireActionButtonMinorDiplomacy", ("EnableGroup", "AgeTransform"), ("Button", "AgeControlButton"),
                ("HintButton", "AgeControlButton"), ("TitleLabel", "AgePrimitiveLabel"), ("DescriptionLabel", "AgePrimitiveLabel"), ("ActionImage", "AgePrimitiveImage"),
                ("CostGroup", "AgeTransform"), ("CostLabel", "AgePrimitiveLabel"), ("PoliticalImpact", "PanelFeaturePoliticalImpact"), ("PoliticalImpact/ImpactSymbol", "AgeTransform"),
                ("PoliticalImpact/PoliticsLabel", "AgePrimitiveLabel"), ("NoPoliticalImpactGroup", "AgeTransform"), ("Tooltip", "AgeTooltip"), ("QuestButton", "AgeControlButton"));
            RegisterWindow("Gui/MinorFactionDiplomacyModalWindow", "MinorFactionDiplomacyModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("MinorEmpireInteractionPrefab", "Gui/EmpireActionButtonMinorDiplomacy"), ("MinorRelationModifierLinePrefab", "Gui/MinorRelationModifierLine"),
                ("EmpireNameLabel", "AgePrimitiveLabel"), ("EmpireImage", "AgePrimitiveImage"), ("EmpireDescription", "AgePrimitiveLabel"), ("MajorTraitLabel", "AgePrimitiveLabel"),
                ("MinorTraitLabel", "AgePrimitiveLabel"), ("PopulationEffects", "PanelFeatureEffects"), ("PopulationEffects/TitleLabel", "AgePrimitiveLabel"),
                ("PopulationEffects/EffectMapper", "GuiEffectMapper"), ("PopulationEffects/EffectMapper/EffectLinePrefab", "Gui/EffectLine"),
                ("PopulationEffects/EffectMapper/EffectLinesTable", "AgeTransform"), ("PopulationPoliticalOpinion", "PanelFeaturePoliticalOpinion"),
                ("PopulationPoliticalOpinion/PoliticalOpinionTable", "AgeTransform"), ("PopulationPoliticalOpinion/PoliticalOpinionPrefab", "Gui/PoliticalOpinionLine"),
                ("PopulationPoliticalOpinion/TitleLabel", "AgeTransform"), ("RelationEffectNoneLabel", "AgePrimitiveLabel"), ("RelationEffectScrollview", "AgeControlScrollView"),
                ("GainedResourcesLabel", "AgePrimitiveLabel"), ("RelationLabel", "AgePrimitiveLabel"), ("RelationTrendLabel", "AgePrimitiveLabel"),
                ("RelationGauge", "ProgressGaugeWithAdaptiveBackground"), ("RelationGauge/MainGauge", "AgeTransform+AgePrimitiveImage"),
                ("RelationGauge/PositiveDiffGauge", "AgeTransform"), ("RelationGauge/NegativeDiffGauge", "AgeTransform"), ("RelationGauge/BackgroundGauge", "AgeTransform"),
                ("RelationGaugeCursor", "AgePrimitiveImage"), ("GaugeTooltipsTransformList", "AgeTransform+AgeTooltip"), ("AllyLabel", "AgePrimitiveLabel"),
                ("MinorRelationModifiersTitle", "AgeTransform"), ("MinorRelationInfluenceModifierLine", "MinorRelationModifierLine"),
                ("MinorRelationInfluenceModifierLine/Icon", "AgePrimitiveImage"), ("MinorRelationInfluenceModifierLine/Label", "AgePrimitiveLabel"),
                ("MinorRelationInfluenceModifierLine/Tooltip", "AgeTooltip"), ("MinorRelationModifiersTable", "AgeTransform"), ("MinorEmpireInteractionsSW", "AgeControlScrollView"),
                ("MinorEmpireInteractionsTable", "AgeTransform"), ("MoneyLabel", "AgePrimitiveLabel"), ("EmpirePointLabel", "AgePrimitiveLabel"));
            // The pirates' diplomacy window (a star system label's diplomacy button on a pirate lair's system): the pirates' power and
            // standing, their next fleet (its ships and reinforcement thresholds) and their actions' buttons.
            RegisterWindow("Gui/ThresholdItem", "ThresholdItem", ("ProgressCurrent", "AgeTransform"), ("ProgressOverall", "AgeTransform"), ("Circle", "AgeTransform"),
                ("CircleTooltip", "AgeTooltip"), ("ThresholdMaxValue", "AgePrimitiveLabel"));
            RegisterWindow("Gui/PirateDiplomacyActionItem", "PirateDiplomacyActionItem", ("EnableGroup", "AgeTransform"), ("Button", "AgeControlButton"),
                ("HintButton", "AgeControlButton"), ("TitleLabel", "AgePrimitiveLabel"), ("DescriptionLabel", "AgePrimitiveLabel"), ("ActionImage", "AgePrimitiveImage"),
                ("CostGroup", "AgeTransform"), ("CostLabel", "AgePrimitiveLabel"), ("PoliticalImpact", "PanelFeaturePoliticalImpact"), ("PoliticalImpact/ImpactSymbol", "AgeTransform"),
                ("PoliticalImpact/PoliticsLabel", "AgePrimitiveLabel"), ("NoPoliticalImpactGroup", "AgeTransform"), ("Tooltip", "AgeTooltip"));
            RegisterWindow("Gui/PirateDiplomacyModalWindow", "PirateDiplomacyModalWindow+GuiPlayerEmpireChangeNotifier", ("BackgroundGroup", "AgeTransform"),
                ("MainContainer", "AgeTransform"), ("PiratePowerGauge", "ProgressCircularGauge"), ("PiratePowerLabel", "AgePrimitiveLabel"), ("StandingGroup", "AgeTransform"),
                ("StandingLabel", "AgePrimitiveLabel+AgeTooltip"), ("StandingGauge", "BiDirectionalGauge"), ("StandingGauge/PositiveGauge", "AgeTransform+AgePrimitiveImage"),
                ("StandingGauge/NegativeGauge", "AgeTransform+AgePrimitiveImage"), ("StandingGaugeCursor", "AgePrimitiveImage"), ("StandingGaugeItemPrefab", "Gui/GaugeThresholdItem"),
                ("StandingGaugeItemsTable", "AgeTransform"), ("PortraitDisplay", "AnimatedPortraitDisplay+AgePrimitiveTexture"), ("NextFleetGroup", "AgeTransform"),
                ("NextFleetCooldownLabel", "AgePrimitiveLabel"), ("NextFleetHealthLabel", "AgePrimitiveLabel"), ("NextFleetOffenseLabel", "AgePrimitiveLabel"),
                ("NextFleetDefenseLabel", "AgePrimitiveLabel"), ("ReinforcementThresholdItemPrefab", "Gui/ThresholdItem"), ("ReinforcementsThresholdsTable", "AgeTransform"),
                ("ReinforcementsThresholdsKeyCircle", "AgeTransform"), ("NoReinforcementsLabel", "AgeTransform"), ("ShipItemTooltipAnchor", "AgeTransform"),
                ("NextFleetInfoToggle", "AgeControlToggle"), ("NextFleetInfoPanel", "GuiPanel"), ("NextFleetInfoHeaderTable", "AgeTransform"),
                ("NextFleetInfoModifierSet", "AgeModifierSet"), ("NextFleetCommandPointsLabel", "AgePrimitiveLabel"), ("NextFleetMovementLabel", "AgePrimitiveLabel"),
                ("NextFleetEstimatedShipItemPrefab", "Gui/ShipItem"), ("NextFleetEstimatedShipsTable", "AgeTransform"), ("PirateActionItemPrefab", "Gui/PirateDiplomacyActionItem"),
                ("PirateActionsTable", "AgeTransform"), ("MoneyLabel", "AgePrimitiveLabel"), ("EmpirePointLabel", "AgePrimitiveLabel"));
            // The portraits' one preset, which the portrait renderers and the pirates' window's portrait display share.
            Resources.Register("Gui/AnimatedPortraitPresets", () =>
            {
                var presets = ScriptableObject.CreateInstance<AnimatedPortraitPresetCollection>();
                presets.Presets = new() { new AnimatedPortraitPreset("Default") { ViewportSize = new Vector2(256f, 256f) } };
                return presets;
            });
            // The pirates' portrait (AffinityMappingMinorFactionPirates' model): missing art, a blank placeholder with its lip-sync, whose
            // animator takes the attitude's pose.
            Resources.Register("Prefabs/Portraits/PiratePortrait", () =>
            {
                var portrait = new GameObject("PiratePortrait");
                Script(portrait, "AnimatedPortrait");
                Script(portrait, "PiratePortraitLipSync");
                var lipSync = Child(portrait, "LipSync");
                lipSync.AddComponent<RogoDigital.Lipsync.LipSync>().gesturesAnimator = lipSync.AddComponent<Animator>();
                Script(lipSync, "LipSyncAnimatorStateSetter");
                return portrait;
            });
        }

        public static void Build(string sceneName)
        {
            switch (sceneName)
            {
                case Boot:
                    Script(new GameObject("Bootloader"), "Cyrotor.Interop.Bootloader", ("SceneName", Loading));
                    break;
                case Loading:
                    Script(new GameObject("Bootstrapper"), "BackgroundImageBootstrapper", ("SceneName", Main), ("LoadLevelAdditive", true), ("DestroyUponCompletion", false));
                    break;
                case Main:
                    BuildMain();
                    break;
                default:
                    Debug.LogError("The scene '" + sceneName + "' is not in the build.");
                    break;
            }
        }

        // The application object (the game's subclass of the framework Application) with the managers below it, the GUI root
        // and the views.
        static void BuildMain()
        {
            var application = new GameObject("Application");
            Type framework = FindScript("Cyrotor.Unity.Framework.Application");
            Type game = framework == null ? null : Assembly.Load("Cyrotor.Game").GetTypes().FirstOrDefault(type => type.IsSubclassOf(framework));
            Script(application, game?.FullName ?? "Cyrotor.Unity.Framework.Application");
            foreach (var manager in Managers)
                Script(Child(application, manager.Split('.').Last()), manager, ManagerFields(manager));
            var gui = Child(application, "GuiManager");
            Script(gui, "GuiManager");
            // Each stack is a GUI screen, whose transforms the GUI initialises as it loads; on the out-game stack a screen shown hides the
            // others (the modal windows over them are on the in-game stack, in front), and the game's screens' stack shows one at a time.
            foreach (var stack in new[] { "OutGame", "InGame", "Screens", "InGameFront" })
                Script(Part(Child(gui, stack), "AgeScreen").gameObject, stack == "OutGame" || stack == "Screens" ? "Cyrotor.Unity.Gui.GuiWindowsStackExclusive" : "Cyrotor.Unity.Gui.GuiWindowsStack");
            var age = Child(gui, "AgeManager");
            Script(age, "AgeRenderManager");
            Script(age, "AgeManager");
            // The screen container of a watched battle's scan view cards (GuiScreenContainer.BattleUI).
            Part(Child(gui, "BattleUI"), "AgeDispatchScreen");
            // The debug overlay (Shift+F1, with --enablemoddingtools or in a build up to Protected): the controller, whose main menu lists
            // each debug window of the build, one a child; and its toggle beside it (the controller deactivates itself while hidden).
            var debug = Child(application, "DebugUIController");
            var debugMenu = Child(debug, "MainMenu");
            Script(debugMenu, "DebugUIWindow_Menu", ("Title", "Debug"));
            foreach (Type window in Assembly.Load("Cyrotor.Game").GetTypes().Where(type => type.IsSubclassOf(FindScript("DebugUIWindow")) && !type.IsAbstract
                && type.Name != "DebugUIWindow_Menu").OrderBy(type => type.Name))
                Script(Child(debugMenu, window.Name), window.Name);
            var controller = Script(debug, "DebugUIController", ("MainMenu", debugMenu.GetComponent(FindScript("DebugUIWindow_Menu"))));
            Script(Child(application, "DebugUIToggle"), "DebugUIToggle", ("Controller", controller));
            var view = Child(application, "ViewManager");
            Script(view, "ViewManager");
            // The out-game view with the game's logo, which the out-game screens hide while they show (missing art: a blank placeholder).
            var outGameView = Child(view, "OutGameView");
            Script(outGameView, "OutGameView");
            Child(outGameView, "MainMenuLogo");
            // The galaxy view: its overview level (the default one and the one a turn targets, with its camera) and its techniques, the
            // default one among them.
            // The renderer of the ship design views that the military screen and the design window show.
            Script(Child(view, "ShipDesignRenderer"), "ShipDesignRenderer");
            // The renderer of the discovery sequences (a star system's discovery, a ground battle's approach), which films them through
            // the external view's cameras, the battle's and its background's (drawing nothing); its effects system is blank.
            Resources.Register("ExternalView", () =>
            {
                var externalView = new GameObject("ExternalView");
                foreach (var context in new[] { 1, 2 })
                    Script(Child(externalView, "Camera" + context).AddComponent<Camera>().gameObject, "CameraPreRenderHookHandler", ("rendererContextIndex", context));
                externalView.SetActive(false);
                return externalView;
            });
            var discovery = Child(view, "DiscoveryRenderer");
            Script(discovery, "ExternalViewRenderer", ("externalViewPrefab", Resources.Load<GameObject>("ExternalView")),
                ("fxSystemPrefab", Prefab("ExternalViewFxSystem", "Cyrotor.Unity.Graphics.HxFxSystemManager")));
            Script(discovery, "DiscoveryRenderer");
            var galaxyView = Child(view, "GalaxyView");
            var overview = Child(galaxyView, "GalaxyOverview");
            // Its camera's two zoom steps, the galaxy and a star system, which a click on a system zooms to and recentres on, so
            // the view focuses the system; its target moves over the whole galaxy. It looks down on the galaxy's plane at 60 degrees,
            // from its farthest distance over the galaxy to its nearest over a system. Each step has its layer: the systems', where the
            // coordination requests show, and a system's overview, where a click zooms on no other system (GalaxyNode.CanBeZoomedOn).
            Script(overview, "GalaxyViewCameraController", ("ZoomStepsCount", 2), ("RecenterOnZooming", true), ("DragRadius", 1000f), ("ZoomAngleMin", 60f),
                ("ZoomDistanceMin", 20f), ("ZoomDistanceMax", 120f), ("ZoomDistanceCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f)),
                ("LayerDescriptorNamesByZoomIndex", new[] { "SystemsLayer", "SystemOverviewLayer" }));
            var overviewLevel = Script(overview, "GalaxyViewLevel_GalaxyOverview");
            // The GPU colours of the galaxy's entities, which load as the view starts (GPUColorEvolutionManager.Start).
            Script(Child(galaxyView, "GPUColorEvolution"), "GPUColorEvolutionManager");
            // The system management level, where a focused colonised star system shows.
            var systemManagement = Child(galaxyView, "SystemManagement");
            Script(systemManagement, "SystemManagementCameraController");
            var systemManagementLevel = Script(systemManagement, "GalaxyViewLevel_SystemManagement", ("LayerDescriptorToActivateName", "SystemManagementLayer"));
            // The planet overview level, where a planet clicked in the system management level shows, with its camera and its field of view
            // (a guess; none, the planet's screen point was no number).
            var planetOverview = Child(galaxyView, "PlanetOverview");
            Script(planetOverview, "PlanetOverviewCameraController");
            var planetOverviewLevel = Script(planetOverview, "GalaxyViewLevel_PlanetOverview", ("VerticalFieldOfView", 30f), ("LayerDescriptorToActivateName", "PlanetOverviewLayer"));
            // From the system to a planet, a transition of half a second aligns the system's planets, which stop their revolution, and takes
            // the camera to the planet (a planet still revolving never stood still on the screen, where its label waits for it).
            var toPlanet = Child(galaxyView, "SystemManagementToPlanetOverview");
            Script(toPlanet, "GalaxyViewLevelTransition", ("Source", systemManagementLevel), ("Target", planetOverviewLevel), ("Duration", 0.5f));
            Script(toPlanet, "GalaxyViewLevelTransitionInstruction_PlanetAlignment", ("planetAlignmentType", GalaxyStarSystem.PlanetsAlignmentType.Aligned),
                ("galaxyViewLevelToUpdate", GalaxyViewLevelTransitionInstruction_PlanetAlignment.GalaxyViewLevelType.Source));
            Script(toPlanet, "GalaxyViewLevelTransitionInstruction_UpdateCamera", ("endTimeRatio", 1f));
            // The ground battle level, where a watched ground battle's viewer runs, and the discovery level, where a newly explored star
            // system's discovery plays.
            var groundBattle = Child(galaxyView, "GroundBattle");
            Script(groundBattle, "GroundBattleCameraController");
            Script(groundBattle, "GalaxyViewLevel_GroundBattle");
            var systemDiscovery = Child(galaxyView, "SystemDiscovery");
            Script(systemDiscovery, "SystemDiscoveryCameraController");
            Script(systemDiscovery, "GalaxyViewLevel_SystemDiscovery");
            // The level where a watched space battle shows (its encounter's viewer).
            Script(Child(galaxyView, "Encounter"), "GalaxyViewLevel_Encounter");
            // The galaxy that the view maps its game's galaxy to (ClassGalaxy, Public/View): missing art, a blank placeholder.
            Resources.Register("Galaxy", () => new GameObject("Galaxy"));
            // A star system (ClassStarSystem) with its vision and influence range disks and the anchor of the system management
            // camera, and a fleet (ClassGarrisonFleet): missing art, blank placeholders.
            Resources.Register("StarSystem", () =>
            {
                var starSystem = new GameObject("StarSystem");
                Script(Child(starSystem, "VisionRange"), "DiskRenderer", ("managerIndex", 0), ("writeInFow", false));
                Script(Child(starSystem, "InfluenceRange"), "DiskRenderer", ("managerIndex", 1), ("writeInFow", false));
                Script(starSystem, "GalaxyStarSystem", ("SystemManagementCameraAnchor", Child(starSystem, "CameraAnchor").transform));
                // What a galaxy cursor's click on the system hits (as a pirate mark's targeting cursor's); no selection feedback.
                Script(starSystem, "GalaxyStarSystemCursorTarget", ("selectorGameObject", Child(starSystem, "Selector")));
                return starSystem;
            });
            Resources.Register("Fleet", () =>
            {
                var fleet = new GameObject("Fleet");
                Script(Child(fleet, "VisionRange"), "DiskRenderer", ("writeInFow", false));
                Script(fleet, "GalaxyFleetCursorTarget");
                Script(fleet, "GalaxyFleet");
                return fleet;
            });
            // A fleet's body, whose mesh (its first dashed mesh) places the fleet in a docking slot.
            Resources.Register("FleetBody", () =>
            {
                var body = new GameObject("FleetBody");
                Script(Child(body, "Mesh"), "DashedMeshRenderer");
                return body;
            });
            // The module that a fleet's colonisation or expedition flies to its planet or curiosity (ClassColonizationModule,
            // ClassExpeditionProbe): its mesh and its feedback at the target, blank placeholders.
            foreach (var name in new[] { "ColonizationModule", "ExpeditionProbe" })
                Resources.Register(name, () =>
                {
                    var module = new GameObject(name);
                    Script(module, "GalaxyFleetActionModule", ("MeshGroup", Child(module, "Mesh").transform), ("FeedbackGroup", Child(module, "Feedback").transform));
                    return module;
                });
            // An alliance's coordination request on the galaxy (ClassCoordinationRequest), with its sounds' emitter: its marker, a blank placeholder.
            Resources.Register("CoordinationRequest", () =>
            {
                var request = new GameObject("CoordinationRequest");
                Script(Child(request, "Marker"), "DashedMeshRenderer");
                Script(request, "Cyrotor.Unity.Audio.AudioEmitter");
                Script(request, "GalaxyCoordinationRequest");
                return request;
            });
            // A space battle's viewer (Encounter), with its arena (its overview camera's controller) and its squadrons' duel trajectories: missing
            // art, blank placeholders.
            Resources.Register("EncounterArena", () =>
            {
                var arena = new GameObject("EncounterArena");
                // The overview camera looks down on the battle's flotillas from above, its field of view 40 degrees.
                Script(Child(arena, "OverviewCamera"), "EncounterCameraOverviewController", ("rotation", new Vector3(60f, 0f, 0f)), ("editableFOV", 40f),
                    ("cameraBoundsMargin", 50f));
                // The battle's effects system (its renderer context, the battle's), clocked by the encounter, with the salvos' alterations.
                var fxSystem = Child(arena, "FxSystem");
                Script(fxSystem, "Cyrotor.Unity.Graphics.HxFxSystemManager", ("rendererContextIndex", 1));
                Script(fxSystem, "HxFxSystemTimeParameterEncounter");
                Script(fxSystem, "GalaxyEncounterSalvoAlterationController");
                Script(arena, "GalaxyEncounterArena");
                return arena;
            });
            Resources.Register("Encounter", () =>
            {
                var encounter = new GameObject("Encounter");
                Script(encounter, "GalaxyEncounter", ("EncounterArenaPrefab", Resources.Load<GameObject>("EncounterArena")),
                    ("squadronDuelTrajectoryProviderPrefabs", new[] { Prefab("SquadronDuelTrajectoryProvider", "GalaxySquadronDuelTrajectoryProvider") }));
                return encounter;
            });
            // A battle's ship, stored inactive; its art (EncounterShip, Public/View) the blank ship, and its scan view icon a blank placeholder.
            Resources.Register("Prefabs/Game/Encounter/GalaxyEncounterShip", () =>
            {
                var ship = new GameObject("GalaxyEncounterShip");
                Script(ship, "GalaxyEncounterShip");
                ship.SetActive(false);
                return ship;
            });
            Resources.Register("EncounterShip", () => BlankArt("EncounterShip"));
            Resources.Register("EncounterShipScanViewIcon", () => new GameObject("EncounterShipScanViewIcon"));
            // The laser salvo's projectile (its weapon definition: a projectile, no effect or sound) and the area weapons' decoy target.
            RegisterPrefab("SalvoLaserProjectile", "GalaxyWeaponDefinition");
            RegisterPrefab("Prefabs/Game/Encounter/AOEWeaponFakeTarget", "FakeGalaxyTarget");
            // A planet (ClassPlanet), on its orbit's circle: missing art, blank placeholders.
            Resources.Register("PlanetOrbit", () =>
            {
                var orbit = new GameObject("PlanetOrbit");
                Script(orbit, "CircleRenderer");
                return orbit;
            });
            // A pirate lair's station on its planet's orbit (the planet's path to it): missing art, a blank placeholder.
            Resources.Register("PirateLair", () => new GameObject("PirateLair"));
            Resources.Register("Planet", () =>
            {
                var planet = new GameObject("Planet");
                object pirateLairPath = new ResourceReferencePath();
                Field(typeof(ResourceReferencePath), "path").SetValue(pirateLairPath, "PirateLair");
                Script(planet, "GalaxyPlanet", ("planetOrbitPrefab", Resources.Load<GameObject>("PlanetOrbit")), ("pirateLairsPrefabPath", pirateLairPath));
                // What a click on the planet in the system management level hits, and the anchor of the planet overview's camera, off the
                // planet and looking at it (at its centre, the planet's screen point was no number).
                Script(planet, "GalaxyPlanetCursorTarget");
                Child(planet, "PlanetOverviewCameraAnchor").transform.localPosition = new Vector3(0f, 0f, -10f);
                return planet;
            });
            // A star system's sun and a planet in the discovery sequences (ClassStarSystemDiscovery, ClassPlanet.Body.Discovery): blank.
            Resources.Register("StarSystemDiscovery", () => new GameObject("StarSystemDiscovery"));
            Resources.Register("PlanetDiscovery", () => new GameObject("PlanetDiscovery"));
            // A ground battle (GroundBattle) with its viewer: the battlefield's terrain, its units' and effects' containers.
            Resources.Register("GroundBattleViewer", () =>
            {
                var viewer = new GameObject("GroundBattleViewer");
                Script(Child(viewer, "Terrain"), "GroundBattleTerrainRenderer");
                Script(viewer, "GroundBattleViewer", ("unitContainer", Child(viewer, "Units").transform), ("vfxContainer", Child(viewer, "VFX").transform));
                return viewer;
            });
            Resources.Register("GroundBattle", () =>
            {
                var battle = new GameObject("GroundBattle");
                Script(battle, "GalaxyGroundBattle", ("viewerPrefab", Resources.Load<GameObject>("GroundBattleViewer")));
                return battle;
            });
            // An empire's hangar at a star system (ClassGarrisonHangar), with its selection's feedback.
            Resources.Register("Hangar", () =>
            {
                var hangar = new GameObject("Hangar");
                Script(hangar, "GalaxyHangarCursorTarget", ("selectorGameObject", Child(hangar, "Selector")));
                Script(hangar, "GalaxyHangar");
                return hangar;
            });
            // An empire's docking slots at a star system, with their selection's feedback: where its fleets in orbit show, and where
            // its automated fleets (a spaceport's ships) and motherships show.
            foreach (var name in new[] { "DockingSlotWithHangar", "DockingSlot" })
                Resources.Register("Prefabs/Game/Dock/" + name, () =>
                {
                    var slot = new GameObject(name);
                    Script(slot, "DockingSlotCursorTarget", ("selectorGameObject", Child(slot, "Selector")));
                    return slot;
                });
            // A star system's probe slot, stored inactive.
            Resources.Register("Prefabs/Game/Probe/ProbeSlot", () =>
            {
                var slot = new GameObject("ProbeSlot");
                Script(slot, "ProbeBayCursorTarget");
                slot.SetActive(false);
                return slot;
            });
            Script(galaxyView, "GalaxyView", ("DefaultGalaxyViewLevel", overviewLevel), ("TargetGalaxyViewLevel", overviewLevel),
                ("GalaxyViewTechniques", new[] { TechniquePrefab() }));
        }

        // The galaxy generator's setup, which the game manager instantiates for each generation: as it wakes, it makes its shape and
        // its generator.
        static Generator.GeneratorObjectSetup GalaxyGeneratorSetupPrefab()
        {
            Resources.Register("Generator/Galaxy", GalaxyShapePrefab);
            Resources.Register("Generator/Generator", GalaxyGeneratorPrefab);
            Resources.Register("Generator/GalaxyGenerator", () =>
            {
                var generator = new GameObject("GalaxyGenerator").AddComponent<Generator.GeneratorObjectSetup>();
                generator.ShapePrefab = Resources.Load<GameObject>("Generator/Galaxy");
                generator.GeneratorPrefab = Resources.Load<GameObject>("Generator/Generator");
                return generator.gameObject;
            });
            return Resources.Load<Generator.GeneratorObjectSetup>("Generator/GalaxyGenerator");
        }

        // A blank piece of art: a skinned mesh of one triangle, whose one material holds one blank texture.
        static GameObject BlankArt(string name)
        {
            var art = new GameObject(name);
            var renderer = Child(art, "Mesh").AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = name, vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward },
                uv = new[] { Vector2.zero, Vector2.right, Vector2.up }, triangles = new[] { 0, 1, 2 } };
            var material = new Material("Blank") { name = name };
            material.SetTexture("_MainTex", new Texture2D(4, 4) { name = name + "Texture" });
            renderer.sharedMaterials = new[] { material };
            return art;
        }

        // The galaxy's shape that a new game's galaxy is generated in: a disk.
        static GameObject GalaxyShapePrefab()
        {
            var galaxy = new GameObject("Galaxy");
            galaxy.AddComponent<Generator.Galaxy>();
            var disk = Child(galaxy, "Disk");
            disk.AddComponent<MeshCollider>();
            disk.AddComponent<Generator.Shapes.DiskShape>().Radius = 150f;
            disk.GetComponent<Generator.Shapes.DiskShape>().tags = new System.Collections.Generic.List<string> { Generator.Tags.GenerationShape };
            return galaxy;
        }

        // The generator, started by the game manager: its managers with the node and link prefabs, the world academy's task, the home systems task, then the
        // orbits task: two to four planets a star system, their types drawn from the weight table of the planets that exist, and on
        // each home planet a deposit of the Sophons' luxury.
        static GameObject GalaxyGeneratorPrefab()
        {
            var generator = new GameObject("Generator");
            var manager = generator.AddComponent<Generator.GenerationManager>();
            manager.AutoStart = false;
            manager.InterTaskLapse = 0f;
            manager.TasksCompletePause = 0f;
            generator.GetComponent<Generator.GridGeometryManager>().NodePrefab = new GameObject("Node");
            // Each node a star of one type (a descriptor of type StarType).
            generator.GetComponent<Generator.GridGeometryManager>().NodePrefab.AddComponent<Generator.Items.Node>().tags = new System.Collections.Generic.List<string> { "StarTypeYellow" };
            generator.GetComponent<Generator.GridGeometryManager>().LinkPrefab = new GameObject("Link");
            generator.GetComponent<Generator.GridGeometryManager>().LinkPrefab.AddComponent<Generator.Items.Link>();
            generator.AddComponent<Generator.ConfigurationManager>();
            // The world academy: one star system tagged WorldAcademy, which the home systems then leave aside.
            var academy = Child(generator, "PlaceWorldAcademy");
            academy.AddComponent<Generator.Tasks.ProviderTask>();
            academy.AddComponent<Generator.Quantifiers.FixedQuantity>().Quantity = 1f;
            academy.AddComponent<Generator.Providers.WeightedTagsProvider>().Tags = new System.Collections.Generic.List<string> { Generator.Tags.WorldAcademy };
            academy.GetComponent<Generator.Providers.WeightedTagsProvider>().Weights = new System.Collections.Generic.List<float> { 1f };
            Child(generator, "DistributeHomeSystems").AddComponent<Generator.Tasks.DistributeHomeSystems_Standard>();
            var orbits = Child(generator, "CreateOrbits");
            orbits.AddComponent<Generator.Tasks.CreateOrbits>().WeightTableName = "ExistingPlanets";
            orbits.GetComponent<Generator.Tasks.CreateOrbits>().HomePlanetSlotTags = new System.Collections.Generic.List<string> { "Luxury1", "LuxuryAssigned", "SlotTypeDeposit", "ResourceDepositLuxury1", "DepositSizeMedium" };
            orbits.GetComponent<Generator.Tasks.CreateOrbits>().OrbitTags = new System.Collections.Generic.List<string> { "PlanetSizeMedium" };
            orbits.GetComponent<Generator.Tasks.CreateOrbits>().CuriositySlotTags = new System.Collections.Generic.List<string> { "SlotTypeCuriosity", "CuriosityLoot" };
            orbits.GetComponent<Generator.Tasks.CreateOrbits>().AnomalySlotTags = new System.Collections.Generic.List<string> { "SlotTypeAnomaly", "AnomalyHarmless" };
            orbits.AddComponent<Generator.Quantifiers.MinMaxQuantity>().MinQuantity = 2f;
            orbits.GetComponent<Generator.Quantifiers.MinMaxQuantity>().MaxQuantity = 4f;
            return generator;
        }

        // The serialized fields that the scene sets on a manager: the prefabs it instantiates.
        static (string Field, object Value)[] ManagerFields(string manager) => manager switch
        {
            "GalaxyViewTechniqueLoaderManager" => new (string, object)[] { ("galaxyViewTechniquePrefab", Prefab("GalaxyViewTechnique", "GalaxyViewTechniqueDefault")) },
            "GameManager" => new (string, object)[] { ("GamePrefab", GamePrefab()), ("GalaxyGeneratorSetup", GalaxyGeneratorSetupPrefab()) },
            "CameraManager" => new (string, object)[] { ("DefaultCamera", WorldCamera()) },
            "AnimatedPortraitManager" => new (string, object)[] { ("AnimatedPortraitRendererPrefab", PortraitRendererPrefab()) },
            _ => new (string, object)[0],
        };

        // The portraits' renderer, which the portrait manager creates for a preset: its camera draws the portraits into its texture
        // (nothing is drawn), its blank material shows them.
        static Transform PortraitRendererPrefab()
        {
            Resources.Register("AnimatedPortraitRenderer", () =>
            {
                var renderer = new GameObject("AnimatedPortraitRenderer");
                renderer.AddComponent<Camera>();
                Script(renderer, "AnimatedPortraitRenderer", ("PresetCollection", Resources.Load<AnimatedPortraitPresetCollection>("Gui/AnimatedPortraitPresets")),
                    ("FallbackMaterial", new Material("Blank") { name = "Portrait" }));
                return renderer;
            });
            return Resources.Load<GameObject>("AnimatedPortraitRenderer").transform;
        }

        // The game's ancillaries, each on a child of the game prefab, which the game ignites.
        static readonly string[] GameAncillaries =
        {
            "GameEntityRepository", "PlayerRepository", "PiratesManager", "PlayerControllerRepository", "PathfindingManager", "PositioningService", "VisibilityController",
            "NodesVisibilityManager", "NodeEffectRepository", "ColonizedStarSystemRepository", "ConstellationStatusManager", "ConstructibleRepository",
            "ShipDesignRepository", "PopulationsManager", "Marketplace", "TradingCompanyRepository", "EncounterRepository", "GroundBattleRepository",
            "ServerGroundBattleRepository", "FleetMissionManager", "TimeBubbleRepository", "EternalImprovementManager", "MinorManager",
            "GuardiansManager", "MinigamesManager", "DiplomacyManager", "DiplomaticContractsManager", "DiplomaticAlliancesManager", "DiplomaticWarsManager",
            "DiplomaticPressureManager", "ContextualDiplomacyManager", "CoordinationRequestsManager", "QuestManager", "TutorialManager", "VictoryManager",
            "GuiNotificationManager",
        };

        // The camera that the galaxy is seen through, with the hook that serves it to the renderers.
        static Camera WorldCamera()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            Script(camera.gameObject, "CameraPreRenderHookHandler");
            // The camera of the always activated context (RendererContextIndex), whose hook the GPU colours evolve on.
            Script(Child(camera.gameObject, "AllwaysActivatedCamera").AddComponent<Camera>().gameObject, "CameraPreRenderHookHandler", ("rendererContextIndex", 5));
            // The camera of the galaxy's scan views (RendererContextIndex.GalaxyScanView), whose quads draw the systems' figures.
            Script(Child(camera.gameObject, "GalaxyScanViewCamera").AddComponent<Camera>().gameObject, "CameraPreRenderHookHandler", ("rendererContextIndex", 4));
            return camera;
        }

        // The galaxy view's ancillaries, each on a child of the technique prefab, which the technique ignites.
        static readonly string[] TechniqueAncillaries = { "GalaxyEntityMapping", "GalaxyEntityCulling", "DiskRendererManagerDispatcher", "CurvedLineRendererManager", "LineRendererManager", "GalaxyEntityFactory", "GalaxyLayerController", "VisibleDockingSlotRepository",
            "GuiSelectedGarrisonsRepository", "VisibleGalaxyFleetRepository", "VisibleGalaxyHangarRepository" };

        // The galaxy view's default technique, which the galaxy view instantiates once the runtime is loaded.
        static GameObject TechniquePrefab()
        {
            Resources.Register("GalaxyViewTechniqueDefault", () =>
            {
                var technique = new GameObject("GalaxyViewTechnique");
                Script(technique, "GalaxyViewTechniqueDefault", ("Name", "Default"));
                foreach (var ancillary in TechniqueAncillaries)
                    Script(Child(technique, ancillary), ancillary);
                // The layer controller's descriptors, the layers that the top title's scan label names (TopTitlePanel), and its one layer,
                // which each swap tells (SwapLayerDescriptor).
                var layerController = technique.GetComponentInChildren<GalaxyLayerController>();
                Field(typeof(GalaxyLayerController), "layerDescriptors").SetValue(layerController, new[] { "PaintingLayer", "GalaxyMapLayer", "InformativeGalaxyLayer",
                    "ConstellationLayer", "SystemsLayer", "SystemLayer", "SystemOverviewLayer", "SystemManagementLayer", "PlanetOverviewLayer" }.Select(name =>
                    {
                        var descriptor = new LayerDescriptor();
                        Field(typeof(LayerDescriptor), "name").SetValue(descriptor, name);
                        return descriptor;
                    }).ToArray());
                Script(Child(layerController.gameObject, "WormholeLayer"), "WormholeLayer");
                // The disks' renderers, by manager index: the vision ranges' (0) and the influence ranges' (1).
                var disks = technique.transform.Find("DiskRendererManagerDispatcher").gameObject;
                Script(disks, "DiskRendererManager");
                Script(disks, "DiskRendererManager", ("managerIndex", 1));
                // The fleets' paths, drawn with the curved lines' one material, and the portal on them: missing art, blank placeholders.
                var pathCurve = new Material("Blank") { name = "PathCurve" };
                Field(typeof(CurvedLineRendererManager), "parameters").SetValue(technique.GetComponentInChildren<CurvedLineRendererManager>(), new CurvedLineRenderer.Parameters { Materials = new[] { pathCurve } });
                // The straight lines (the diplomatic scan view's links between the empires' centres), with one blank material.
                Field(typeof(LineRendererManager), "materials").SetValue(technique.GetComponentInChildren<LineRendererManager>(), new[] { new Material("Blank") { name = "Line" } });
                var paths = Child(technique, "PathRenderer");
                var portal = Child(paths, "Portal");
                portal.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material("Blank") { name = "Portal" } };
                Script(paths, "PathRenderer", ("pathCurveMaterial", pathCurve), ("portalPrefab", portal));
                // The circles (planets' orbits), drawn without the instancing renderer.
                Script(Child(technique, "CircleRendererManager"), "CircleRendererManager", ("disableInstancing", true));
                // The scan views' quads.
                Script(Child(technique, "QuadRendererManager"), "QuadRendererManager", ("rendererContextIndex", 4));
                // The systems' yields in the scan view (the star systems hand theirs to it, the overview's labels take their radii from it).
                Script(Child(technique, "FIDSIRendererManager"), "FIDSIRendererManager");
                // The battle's procedural lines (a selected ship's box), with one blank material.
                var shipSelection = new ProceduralGeometryMaterial(new Material("Blank") { name = "ShipSelection" }, MeshTopology.Lines, 2, 1, UnityEngine.Rendering.CameraEvent.AfterForwardOpaque);
                Field(typeof(ProceduralGeometryMaterial), "identifier").SetValue(shipSelection, "ShipSelection");
                Script(Child(technique, "ProceduralGeometryRendererManager"), "ProceduralGeometryRendererManager", ("materials", new System.Collections.Generic.List<ProceduralGeometryMaterial> { shipSelection }));
                return technique;
            });
            return Resources.Load<GameObject>("GalaxyViewTechniqueDefault");
        }

        // The game prefab that the game manager instantiates: the game and its ancillaries.
        static GameObject GamePrefab()
        {
            Resources.Register("Game", () =>
            {
                var game = new GameObject("Game");
                Script(game, "Game");
                foreach (var ancillary in GameAncillaries)
                    Script(Child(game, ancillary), ancillary);
                return game;
            });
            return Resources.Load<GameObject>("Game");
        }

        // A prefab that a scene references: an asset out of the scene, holding its script.
        static GameObject Prefab(string path, string scriptName)
        {
            RegisterPrefab(path, scriptName);
            return Resources.Load<GameObject>(path);
        }

        static void RegisterPrefab(string path, string scriptName) => Resources.Register(path, () =>
        {
            var prefab = new GameObject(Path.GetFileName(path));
            Script(prefab, scriptName);
            return prefab;
        });

        // A GUI window's prefab: the window's script on its AgeTransform, and the parts that its serialized fields name, each a child
        // (its path: the fields from the window down) holding its script on its own AgeTransform, and the scripts beside it that its
        // name lists after a "+" (a control's tooltip); then what the asset gives the window's parts beyond their scripts.
        static void RegisterWindow(string path, string scriptName, params (string Path, string Script)[] parts) => Resources.Register(path, () =>
        {
            var window = new GameObject(Path.GetFileName(path));
            var components = new System.Collections.Generic.Dictionary<string, Component> { [""] = Part(window, scriptName) };
            foreach (var part in parts)
            {
                int slash = part.Path.LastIndexOf('/');
                var owner = components[slash < 0 ? "" : part.Path.Substring(0, slash)];
                string field = part.Path.Substring(slash + 1);
                // A part named by a prefab path is that prefab, an asset out of the window (a table's item); no script, an empty slot.
                var prefab = part.Script?.Contains('/') == true ? Resources.Load<GameObject>(part.Script) : null;
                components[part.Path] = part.Script == null ? null : prefab != null ? prefab.transform : Part(Child(owner.gameObject, field), part.Script);
                // A part that a [GuiBound] property names is found by its name when the window loads (GuiBoundAttribute.BindAllProperties).
                // (A field of the same name, as the load and save window's main container, is set.)
                if (owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public) != null
                    || owner.GetType().GetProperty(field, BindingFlags.Instance | BindingFlags.NonPublic)?.IsDefined(typeof(GuiBoundAttribute), true) != true)
                {
                    FieldInfo fieldInfo = Field(owner.GetType(), field);
                    fieldInfo.SetValue(owner, Value(fieldInfo.FieldType, components[part.Path], fieldInfo.GetValue(owner)));
                }
                if (PartValues.TryGetValue(path + "/" + part.Path, out var values))
                    values(components[part.Path]);
            }
            if (PartValues.TryGetValue(path, out var windowValues))
                windowValues(components[""]);
            return window;
        });

        // The custom faction panel's drop lists, which show their items' labels.
        static readonly string[] CustomFactionDropLists = { "DetailsPanel/GameplayAffinityDroplist", "DetailsPanel/VisualAffinityDroplist",
            "StartSetupPanel/GovernmentDroplist", "StartSetupPanel/HomePlanetDroplist", "PopulationPanel/IconDroplist", "PopulationPanel/MajorTraitsDroplist",
            "PopulationPanel/Minor1TraitsDroplist", "PopulationPanel/Minor2TraitsDroplist", "PopulationPanel/EmpireCollectionDroplist",
            "PopulationPanel/PrimaryBonusDroplist", "PopulationPanel/SecondaryBonusDroplist" };

        // A battle's play card's parts, under the path given ("" for the card's own prefab).
        static (string Path, string Script)[] BattlePlayCard(string path) => new[] { (path + "MyDraggableItem", "DraggableItem"),
            (path + "MyDraggableItem/DragArea", "AgeControlDragArea"), (path + "MyDraggableItem/Content", "AgeTransform"), (path + "DragFrame", "AgeTransform"),
            (path + "MainGroup", "AgeTransform"), (path + "Toggle", "AgeControlToggle"), (path + "PlayTitle", "AgePrimitiveLabel"), (path + "FlotillaRangeIndicators", "AgeTransform"),
            (path + "FamilyIcon", "AgePrimitiveImage+AgeTooltip"), (path + "FamilyEffectsMapper", "GuiEffectMapper"), (path + "FamilyEffectsMapper/EffectLinesTable", "AgeTransform"),
            (path + "NoEffectsLabel", "AgePrimitiveLabel"), (path + "EffectsBackground", "AgePrimitiveImage"), (path + "EmptyGroup", "AgeTransform"),
            (path + "EmptyFrame", "AgePrimitiveFrame"), (path + "LockedGroup", "AgeTransform"), (path + "Tooltip", "AgeTooltip") };

        // A planet's discovery label (a star system's discovery, a colonisation's movie): its title and lines typed out, its
        // anomalies', deposits' and curiosities' tables, whose items are typed out too, and its scores.
        static (string Path, string Script)[] DiscoveryPlanetLabel()
        {
            RegisterWindow("Gui/PlanetDiscoveryItem", "AgePrimitiveLabel+AgeModifierTypewriter");
            return new[] { ("PlanetLabel", "PlanetLabel_SystemDiscovery"), ("PlanetLabel/ContentTable", "AgeTransform"), ("PlanetLabel/PlanetAnomaliesTable", "AgeTransform"),
                ("PlanetLabel/ResourceDepositsGroup", "AgeTransform"), ("PlanetLabel/PlanetCuriositiesTable", "AgeTransform"), ("PlanetLabel/FidsScoreTable", "AgeTransform"),
                ("PlanetLabel/FidsScoreLinePrefab", "Gui/FidsScoreLine") }
                .Concat(new[] { "PlanetTitle", "UniqueSubtitle", "PlanetSizeAndType", "PlanetStatus", "HostilePresenceTitle" }.Select(label => ("PlanetLabel/" + label, "AgePrimitiveLabel+AgeModifierTypewriter")))
                .Concat(new[] { "PlanetAnomalyItemPrefab", "PlanetCuriosityItemPrefab", "ResourceDepositPrefab" }.Select(item => ("PlanetLabel/" + item, "Gui/PlanetDiscoveryItem"))).ToArray();
        }

        // A quest's lore, objective title, and rewards and podium tables, in a quest window.
        // A planet's constructibles panel (its infrastructure, anomaly reductions or terraformations), opened by a planet card's or label's button.
        static (string Path, string Script)[] PlanetConstructiblePanel(string path) => new[] { (path, "PlanetConstructiblePanel"),
            (path + "/PanelAnimator", "AgeTransform+AgeModifierSet"), (path + "/TitleGroup", "AgeTransform"), (path + "/TitleLabel", "AgePrimitiveLabel"),
            (path + "/ConstructibleTable", "AgeTransform"), (path + "/ConstructiblePrefab", "Gui/StarSystemConstructibleItem") };

        // A senator card's parts (SenatorBaseCard's: its portrait, politics and experience), which the senate's, the candidates' and the
        // seated senators' cards hold.
        static readonly (string Path, string Script)[] SenatorBaseCardParts = { ("SenatorImage", "AgePrimitiveImage"), ("PortraitTooltip", "AgeTooltip"),
            ("PoliticsTooltip", "AgeTooltip"), ("ExperienceTooltip", "AgeTooltip"), ("PoliticsNameLabel", "AgePrimitiveLabel"), ("PoliticsExperienceLabel", "AgePrimitiveLabel"),
            ("PoliticsExperienceGaugeBackground", "AgeTransform"), ("PoliticsExperienceGauge", "AgeTransform"), ("HeroExperienceGroup", "AgeTransform"),
            ("ExperienceGauge", "ProgressCircularGauge"), ("LevelLabel", "AgePrimitiveLabel"), ("AnimatedPortraitDisplay", "AnimatedPortraitDisplay") };

        // The election window's panels, under the path given: the election action and candidate, the systems' votes, the seated senators.
        // The before panel: a candidate card a politics, the election actions' toggles, the chosen politics' laws (Gui/LawCard), the
        // empire's money and influence.
        static (string Path, string Script)[] ElectionBeforePanel(string path)
        {
            RegisterWindow("Gui/CandidateCard", "CandidateCard", new[] { ("Toggle", "AgeControlToggle"), ("NameLabel", "AgePrimitiveLabel"),
                ("SurveySupportLabel", "AgePrimitiveLabel"), ("HighlightTarget", "GuiHighlightShapeTarget") }.Concat(SenatorBaseCardParts).ToArray());
            return new[] { (path, "ElectionBeforePanel"), (path + "/PanelTitleLabel", "AgePrimitiveLabel"), (path + "/CandidateCardPrefab", "Gui/CandidateCard"),
                (path + "/ElectionActionTogglePrefab", "Gui/ElectionActionToggle"), (path + "/CandidateCardsTable", "AgeTransform"),
                (path + "/ElectionActionsGroup", "AgeTransform"), (path + "/ElectionActionTogglesTable", "AgeTransform"), (path + "/PoliticsLawsGroup", "AgeTransform"),
                (path + "/PoliticsLawsTable", "AgeTransform"), (path + "/PoliticsLawPrefab", "Gui/LawCard"), (path + "/PoliticsLawsScrollView", "AgeControlScrollView"),
                (path + "/ShowPoliticsLawsButton", "AgeControlButton+GuiButtonAligner"), (path + "/ShowPoliticsLawsLabel", "AgePrimitiveLabel"),
                (path + "/HidePoliticsLawsButton", "AgeControlButton"), (path + "/EmpireResourcesGroup", "AgeTransform"), (path + "/EmpireMoneyLabel", "AgePrimitiveLabel"),
                (path + "/EmpireInfluenceLabel", "AgePrimitiveLabel"), (path + "/ElectionActionTogglesHighlightContainer", "AgeTransform") };
        }
        // The local panel: each system's votes (a politics' gauge of its support so far and in the system, the system's
        // representatives a politics, the electors' gauge, a graduation a system under the cursor, the previous and next system
        // buttons), the systems' carousel and the galaxy overview of the identified systems (both blank placeholders: rendering).
        static (string Path, string Script)[] ElectionLocalPanel(string path)
        {
            RegisterWindow("Gui/PoliticsCumulativeSupportGauge", "PoliticsCumulativeSupportGauge", ("Gauge", "ProgressGauge"),
                ("Gauge/MainGauge", "AgeTransform"), ("Gauge/PositiveDiffGauge", "AgeTransform"), ("Gauge/NegativeDiffGauge", "AgeTransform"),
                ("PoliticsIconImage", "AgePrimitiveImage"));
            RegisterWindow("Gui/ElectionSystemGraduation", "AgeTransform+AgePrimitiveImage");
            RegisterWindow("Gui/SystemRepresentativeItem", "Cyrotor.Unity.Framework.SystemRepresentativeItem+AgeTooltip", ("ClassIcon", "AgePrimitiveImage"), ("ProbabilityLabel", "AgePrimitiveLabel"));
            // Beside its politics' support, the systems' carousel: its display and 3D view (a camera that draws nothing, blank
            // materials and meshes, linear curves); and the galaxy overview, whose primitives' renderer draws nothing either.
            PartValues["Gui/ElectionModalWindow/" + path + "/PoliticsSupportGroup"] = group =>
            {
                var panel = group.transform.parent.gameObject;
                var view = Child(panel, "SystemsView");
                view.AddComponent<Camera>();
                var linear = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                var blank = new Material("Blank") { name = "ElectorOverview" };
                var systemsView = Script(view, "ElectorOverviewSystemsView", ("Origin", view.transform),
                    ("CarouselParams", new ElectorOverviewSystemsView.CarouselParameters { MaxSystemCount = 5, SpreadAngle = 0.5f, Speed = 2f, ExitingSpeed = 2f,
                        SmallMoveCurve = linear, LargeMoveCurve = linear, ScalingCurve = linear }),
                    ("RenderingParams", new ElectorOverviewSystemsView.RenderingParameters { TextureSize = new Vector2(4f, 4f), ViewRadius = 1f, PlanetMat = blank,
                        PlanetHighlighMat = blank, OrbitMat = blank, MothershipMat = blank, PlaceholderSunMaterial = blank, PlaceholderSunMesh = new Mesh(),
                        PlaceholderPlanetMesh = new Mesh(), DetachedMothership = new(), AttachedMothership = new() }),
                    ("HighlightParams", new ElectorOverviewSystemsView.HighlightParameters { Speed = 2f, FadeCurve = linear }));
                Script(Part(Child(panel, "SystemsViewDisplay"), "AgePrimitiveTexture").gameObject, "ElectorOverviewDisplay", ("View", systemsView));
                var galaxy = Child(panel, "GalaxyOverview");
                var renderer = Script(galaxy, "GuiPrimitiveRendererManager");
                Field(typeof(GuiPrimitiveRendererManager), "materials").SetValue(renderer, new[] { blank });
                var overview = (ElectionGalaxyOverview)Part(galaxy, "ElectionGalaxyOverview");
                overview.PrimitiveRenderer = (GuiPrimitiveRendererManager)renderer;
                overview.CursorTransform = (AgeTransform)Part(Child(galaxy, "Cursor"), "AgeTransform+AgeModifierSet");
                overview.GalaxyBackgroundImage = (AgePrimitiveImage)Part(Child(galaxy, "GalaxyBackgroundImage"), "AgePrimitiveImage");
            };
            return new[] { (path, "ElectionLocalPanel"), (path + "/PanelTitleLabel", "AgePrimitiveLabel"),
                (path + "/PoliticsCumulativeSupportGaugePrefab", "Gui/PoliticsCumulativeSupportGauge"), (path + "/ElectionSystemGraduationPrefab", "Gui/ElectionSystemGraduation"),
                (path + "/SystemRepresentativeItemPrefab", "Gui/SystemRepresentativeItem"), (path + "/PoliticsCumulativeSupportGaugesTable", "AgeTransform"),
                (path + "/StarSystemNameLabel", "AgePrimitiveLabel"), (path + "/StarSystemIndexLabel", "AgePrimitiveLabel"), (path + "/SystemRepresentativeTable", "AgeTransform"),
                (path + "/TotalElectorsValue", "AgePrimitiveLabel"), (path + "/PreviousRepresentativesGauge", "AgeTransform"), (path + "/SystemRepresentativesGauge", "AgeTransform"),
                (path + "/RemainingRepresentativesGauge", "AgeTransform"), (path + "/ElectionSystemGraduationsTable", "AgeTransform"),
                (path + "/ElectionSystemCursorModifierPosition", "AgeModifierPosition"), (path + "/PoliticsSupportGroup", "AgeTransform"),
                (path + "/PreviousSystemButton", "AgeTransform+AgeControlButton"), (path + "/NextSystemButton", "AgeTransform+AgeControlButton") };
        }
        static (string Path, string Script)[] ElectionFinalPanel(string path)
        {
            // A seated senator's card: its politics, experience and portrait (a senator card's), its support's gauges (the second, the
            // votes redirected to it, grows after the first) and the redirected votes; an action outcome's line.
            RegisterWindow("Gui/WinnerSenatorCard", "WinnerSenatorCard", SenatorBaseCardParts.Concat(new[] { ("NameTooltip", "AgeTooltip"), ("PoliticsIconImage", "AgePrimitiveImage"), ("PoliticsExperienceGaugeGain", "AgeTransform"),
                ("SupportCircularGaugeModifierSet", "AgeModifierSet+AgePrimitiveSector"), ("SecondarySupportCircularGaugeModifierSet", "AgeModifierSet+AgePrimitiveSector"),
                ("AdditionalPoliticsGroup", "AgeTransform+AgeModifierSet"), ("AdditionalPoliticsLine", "AgePrimitiveLineRadial"), ("AdditionalPoliticsContainer", "AgeTransform") }).ToArray());
            RegisterWindow("Gui/ElectionActionOutcomeLine", "ElectionActionOutcomeLine", ("OutcomeTitleLabel", "AgePrimitiveLabel"));
            return new[] { (path, "ElectionFinalPanel"), (path + "/PanelTitleLabel", "AgePrimitiveLabel"), (path + "/WinnerSenatorCardsTable", "AgeTransform"),
                (path + "/WinnerSenatorCardPrefab", "Gui/WinnerSenatorCard"), (path + "/UnlockedLawsGroup", "AgeTransform"), (path + "/NoNewLawsLabel", "AgePrimitiveLabel"),
                (path + "/UnlockedLawLinesTable", "AgeTransform"), (path + "/UnlockedLawScrollView", "AgeControlScrollView"), (path + "/UnlockedLawLinePrefab", "Gui/LawCard"),
                (path + "/ElectionActionOutcomesGroup", "AgeTransform"), (path + "/ElectionActionOutcomesTable", "AgeTransform"),
                (path + "/ElectionActionOutcomeLinePrefab", "Gui/ElectionActionOutcomeLine"), (path + "/ActionOutcomesLabel", "AgePrimitiveLabel+AgeTooltip"),
                (path + "/NoActionOutcomesLabel", "AgePrimitiveLabel+AgeTooltip") };
        }

        static (string Path, string Script)[] QuestLoreGroup(string path) => new[] { (path, "QuestLoreGroup"), (path + "/QuestLoreSW", "AgeControlScrollView"),
            (path + "/LabelsTable", "AgeTransform"), (path + "/QuestLoreLabel", "AgePrimitiveLabel+AgeModifierTypewriter"), (path + "/ObjectiveLoreSeparator", "AgeTransform"),
            (path + "/ObjectiveLoreLabel", "AgePrimitiveLabel+AgeModifierTypewriter"), (path + "/OutcomeLoreSeparator", "AgeTransform"), (path + "/OutcomeLoreLabel", "AgePrimitiveLabel+AgeModifierTypewriter") };
        static (string Path, string Script)[] QuestObjectiveTitle(string path) => new[] { (path, "QuestObjectiveTitle"), (path + "/ObjectiveIcon", "AgePrimitiveImage"),
            (path + "/ObjectiveTitle", "AgePrimitiveLabel"), (path + "/ObjectiveTooltip", "AgeTooltip"), (path + "/ShowLocationButton", "AgeControlButton"),
            (path + "/ShowLocationHighlight", "AgeTransform") };
        static (string Path, string Script)[] QuestRewards(string path) => new[] { (path + "RewardsTable", "QuestRewardsTable"),
            (path + "RewardsTable/RewardsTable", "AgeTransform"), (path + "RewardsTable/RewardPrefab", "Gui/QuestRewardItem"), (path + "PodiumTable", "QuestPodiumTable"),
            (path + "PodiumTable/PodiumLineTable", "AgeTransform") };

        // A hero's card's parts, under the path given ("" for the card's own prefab): the academy's cards, the hero inspection window's.
        static (string Path, string Script)[] HeroCard(string path) => new[] { (path + "Toggle", "AgeControlToggle"), (path + "ContentModifier", "AgeModifierSet"),
            (path + "PortraitImage", "AgePrimitiveImage"), (path + "NameLabel", "AgePrimitiveLabel"), (path + "PortraitDisplay", "AnimatedPortraitDisplay"),
            (path + "PoliticalLeaderLine", "AgeTransform"), (path + "PoliticalLeaderLabel", "AgePrimitiveLabel"), (path + "ClassLabel", "AgePrimitiveLabel"),
            (path + "PoliticsLabel", "AgePrimitiveLabel"), (path + "AffinityLabel", "AgePrimitiveLabel"), (path + "ClassIcon", "AgePrimitiveImage"),
            (path + "PoliticsIcon", "AgePrimitiveImage"), (path + "AffinityIcon", "AgePrimitiveImage"), (path + "ExperienceGauge", "ProgressCircularGauge"),
            (path + "ExperienceGauge/BackgroundGauge", "AgePrimitiveSector"), (path + "ExperienceGauge/MainGauge", "AgePrimitiveSector"),
            (path + "ExperienceLabel", "AgePrimitiveLabel"), (path + "LevelLabel", "AgePrimitiveLabel"), (path + "UnspentSkillsGroup", "AgeTransform"),
            (path + "UnspentSkillsValue", "AgePrimitiveLabel"), (path + "HealthIcon", "AgePrimitiveImage"), (path + "HealthLabel", "AgePrimitiveLabel"),
            (path + "HeroMasteryPanel", "HeroMasteryPanel"), (path + "HeroMasteryPanel/MasteryLinesContainer", "AgeTransform"),
            (path + "UpkeepLabel", "AgePrimitiveLabel"), (path + "AssignmentGroup", "AgeTransform"), (path + "AssignmentLabel", "AgePrimitiveLabel"),
            (path + "AssignmentIcon", "AgePrimitiveImage"), (path + "Cooldown", "AgeTransform"), (path + "CooldownLabel", "AgePrimitiveLabel"),
            (path + "DescriptionScrollview", "AgeControlScrollView"), (path + "DescriptionLabel", "AgePrimitiveLabel"), (path + "ShipImage", "AgePrimitiveImage"),
            (path + "ShipTitle", "AgePrimitiveLabel"), (path + "HeroTooltip", "AgeTooltip"), (path + "ClassTooltip", "AgeTooltip"),
            (path + "PoliticsTooltip", "AgeTooltip"), (path + "AffinityTooltip", "AgeTooltip"), (path + "AssignmentTooltip", "AgeTooltip"),
            (path + "HealthTooltip", "AgeTooltip"), (path + "ShipTooltip", "AgeTooltip") };

        // A hero's skill tree panel at the path given: its title, skill points and skill trees (the prefabs of the view named).
        static (string Path, string Script)[] SkillTreePanel(string path, string script, string view) => new[] { (path, script + "+AgeModifierSet"),
            (path + "/TitleLabel", "AgePrimitiveLabel"), (path + "/SkillPointsGroup", "AgeTransform"), (path + "/SkillPointsLabel", "AgePrimitiveLabel+AgeModifierSet"),
            (path + "/SkillTreesTable", "AgeTransform"), (path + "/SkillTreePrefab", "Gui/HeroSkillTree" + view + "Item") };

        // A ship design's overview panel (its slots, viewport, stats and bonuses), at the path given: the military screen's, a hero's.
        static (string Path, string Script)[] ShipDesignOverview(string path) => new[] { (path, "ShipDesignOverviewPanel"),
            (path + "/ShipDesignSlotItemPrefab", "Gui/ShipDesignOverviewSlotItem"), (path + "/ShipDesignSlotItemsContainer", "AgeTransform"),
            (path + "/ShipViewport", "AgeTransform"), (path + "/ShipViewportTexture", "AgePrimitiveTexture"), (path + "/TooltipAnchor", "AgeTransform"),
            (path + "/SimpleStatsGroup", "AgeTransform"), (path + "/HealthLabel", "AgePrimitiveLabel+AgeTooltip"),
            (path + "/ManPowerLabel", "AgePrimitiveLabel+AgeTooltip"), (path + "/OffensivePowerLabel", "AgePrimitiveLabel+AgeTooltip"),
            (path + "/DefensivePowerLabel", "AgePrimitiveLabel+AgeTooltip"), (path + "/MovementPointsLabel", "AgePrimitiveLabel"),
            (path + "/CommandPointsLabel", "AgePrimitiveLabel"), (path + "/TitleLabel", "AgePrimitiveLabel"), (path + "/LoadingInfo", "AgeTransform"),
            (path + "/NameLabel", "AgePrimitiveLabel"), (path + "/HullLabel", "AgePrimitiveLabel"), (path + "/HullTooltip", "AgeTooltip"),
            (path + "/SizeLabel", "AgePrimitiveLabel"), (path + "/SizeTooltip", "AgeTooltip"), (path + "/RoleLabel", "AgePrimitiveLabel"),
            (path + "/RoleTooltip", "AgeTooltip"), (path + "/Bonus1Group", "AgeTransform"), (path + "/Bonus1Label", "AgePrimitiveLabel"),
            (path + "/Bonus1Tooltip", "AgeTooltip"), (path + "/Bonus2Group", "AgeTransform"), (path + "/Bonus2Label", "AgePrimitiveLabel"),
            (path + "/Bonus2Tooltip", "AgeTooltip") };

        // A drop list: its current item (a label) and its popup of items.
        static (string Path, string Script)[] DropList(string path) => new[] { (path, "AgeControlDropList"), (path + "/CurrentItem", "AgeTransform+AgePrimitiveLabel"),
            (path + "/PopupMenu", "AgeControlPopup"), (path + "/PopupMenu/Table", "AgeTransform"), (path + "/PopupMenu/ItemTemplate", "AgeTransform") };

        // A garrisons' lozenge on a label: the count of their ships, their roles and empire.
        static (string Path, string Script)[] Lozenge(string path) => new[] { (path, "GarrisonsLabelButton"), (path + "/PulseModifierSet", "AgeModifierSet"),
            (path + "/ShipCountLabel", "AgePrimitiveLabel"), (path + "/LozengeChevronImage", "AgePrimitiveImage"), (path + "/ExplorationShipIcon", "AgeTransform"),
            (path + "/ColonyShipIcon", "AgeTransform"), (path + "/DestructionModuleIcon", "AgeTransform") };

        // A key's groups, one a state ("Technology" + "Queued" + "Group"), each with the same parts.
        static System.Collections.Generic.IEnumerable<(string Path, string Script)> KeyGroups(string kind, string script, string[] states, params (string Path, string Script)[] parts) =>
            states.Select(state => kind + state + "Group").SelectMany(group => parts.Select(part => (group + "/" + part.Path, part.Script)).Prepend((group, script)));

        // What a part's field holds: the part (its object, for a field of a game object), or an array of the parts listed under its name, in their order (the chat's one tab,
        // the new game screen's setting items by control type).
        static object Value(Type fieldType, Component part, object current)
        {
            // A list (as a window's gauge tooltips) holds its parts as an array does.
            if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
            {
                var list = (System.Collections.IList)(current ?? Activator.CreateInstance(fieldType));
                list.Add(part);
                return list;
            }
            if (!fieldType.IsArray)
                return fieldType == typeof(GameObject) ? part.gameObject : part;
            var before = (Array)current ?? Array.CreateInstance(fieldType.GetElementType(), 0);
            var items = Array.CreateInstance(fieldType.GetElementType(), before.Length + 1);
            before.CopyTo(items, 0);
            items.SetValue(part, before.Length);
            return items;
        }

        // The serialized values that a window's prefab holds on some of its parts (its path and the part's path): a label's font
        // (a blank placeholder) where the code measures text, the animation of a label's text where the code fills its values, the
        // technology screen's viewport, which moves and zooms through its modifier set (its position, then its zoom controller's value),
        // the end-turn timers' arcs, whose end angle runs down with the time left, the players' list, which fades in and out, the
        // options' and the custom faction panel's drop lists and the design window's hulls, which show their items' labels,
        // the academy's hero cards, which scroll to the chosen one, and the pirates' window's portrait display, which takes the portraits' preset.
        static readonly Action<Component> ManpowerCurve = curve =>
        {
            for (int point = 0; point < 4; point++)
                ((AgePrimitiveCurve)curve).AddPoint(new AgePrimitiveCurve.CurvePoint());
        };
        static readonly Action<Component> BlankFont = label => Field(typeof(AgePrimitiveLabel), "font").SetValue(label, ScriptableObject.CreateInstance<AgeFont>());
        // A technology stage's sector or arc, which unfolds from its middle to its two bounds.
        static Action<Component> Unfold(string className) => part => part.GetComponent<AgeModifierSet>().ModifierItems =
            new[] { Interpolation(className, "MinAngle"), Interpolation(className, "MaxAngle") };
        // A technology's unlocks, which fade in and out.
        static readonly Action<Component> Fade = part => part.GetComponent<AgeModifierSet>().ModifierItems = new[] { Interpolation("AgeTransform", "Alpha") };
        static readonly Action<Component> PointsLabel = label => label.GetComponent<AgeModifierSet>().ModifierItems =
            new[] { Animation("AgeTransform", "Alpha", AgeModifierMode.Append, "valuesFloat", new float[2]) };
        static readonly Action<Component> TimerArc = arc => arc.GetComponent<AgeModifierSet>().ModifierItems = new[] { Interpolation("AgePrimitiveArc", "MaxAngle") };
        static readonly Action<Component> RequestToggle = toggle =>
        {
            var panel = toggle.GetComponentInParent<RequestsListPanel>();
            panel.Toggles = panel.Toggles.Append(toggle.GetComponent<AgeControlToggle>()).ToArray();
        };
        static readonly Action<Component> ShowLabels = dropList => ((AgeControlDropList)dropList).ShowLabels = true;
        static readonly Action<Component> BlankImage = image => Field(typeof(AgePrimitiveImage), "image").SetValue(image, new Texture2D(4, 4) { name = image.name });
        static readonly System.Collections.Generic.Dictionary<string, Action<Component>> PartValues = new(CustomFactionDropLists.ToDictionary(
            dropList => "Gui/CustomFactionPanel/" + dropList, dropList => ShowLabels))
        {
            ["Gui/GameOverlayWindow/TopTitlePanel/TitleLabel"] = BlankFont,
            // The empire banner's buyout button, which pays in empire points.
            ["Gui/GameOverlayWindow/EmpireBanner/BuyoutButton"] = button => ((BuyoutButton)button).Resource = BuyoutButton.ResourceType.EmpirePoint,
            ["Gui/ResearchQueueItem/TurnsLabel"] = BlankFont,
            // A hero's card's content, which the hero selection window reads for its margins' animations (none).
            ["Gui/HeroDetailedCard/ContentModifier"] = content => ((AgeModifierSet)content).ModifierItems = new AgeModifierItem[0],
            // The pirates' diplomacy window's portrait display, which takes the portraits' preset.
            ["Gui/PirateDiplomacyModalWindow/PortraitDisplay"] = display =>
            {
                Field(typeof(AnimatedPortraitPresetRef), "collection").SetValue(((AnimatedPortraitDisplay)display).PresetRef, Resources.Load<AnimatedPortraitPresetCollection>("Gui/AnimatedPortraitPresets"));
                Field(typeof(AnimatedPortraitPresetRef), "presetName").SetValue(((AnimatedPortraitDisplay)display).PresetRef, "Default");
            },
            // The pirates' diplomacy window's next fleet panel, whose height follows its ships' table.
            ["Gui/PirateDiplomacyModalWindow/NextFleetInfoModifierSet"] = part => ((AgeModifierSet)part).ModifierItems = new[] { Interpolation("AgeTransform", "Height") },
            // The manpower panel's curves, each from its troop type's arc to its row, through the four points that the panel places.
            ["Gui/MilitaryManPowerSidePanel/InfantryCurve"] = ManpowerCurve,
            ["Gui/MilitaryManPowerSidePanel/TankCurve"] = ManpowerCurve,
            ["Gui/MilitaryManPowerSidePanel/PlaneCurve"] = ManpowerCurve,
            // The scan view's rank histogram's ordinate, marked from a step below its lowest count to one above its highest, which its lines
            // are placed on (its abscissa, the turns, spans them as they are).
            ["Gui/StarSystemOverviewScanViewWindow/InfoPanel/GlobalRankHistogram/OrdinateAxis"] = axis =>
                (((GuiGraphAxis)axis).MinValueIsMinStep, ((GuiGraphAxis)axis).MaxValueIsMaxStep) = (true, true),
            // A system's scan view's planet label's underline, through the three points that the label places.
            ["Gui/PlanetLabel_SystemManagementScanView/PlanetTitleUnderline"] = curve =>
            {
                for (int point = 0; point < 3; point++)
                    ((AgePrimitiveCurve)curve).AddPoint(new AgePrimitiveCurve.CurvePoint());
            },
            // A technology suggested in the technology notification enters late after the one before it (its two animations).
            ["Gui/TechnologyItem2"] = item => item.GetComponent<AgeModifierSet>().ModifierItems =
                new[] { Interpolation("AgeTransform", "Alpha"), Interpolation("AgeTransform", "Y") },
            ["Gui/TechnologyItem2/TurnsLabel"] = BlankFont,
            // A quest choice's card enters late after the one before it (its modifier set).
            ["Gui/QuestChoiceItem"] = item => ((QuestChoiceItem)item).ModifierSet = item.GetComponent<AgeModifierSet>(),
            // The main menu's entrance: its entries slide in over a second, their labels fade in half a second after, at twice the
            // slide's pace (without these timings the labels' delays were not numbers and their animations never ended).
            ["Gui/MainMenuScreen"] = screen =>
            {
                MainMenuScreen menu = (MainMenuScreen)screen;
                (menu.TchouTchouDuration, menu.TextFadeBaseDelay, menu.TextFadeInDuration, menu.TextFadeInSpeed) = (1f, 0.5f, 0.5f, 2f);
            },
            // The narrative screen's filters (a toggle a quest state) switch the list.
            ["Gui/NarrativeScreen"] = screen =>
            {
                NarrativeScreen narrative = (NarrativeScreen)screen;
                (narrative.QuestFilteringRadioGroup.TogglesTable, narrative.QuestFilteringRadioGroup.OnSwitchObject, narrative.QuestFilteringRadioGroup.OnSwitchMethod) =
                    (narrative.QuestSelectionTogglesTable, narrative.gameObject, "OnCategoryToggle");
            },
            // The score screen's figures (a toggle each) switch the figure that its graphs chart; its empires' toggles, the empire shown.
            ["Gui/VictoryScreen"] = screen =>
            {
                VictoryScreenScoresPanel scores = (VictoryScreenScoresPanel)((VictoryScreen)screen).Panels[1];
                VictoryScreenGraphSection graphs = scores.Graphs;
                (graphs.FigureSelector.TogglesTable, graphs.FigureSelector.OnSwitchObject, graphs.FigureSelector.OnSwitchMethod) = (graphs.FigureTogglesTable, graphs.gameObject, "OnToggleCb");
                (scores.EmpireRadioGroup.OnSwitchObject, scores.EmpireRadioGroup.OnSwitchMethod) = (scores.gameObject, "OnEmpireSelectedCb");
            },
            // The choices' radio group switches between the cards' toggles and tells the choice panel; the chosen one's animation.
            ["Gui/QuestBegunNotificationWindow"] = window =>
            {
                QuestChoicePanel panel = ((QuestBegunNotificationWindow)window).QuestChoicePanel;
                panel.SelectedChoiceModifier.ModifierItems = new[] { new AgeModifierItem() };
                (panel.ChoicesRadioGroup.TogglesTable, panel.ChoicesRadioGroup.OnSwitchObject, panel.ChoicesRadioGroup.OnSwitchMethod) = (panel.ChoicesTable, panel.gameObject, "OnObjectiveSelected");
            },
            ["Gui/CuriosityDiscoveredNotificationWindow/NotificationDescription"] = label => label.GetComponent<AgeModifierSet>().ModifierItems = new[] { new AgeModifierItem() },
            ["Gui/CuriosityEffectItem"] = item => item.GetComponent<AgeModifierSet>().ModifierItems = new AgeModifierItem[0],
            ["Gui/TechnologyItem2/TechnologyUnlocksContainer"] = Fade,
            ["Gui/TechnologyItem2/TechnologyUnlockArcsContainer"] = Fade,
            ["Gui/TechnologyStageItem/StageNumber"] = BlankFont,
            ["Gui/TechnologyStageItem/BottomShadow"] = Unfold("AgePrimitiveSector"),
            ["Gui/TechnologyStageItem/Arcs"] = Unfold("AgePrimitiveArc"),
            ["Gui/TechnologyStageItem/BackgroundSector"] = Unfold("AgePrimitiveSector"),
            ["Gui/ConstellationLabel/ConstellationNameLabel"] = BlankFont,
            ["Gui/StarSystemLabel/StarSystemNameGroup"] = group =>
            {
                var layers = group.GetComponent<LabelMetaModifier>();
                layers.LayerDescriptorNames = new System.Collections.Generic.List<string> { "InformativeGalaxyLayer", "ConstellationLayer" };
                layers.TargetPositionsWidth = new System.Collections.Generic.List<float> { 0f, 0f };
                layers.TargetAnchorsLeftOffset = new System.Collections.Generic.List<float> { 0f, 0f };
            },
            ["Gui/StarSystemLabel/StarSystemNameLabel"] = BlankFont,
            // A circle for each planet of the system, as many as a system holds at most (the generator's CreateOrbits, 4).
            ["Gui/StarSystemLabel/PlanetCirclesTable"] = table =>
            {
                for (int index = 0; index < 4; index++)
                    UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Gui/PlanetCircleItem"), table.transform);
            },
            // Likewise on the systems list's status cell.
            ["Gui/GuiTableCellSystemStatus/PlanetCirclesTable"] = table => PartValues["Gui/StarSystemLabel/PlanetCirclesTable"](table),
            ["Gui/FleetActionItem/ExecutionStockLabel"] = BlankFont,
            ["Gui/FleetActionItem/DurationLabel"] = BlankFont,
            ["Gui/GameOverlayWindow/PirateMarkPanel/AnimatedTargetingSystemLabel"] = set =>
            {
                Script(set.gameObject, "AgePrimitiveLabel");
                ((AgeModifierSet)set).ModifierItems = new[] { Animation("AgePrimitiveLabel", "Text", AgeModifierMode.Array, "valuesString", new string[4]) };
            },
            ["Gui/EndTurnWindow/CommonTimerArc"] = TimerArc,
            ["Gui/EndTurnWindow/OvertimeTimerArc"] = TimerArc,
            ["Gui/EndTurnWindow/LastPlayerTimerArc"] = TimerArc,
            // The requests panel's attack and defend toggles, which its toggles list holds.
            ["Gui/EndTurnWindow/RequestsListPanel/AttackRequestToggle"] = RequestToggle,
            ["Gui/EndTurnWindow/RequestsListPanel/DefendRequestToggle"] = RequestToggle,
            ["Gui/CoordinationRequestLabel/TextField/Label"] = BlankFont,
            // The hero inspection window's hubs slide in; a skill tree panel's points label holds its animation (appended: a still one); a skill's item
            // holds an arc for its level (one level, the arcs that its code places for more).
            ["Gui/HeroInspectionModalWindow/HubPanelsTable"] = table => table.GetComponent<AgeModifierSet>().ModifierItems = new[] { Interpolation("AgeTransform", "PixelOffsetLeft") },
            ["Gui/HeroInspectionModalWindow/OverviewPanel/SkillTreeOverviewPanel/SkillPointsLabel"] = PointsLabel,
            ["Gui/HeroInspectionModalWindow/SkillTreeEditionPanel/SkillPointsLabel"] = PointsLabel,
            ["Gui/HeroSkillTreeSkillItem/LevelArcContainer"] = container => Part(Child(container.gameObject, "LevelArc"), "AgePrimitiveArc"),
            ["Gui/AcademyScreen/HeroCardsTable"] = table => table.GetComponent<AgeModifierSet>().ModifierItems = new[] { Interpolation("AgeTransform", "PixelOffsetLeft") },
            ["Gui/EndTurnWindow/PlayersListPanel"] = panel => panel.GetComponent<AgeModifierSet>().ModifierItems =
                new[] { Interpolation("AgeTransform", "Alpha") },
            ["Gui/ScanNodeLabel/NameLabel"] = BlankFont,
            ["Gui/RepresentativesStarSystemSidePanel/PoliticsGaugesGrid"] = grid => Field(typeof(AgePrimitiveImage), "image").SetValue(grid, new Texture2D(4, 4)),
            ["Gui/ModdingScreen/SelectedModPanel/MainContent"] = content => content.GetComponent<AgeModifierSet>().ModifierItems = new[] { Interpolation("AgeTransform", "Alpha") },
            ["Gui/ModdingScreen/SelectedModPanel/NoSelectionContent"] = content => content.GetComponent<AgeModifierSet>().ModifierItems = new[] { Interpolation("AgeTransform", "Alpha") },
            ["Gui/ResourcesExportScreen/ResourceExportPanel"] = panel => ((ResourceExportPanel)panel).ResourcesExportScreen = panel.transform.parent.GetComponent<ResourcesExportScreen>(),
            ["Gui/OptionDropListItem/DropList"] = ShowLabels,
            ["Gui/SettingDropListItem/DropList"] = ShowLabels,
            // The economy screen's luxuries and strategics, and its tabs: the economy and marketplace toggles in its radio group, which
            // switches the screen's tab.
            ["Gui/EconomyScreen/TabsToggleGroup"] = group => { ((GuiRadioGroup)group).OnSwitchObject = group.transform.parent.gameObject; ((GuiRadioGroup)group).OnSwitchMethod = "OnSwitchModeCb"; },
            ["Gui/EconomyScreen/ToggleEconomy"] = toggle => toggle.transform.SetParent(toggle.GetComponentInParent<EconomyScreen>().TabsToggleGroup.TogglesTable.transform),
            ["Gui/EconomyScreen/MarketplaceTabToggle"] = toggle => toggle.transform.SetParent(toggle.GetComponentInParent<EconomyScreen>().TabsToggleGroup.TogglesTable.transform),
            // The empire screen's tabs: the systems and victory toggles in its radio group, which switches the screen's tab (the systems list, then the victory).
            ["Gui/EmpireScreen/TabsToggleGroup"] = group => { ((GuiRadioGroup)group).OnSwitchObject = group.transform.parent.gameObject; ((GuiRadioGroup)group).OnSwitchMethod = "OnSwitchModeCb"; },
            ["Gui/EmpireScreen/ToggleSystems"] = toggle => toggle.transform.SetParent(toggle.GetComponentInParent<EmpireScreen>().TabsToggleGroup.TogglesTable.transform),
            ["Gui/EmpireScreen/ToggleVictory"] = toggle => toggle.transform.SetParent(toggle.GetComponentInParent<EmpireScreen>().TabsToggleGroup.TogglesTable.transform),
            ["Gui/EmpireScreen/VictoryAndPerformancePanel"] = panel =>
            {
                var screen = panel.GetComponentInParent<EmpireScreen>();
                screen.Tabs = new GuiPanel[] { screen.StarSystemsManagementPanel, (GuiPanel)panel };
            },
            ["Gui/EmpireStatusSidePanel/ActiveEffectsTitle"] = BlankFont,
            ["Gui/EconomyScreen/EconomyPanel/LuxuriesPanel"] = panel => ((ResourcesPanel)panel).ResourceTypes = new() { ResourceDefinition.Type.Luxury },
            ["Gui/EconomyScreen/EconomyPanel/StrategicsPanel"] = panel => ((ResourcesPanel)panel).ResourceTypes = new() { ResourceDefinition.Type.Strategic },
            ["Gui/EconomyScreen/MarketplacePanel"] = panel =>
            {
                var screen = panel.GetComponentInParent<EconomyScreen>();
                screen.Tabs = new GuiPanel[] { screen.EconomyPanel, (GuiPanel)panel };
            },
            ["Gui/ShipDesignEditionPanel/HullDropList"] = ShowLabels,
            // The star system screen's feedback of a queued construction, which moves from the item to the queue panel (its third and fourth items).
            ["Gui/StarSystemScreen/ConstructionFeedbackFrame"] = frame => frame.GetComponent<AgeModifierSet>().ModifierItems =
                new[] { new AgeModifierItem(), new AgeModifierItem(), Interpolation("AgeTransform", "X"), Interpolation("AgeTransform", "Y") },
            // The senator cards' lock and empty icons (blank art), which an empty or locked seat shows at their texture's size.
            ["Gui/SenatorCard/LockIcon"] = BlankImage,
            ["Gui/SenatorCard/EmptyIcon"] = BlankImage,
            // A seated senator's support gauges, whose sectors grow to its support.
            ["Gui/WinnerSenatorCard/SupportCircularGaugeModifierSet"] = Unfold("AgePrimitiveSector"),
            ["Gui/WinnerSenatorCard/SecondarySupportCircularGaugeModifierSet"] = Unfold("AgePrimitiveSector"),
            // The senate screen's pie chart, drawn in its viewport: the chart's own transform.
            ["Gui/SenateScreen/PoliticalAssemblyPanel/PoliticalSupportPieChart"] = chart => ((PieChart)chart).AgeTransform = chart.GetComponent<AgeTransform>(),
            // Its 3D chart's four layer elevations, which its renderer reads (Origins[0] to [3]), all at the chart's plane.
            ["Gui/SenateScreen/PoliticalAssemblyPanel/PoliticalSupportPieChart/PieChart3D"] = chart => ((Senate3DPieChart)chart).PieChartParams.Origins = new float[4],
            // The election window's next step button calls OnNextStepCb on the window (on the panel shown, as the window aims it); its skip
            // button asks the window to skip.
            ["Gui/ElectionModalWindow/NextStepButton"] = button => (((AgeControlButton)button).OnActivateObject, ((AgeControlButton)button).OnActivateMethod) =
                (button.transform.parent.gameObject, "OnNextStepCb"),
            ["Gui/ElectionModalWindow/SkipElectionButton"] = button => (((AgeControlButton)button).OnActivateObject, ((AgeControlButton)button).OnActivateMethod) =
                (button.transform.parent.gameObject, "OnCloseScreenCb"),
            ["Gui/BattleSetupNotificationWindow/StartBattleReadyLabel"] = BlankFont,
            ["Gui/MessageBoxWindow/MessageLabel"] = BlankFont,
            ["Gui/MessageBoxWindow/ValidateLabel"] = BlankFont,
            ["Gui/MessageBoxWindow/TimeoutGaugeModifier"] = set => ((AgeModifierSet)set).ModifierItems = new[] { new AgeModifierItem() },
            // The spaceport's markers are its enumerator's own children; its destination blinks until one is set.
            ["Gui/SpaceportSidePanel/SpaceportPopulationEnumerator"] = enumerator => ((PopulationEnumerator)enumerator).PopMarkersContainer = enumerator.GetComponent<AgeTransform>(),
            ["Gui/SpaceportSidePanel/DestinationBlink"] = set => ((AgeModifierSet)set).ModifierItems = new[] { new AgeModifierItem() },
            ["Gui/PlanetCard/HoverModifierSet"] = set => ((AgeModifierSet)set).ModifierItems = new[] { new AgeModifierItem() },
            ["Gui/MainMenuItem/BlurModifierSet"] = set => ((AgeModifierSet)set).ModifierItems = new[]
                { Animation("GuiBlurBackground, Cyrotor.Game", "TintColor", AgeModifierMode.Interpolation, "valuesColor", new Color[2]) },
            ["Gui/TechnologyScreen/Viewport"] = viewport => viewport.GetComponent<AgeModifierSet>().ModifierItems = new[]
            {
                Interpolation("AgeTransform", "X"),
                Interpolation("AgeTransform", "Y"),
                Interpolation("GuiValueController, Cyrotor.Game", "CurrentValue"),
            },
            // The tutorial popup's moves and resizes: its X, its Y and its height.
            ["Gui/TutorialWindow/TutorialPopupPanel"] = panel => panel.GetComponent<AgeModifierSet>().ModifierItems = new[]
            {
                Interpolation("AgeTransform", "X"),
                Interpolation("AgeTransform", "Y"),
                Interpolation("AgeTransform", "Height"),
            },
        };

        // An animation of a property through its values (the array's element type is the property's): from one to the other, or
        // one after the other (the animated dots of a label).
        static AgeModifierItem Animation(string className, string propertyName, AgeModifierMode mode, string valuesField, Array values)
        {
            var item = new AgeModifierItem();
            foreach (var (field, value) in new (string, object)[] { ("targetClassName", className), ("targetPropertyName", propertyName),
                ("targetPropertyTypeName", values.GetType().GetElementType().AssemblyQualifiedName), ("modifierMode", mode), ("numValues", values.Length),
                (valuesField, values) })
                Field(typeof(AgeModifierItem), field).SetValue(item, value);
            return item;
        }

        // An animation of a float property from one value to another.
        static AgeModifierItem Interpolation(string className, string propertyName) => Animation(className, propertyName, AgeModifierMode.Interpolation, "valuesFloat", new float[2]);

        // "Script+Other...": the part's script (what its field holds), then the other scripts on the same object. A modifier set
        // holds one modifier item: the animation whose timings the window's code sets (a still one: no art moves).
        static Component Part(GameObject gameObject, string scriptName)
        {
            var ageTransform = Script(gameObject, "AgeTransform");
            var scripts = scriptName.Split('+');
            var component = scripts[0] == "AgeTransform" ? ageTransform : Script(gameObject, scripts[0]);
            foreach (var other in scripts.Skip(1))
                if (Script(gameObject, other) is AgeModifierSet modifierSet)
                    modifierSet.ModifierItems = new[] { new AgeModifierItem() };
            return component;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        static Component Script(GameObject gameObject, string scriptName, params (string Field, object Value)[] fields)
        {
            Type type = FindScript(scriptName);
            if (type == null)
            {
                Debug.LogWarning("The referenced script (" + scriptName + ") on this Behaviour (" + gameObject.name + ") is missing!");
                return null;
            }
            var component = gameObject.AddComponent(type);
            foreach (var (field, value) in fields)
                Field(type, field).SetValue(component, value);
            Deserialize(component);
            return component;
        }

        // As Unity deserializes a scene: a serialized field (public, or marked SerializeField) that holds no array, list or
        // string holds an empty one, and one of a serializable class (an animation curve, the game's settings) a new one.
        static void Deserialize(Component component)
        {
            for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null)
                        continue;
                    if (field.FieldType.IsArray)
                        field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    else if (field.FieldType == typeof(string))
                        field.SetValue(component, string.Empty);
                    else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                        field.SetValue(component, Activator.CreateInstance(field.FieldType));
                    else if (field.FieldType.IsClass && field.FieldType.IsSerializable && !field.FieldType.IsAbstract && !field.FieldType.IsGenericType
                        && !typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                        field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
        }

        static Type FindScript(string name) => Type.GetType(name + ", Cyrotor.Game") ?? Type.GetType(name + ", Cyrotor") ?? Type.GetType("UnityEngine." + name + ", UnityEngine");

        // A serialized field, public or private, of the type or of a base type.
        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            throw new MissingFieldException(name);
        }
    }
}

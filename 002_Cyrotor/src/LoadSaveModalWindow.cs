/*
 * Shows a modal window that lists save descriptors from the serialization service in a table and
 * lets the player load, create, overwrite or delete saves. LoadSaveMode must be set before
 * showing. OnBeginShow uses it to pick the visible controls, subscribes to the end-turn service
 * and refreshes. OnEndHide unsubscribes and clears pending state. Table selection, name-field
 * edits and client state changes all lead to CheckButtons, which recomputes which buttons are
 * enabled. Deletes, overwrites of an existing save and loads in LoadFromGame mode first show a
 * confirmation box whose callback reads a field stored before the box opened, and every load runs
 * in a coroutine that waits until the window has finished hiding.
 */
using Cyrotor.Game;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class LoadSaveModalWindow : GuiModalWindow
{
    /// <summary>
    /// LoadFromGame behaves like Load, except that closing reopens the game menu and loading asks
    /// for confirmation first; Save shows the name field and save button and passes true when
    /// fetching descriptors.
    /// </summary>
    public enum LoadSaveType
    {
        LoadFromGame,
        Load,
        Save
    }

    public AgePrimitiveLabel WindowTitle;

    public AgeTransform MainContainer;

    public GuiTable GuiTable;

    public AgeControlTextField SaveNameTextField;

    public AgeControlButton LoadButton;

    public AgeControlButton DeleteButton;

    public AgeControlButton SaveButton;

    public AgeTransform CloudToggleGroup;

    public AgeControlToggle CloudToggle;

    public AgeTooltip CloudToggleTooltip;

    public AgeTransform FixModsButton;

    private const int MaxSaveChars = 50;

    /// <summary>
    /// Filled in Load once the serialization service is available and cleared in Unload; until it
    /// is set, Refresh lists no saves.
    /// </summary>
    private Cyrotor.WeakReference<IGameSerializationService> gameSerializationService;

    private TableGuiElement tableGuiElement;

    /// <summary>
    /// Set by DeferredLoad and cleared by OnEndHide, so a queued load only proceeds after the
    /// window's hide has completed.
    /// </summary>
    private bool waitingForEndHide = false;

    /// <summary>
    /// Save chosen for loading while the LoadFromGame confirmation box is open;
    /// OnLoadGameConfirmation reads it and OnEndHide clears it.
    /// </summary>
    private GameSaveDescriptor loadDescriptor;

    /// <summary>
    /// Platform invalid file-name characters plus '.', built in Load and stripped from the typed
    /// save name on every change.
    /// </summary>
    private char[] invalidFilenameChars;

    /// <summary>
    /// Title kept while the overwrite confirmation box is open, so the confirmation callback can
    /// repeat SaveGame with it.
    /// </summary>
    private string overwriteSaveTitle;

    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Object copy of GameSaveDescriptors handed to GuiTable.Refresh; cleared and refilled on every
    /// Refresh.
    /// </summary>
    private List<object> saveObjectsList = new List<object>();

    public LoadSaveModalWindow.LoadSaveType LoadSaveMode
    {
        get;
        set;
    }

    private List<GameSaveDescriptor> GameSaveDescriptors
    {
        get;
        set;
    }

    /// <summary>
    /// The setter moves the GameClientStateChange subscription from the old service to the new one,
    /// so assigning null unsubscribes and reassigning the same service never leaves two
    /// subscriptions.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
        }
    }
    /// <summary>
    /// Right-click or Exit closes the window, and in LoadFromGame mode reopens the game menu; the
    /// input is consumed only in that case, and other actions return false.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            Gui.GuiService.HideWindow(this, false);
            if (this.LoadSaveMode == LoadSaveType.LoadFromGame)
            {
                Gui.GuiService.ShowWindow<GameMenuModalWindow>(true);
            }
            return true;
        }
        return false;
    }

    protected override void Awake()
    {
        base.Awake();
        this.GameSaveDescriptors = new List<GameSaveDescriptor>();
    }

    /// <summary>
    /// Runs once while the window loads: prepares the invalid-character list, binds the table to
    /// its layout element, and waits for the serialization service.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        this.invalidFilenameChars = System.IO.Path.GetInvalidFileNameChars();
        // Adds '.' when the platform list lacks it, so a typed name cannot carry its own
        // extension; SaveGame compares names with the extension cut off.
        if (!this.invalidFilenameChars.Contains<char>('.'))
        {
            List<char> invalidChars = this.invalidFilenameChars.ToList<char>();
            invalidChars.Add('.');
            this.invalidFilenameChars = invalidChars.ToArray();
        }
        this.SaveNameTextField.TextMaxLength = 50;
        this.tableGuiElement = (Gui.GetGuiElement("LoadSaveTable") as TableGuiElement);
        Gui.AssertNotNull(this.tableGuiElement);
        this.GuiTable.Bind(base.gameObject, this.tableGuiElement, true, true, false, false);
        this.GuiTable.SetFirstSort("DateTime");


        // Keeps only a weak reference to the service; until this callback runs, Refresh shows an
        // empty list.
        yield return Gui.WaitForServiceThenAssignWeakRef<global::IGameSerializationService>(delegate (Cyrotor.WeakReference<global::IGameSerializationService> serviceWeakRef)
        {
            this.gameSerializationService = serviceWeakRef;
        });
        
        yield break;
    }

    /// <summary>
    /// Releases the table binding and the service reference taken in Load.
    /// </summary>
    protected override void Unload()
    {
        this.GuiTable.Unbind();
        this.tableGuiElement = null;
        this.gameSerializationService = null;
        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Places the fix-mods button left of the load button: its right margin is the load
        // button's width plus twice that button's margin, e.g. width 120 and margin 10 give 140.
        this.FixModsButton.PixelMarginRight = this.LoadButton.AgeTransform.PixelMarginRight * 2f + this.LoadButton.AgeTransform.Width;
        this.EndTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        if (this.LoadSaveMode == LoadSaveType.Load || this.LoadSaveMode == LoadSaveType.LoadFromGame)
        {
            this.WindowTitle.Text = "%LoadSaveModalWindowLoadTitle";
            this.WindowTitle.AgeTransform.AgeTooltip.Content = "%LoadSaveModalWindowLoadDescription";
            this.SaveNameTextField.AgeTransform.Visible = false;
            this.LoadButton.Visible = true;
            this.SaveButton.Visible = false;
        }
        else
        {
            this.WindowTitle.Text = "%LoadSaveModalWindowSaveTitle";
            this.WindowTitle.AgeTransform.AgeTooltip.Content = "%LoadSaveModalWindowSaveDescription";
            this.SaveNameTextField.AgeTransform.Visible = true;
            // Prefills the field with the localized prompt; CheckButtons treats that exact text as
            // no name, and gaining focus clears it.
            this.SaveNameTextField.ReplaceInputText(Gui.Localize("%LoadSaveEnterSaveNameTitle"));
            this.LoadButton.Visible = false;
            this.SaveButton.Visible = true;
        }
        // The cloud toggle mirrors the stored registry value each time the window opens.
        this.CloudToggle.State = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(EndlessSpace2Application.Registers.SteamCloudRemoteStorage);
        this.GuiTable.BeginShow();
        this.RefreshNow();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        this.GuiTable.BeginHide();
    }

    /// <summary>
    /// Clearing waitingForEndHide here releases any DeferredLoad coroutine waiting on it; setting
    /// EndTurnService to null drops the event subscription.
    /// </summary>
    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        this.waitingForEndHide = false;
        this.loadDescriptor = null;
        this.GuiTable.EndHide();
        base.OnEndHide();
    }

    /// <summary>
    /// Rebuilds the descriptor list from the service on every refresh, copies it into the table's
    /// object list, sizes and centers the container to the table, and re-evaluates the buttons.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        this.GameSaveDescriptors.Clear();
        if (this.gameSerializationService != null && this.gameSerializationService.Target != null)
        {
            this.GameSaveDescriptors.AddRange(this.gameSerializationService.Target.GetAllGameSaveDescriptors(this.LoadSaveMode == LoadSaveType.Save));
        }
        this.saveObjectsList.Clear();
        foreach (GameSaveDescriptor gameSaveDescriptor in this.GameSaveDescriptors)
        {
            this.saveObjectsList.Add(gameSaveDescriptor);
        }
        this.GuiTable.Refresh(this.saveObjectsList, null, null);
        if (this.MainContainer != null)
        {
            this.MainContainer.Width = this.GuiTable.AgeTransform.Width;
            this.MainContainer.CenterOnParentHorizontally();
        }
        this.CheckButtons();
        this.MainContainer.CenterOnParentVertically();
    }

    private void CheckButtons()
    {
        // Saving needs a name that is non-empty, not the prompt text, and not only spaces; e.g. "
        // " disables saving while " a" enables it.
        bool canSave = true;
        if (string.IsNullOrEmpty(this.SaveNameTextField.Label.Text))
        {
            canSave = false;
        }
        else if (this.SaveNameTextField.Label.Text == Gui.Localize("%LoadSaveEnterSaveNameTitle"))
        {
            canSave = false;
        }
        else
        {
            bool onlySpaces = true;
            for (int i = 0; i < this.SaveNameTextField.Label.Text.Length; i++)
            {
                if (this.SaveNameTextField.Label.Text[i] != ' ')
                {
                    onlySpaces = false;
                }
            }
            if (onlySpaces)
            {
                canSave = false;
            }
        }
        // failureReason stays null only when a descriptor line is selected and passes every check;
        // later checks overwrite earlier ones, so the tooltip shows the last failure found.
        StaticString failureReason = null;
        this.FixModsButton.Visible = false;
        if (this.GuiTable.SelectedLine == null)
        {
            failureReason = FailureFlags.NoSelection;
        }
        else
        {
            GameSaveDescriptor gameSaveDescriptor = this.GuiTable.SelectedLine.Data as GameSaveDescriptor;
            if (gameSaveDescriptor != null)
            {
                // Any mod state other than green blocks loading; a yellow state additionally
                // offers the fix-mods button below.
                RuntimeModuleConfigurationState modConfigurationState = GuiMod.GetModConfigurationState(gameSaveDescriptor.RuntimeModules);
                if (modConfigurationState != RuntimeModuleConfigurationState.Green)
                {
                    failureReason = FailureFlags.ModConfigurationInvalid;
                }
                if (!Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools && gameSaveDescriptor.EnableModdingTools)
                {
                    failureReason = FailureFlags.RequiresModdingTools;
                }
                if (!Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer && gameSaveDescriptor.GameSaveSessionDescriptor.SessionMode != SessionMode.Single)
                {
                    failureReason = FailureFlags.IncompatibleWithModdingTools;
                }
                // The fix-mods button appears only for a yellow mod state in plain Load mode, with
                // a tooltip listing the required mods.
                if (modConfigurationState == RuntimeModuleConfigurationState.Yellow && this.LoadSaveMode == LoadSaveType.Load)
                {
                    this.FixModsButton.Visible = true;
                    string requiredModsText = GuiMod.FormatRequiredMods(gameSaveDescriptor.RuntimeModules, true);
                    this.FixModsButton.AgeTooltip.Content = Gui.Localize("%ModdingFixModsButtonDescription", new object[]
                    {
                        requiredModsText
                    });
                }
            }
        }
        // While a game is ready, load and save wait until the current client state is ready;
        // outside a game this condition is always true.
        bool enable = !Gui.GuiGameWindowService.GameReady || Gui.GuiGameWindowService.IsCurrentClientStateReady();

        this.LoadButton.AgeTransform.Enable = failureReason == null && enable;
        if (failureReason != null)
        {
            this.LoadButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%LoadSaveLoadDescription", failureReason, null, null, null);
        }
        else
        {
            this.LoadButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%LoadSaveLoadDescription");
        }
        this.SaveButton.AgeTransform.Enable = (canSave && enable);
        // Delete needs only a selection, regardless of any failure reason.
        this.DeleteButton.AgeTransform.Enable = (this.GuiTable.SelectedLine != null);
    }

    /// <summary>
    /// Checks the descriptor again and returns without feedback when its mod state is not green,
    /// when it needs modding tools that are off, or when modding tools are on and it is not
    /// single-player.
    /// </summary>
    private void LoadGame(GameSaveDescriptor gameSaveDescriptor)
    {
        RuntimeModuleConfigurationState modConfigurationState = GuiMod.GetModConfigurationState(gameSaveDescriptor.RuntimeModules);
        if (modConfigurationState != RuntimeModuleConfigurationState.Green)
        {
            return;
        }
        if (!Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools && gameSaveDescriptor.EnableModdingTools)
        {
            return;
        }
        if (Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools && gameSaveDescriptor.GameSaveSessionDescriptor.SessionMode != SessionMode.Single)
        {
            return;
        }
        // Stored before the confirmation box opens, so OnLoadGameConfirmation knows which save to
        // load.
        this.loadDescriptor = gameSaveDescriptor;
        if (this.LoadSaveMode == LoadSaveType.LoadFromGame)
        {
            Gui.GuiService.ShowMessage(Gui.Localize("%GameMenuLoadConfirmDescription"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnLoadGameConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
        else
        {
            // The coroutine starts before the hide, so waitingForEndHide is already true when
            // OnEndHide clears it; in the reverse order the coroutine would set it after the hide
            // and wait forever.
            base.StartCoroutine(this.DeferredLoad(gameSaveDescriptor));
            Gui.GuiService.HideWindow(this, false);
        }
    }

    /// <summary>
    /// After the hide, asks a connected game client to disconnect with the save attached; with no
    /// session, no game client, or a client already disconnecting, it loads directly through the
    /// serialization service.
    /// </summary>
    private IEnumerator DeferredLoad(GameSaveDescriptor gameSaveDescriptor)
    {
        this.waitingForEndHide = true;
        while (this.waitingForEndHide)
        {
            yield return null;
        }
        bool success = false;
        ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
        if (sessionService != null)
        {
            global::Session session = sessionService.Session as global::Session;
            if (session != null)
            {
                GameClient gameClient = session.GameClient as GameClient;
                if (gameClient != null && !gameClient.Disconnecting)
                {
                    gameClient.Disconnect(GameDisconnectionReason.ClientLoadSave, 0, gameSaveDescriptor, null);
                    success = true;
                }
            }
        }
        if (!success)
        {
            this.gameSerializationService.Target.LoadGame(gameSaveDescriptor);
        }
        yield break;
    }

    /// <summary>
    /// Looks for an existing save whose source file name, cut at its last '.', equals the path
    /// built for the title; a match triggers the overwrite prompt unless confirmed is true.
    /// </summary>
    private void SaveGame(string saveTitle, bool confirmed = false)
    {
        string saveFilePath = this.gameSerializationService.Target.BuildSaveFilePath(saveTitle, false);
        GameSaveDescriptor gameSaveDescriptor = null;
        for (int i = 0; i < this.GameSaveDescriptors.Count; i++)
        {
            string descriptorFilePath = this.GameSaveDescriptors[i].SourceFileName;
            descriptorFilePath = descriptorFilePath.Substring(0, descriptorFilePath.LastIndexOf('.'));
            if (descriptorFilePath == saveFilePath)
            {
                gameSaveDescriptor = this.GameSaveDescriptors[i];
                break;
            }
        }
        if (!confirmed && gameSaveDescriptor != null)
        {
            this.overwriteSaveTitle = saveTitle;
            Gui.GuiService.ShowMessage(Gui.Localize("%LoadSaveConfirmOverwriteDescription", new object[]
            {
                Gui.Localize(saveTitle)
            }), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnOverwriteConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
        else
        {
            if (gameSaveDescriptor != null)
            {
                // On overwrite, the existing file's full name becomes the target path.
                saveFilePath = gameSaveDescriptor.SourceFileName;
            }
            ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
            global::Session session = sessionService.Session as global::Session;
            // Only the host writes the file itself; a client sends a message carrying the title to
            // the server instead.
            if (session.IsHosting)
            {
                this.gameSerializationService.Target.SaveGame(saveTitle, saveFilePath, global::GameSaveOptions.None, new Action<string>(this.OnSaveCompletion), new Action<Exception>(this.OnQuickSaveException));
            }
            else
            {
                Cyrotor.Unity.Messaging.Message message = new GameClientDownloadGameMessage((GameClientDownloadGameMessage.SaveType)((byte)2), saveTitle);
                session.GameClient.SendMessageToServer(ref message);
            }
            // The window closes whether the save is written locally or requested from the server,
            // and returns to the game menu in LoadFromGame mode.
            Gui.GuiService.HideWindow(this, false);
            if (this.LoadSaveMode == LoadSaveType.LoadFromGame)
            {
                Gui.GuiService.ShowWindow<GameMenuModalWindow>(true);
            }
        }
    }

    /// <summary>
    /// Clears the shared saving flag; the file path is not used.
    /// </summary>
    private void OnSaveCompletion(string filePath)
    {
        Gui.GuiGameWindowService.IsSaving = false;
    }

    /// <summary>
    /// Logs the exception, clears the saving flag, and shows an error box with the exception
    /// message appended to the localized text.
    /// </summary>
    private void OnQuickSaveException(Exception e)
    {
        Gui.LogError("An exception was raised when loading a game.");
        Gui.LogException(e);
        Gui.GuiGameWindowService.IsSaving = false;
        Gui.GuiService.ShowErrorMessageWithG2GButton(Gui.Localize("%WarningSaveTestFailedDescription") + "\n\n\n" + e.Message, true);
    }

    /// <summary>
    /// Does nothing when the service reference is no longer alive.
    /// </summary>
    private void DeleteSave(GameSaveDescriptor gameSaveDescriptor)
    {
        if (this.gameSerializationService.IsAlive)
        {
            this.gameSerializationService.Target.DeleteSave(gameSaveDescriptor);
        }
    }

    /// <summary>
    /// Copies the selected save's title into the name field, localizing the auto-save and
    /// quick-save keys so the field shows readable text.
    /// </summary>
    private void OnLineSelection(GuiTableLine line)
    {
        GameSaveDescriptor gameSaveDescriptor = line.Data as GameSaveDescriptor;
        if (gameSaveDescriptor.Title == "%AutoSaveFileName" || gameSaveDescriptor.Title == "%QuickSaveFileName")
        {
            this.SaveNameTextField.Label.Text = Gui.Localize(gameSaveDescriptor.Title);
        }
        else
        {
            this.SaveNameTextField.Label.Text = gameSaveDescriptor.Title;
        }
        this.CheckButtons();
    }

    /// <summary>
    /// Double-click loads in either load mode; in Save mode it saves under the clicked title, which
    /// prompts for overwrite when the paths match.
    /// </summary>
    private void OnLineDoubleClick(GuiTableLine line)
    {
        GameSaveDescriptor gameSaveDescriptor = line.Data as GameSaveDescriptor;
        if (this.LoadSaveMode == LoadSaveType.Load || this.LoadSaveMode == LoadSaveType.LoadFromGame)
        {
            this.LoadGame(gameSaveDescriptor);
        }
        else
        {
            this.SaveGame(gameSaveDescriptor.Title, false);
        }
    }

    /// <summary>
    /// Requires a non-empty name field as well as a selected line.
    /// </summary>
    private void OnLoadCb(GameObject obj = null)
    {
        if (string.IsNullOrEmpty(this.SaveNameTextField.Label.Text))
        {
            Gui.LogWarning("Trying to load a save with no title");
            return;
        }
        if (this.GuiTable.SelectedLine != null)
        {
            GameSaveDescriptor gameSaveDescriptor = this.GuiTable.SelectedLine.Data as GameSaveDescriptor;
            this.LoadGame(gameSaveDescriptor);
        }
    }

    /// <summary>
    /// OnDeleteConfirmation reads the selection again, so the line chosen here must still be
    /// selected when the box is confirmed.
    /// </summary>
    private void OnDeleteCb(GameObject obj = null)
    {
        if (this.GuiTable.SelectedLine != null)
        {
            GameSaveDescriptor gameSaveDescriptor = this.GuiTable.SelectedLine.Data as GameSaveDescriptor;
            Gui.GuiService.ShowMessage(Gui.Localize("%LoadSaveConfirmDeleteDescription", new object[]
            {
                gameSaveDescriptor.LocalizedTitle
            }), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnDeleteConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
    }

    /// <summary>
    /// In beginner tutorial mode, prepends the localized tutorial format text unless the name
    /// already contains it; e.g. name "A" becomes that text followed by "A".
    /// </summary>
    private void OnSaveCb(GameObject obj = null)
    {
        if (string.IsNullOrEmpty(this.SaveNameTextField.Label.Text))
        {
            Gui.LogWarning("Trying to create a save with no title");
            return;
        }
        string str = this.SaveNameTextField.Label.Text;
        string tutorialPrefix = Gui.Localize("%TutorialBeginnerSaveFormat");
        if (Gui.Game.TutorialMode == GameSettingsConstants.TutorialBeginner && !str.Contains(tutorialPrefix))
        {
            str = tutorialPrefix + this.SaveNameTextField.Label.Text;
        }
        this.SaveGame(str, false);
    }

    /// <summary>
    /// Removes invalid characters one at a time and restarts the scan after each removal, because
    /// Remove shifts the later indices; e.g. "a.b/c" becomes "abc" after two removals and one final
    /// clean pass.
    /// </summary>
    private void OnSaveNameTextFieldChangeCb(GameObject obj = null)
    {
        string saveName = this.SaveNameTextField.Label.Text;
        if (!string.IsNullOrEmpty(saveName))
        {
            bool removedCharacter = true;
            while (removedCharacter)
            {
                removedCharacter = false;
                for (int i = 0; i < saveName.Length; i++)
                {
                    bool isInvalid = false;
                    for (int j = 0; j < this.invalidFilenameChars.Length; j++)
                    {
                        if (saveName[i] == this.invalidFilenameChars[j])
                        {
                            isInvalid = true;
                        }
                    }
                    if (isInvalid)
                    {
                        saveName = saveName.Remove(i, 1);
                        removedCharacter = true;
                        break;
                    }
                }
            }
        }
        this.SaveNameTextField.Label.Text = saveName;
        this.CheckButtons();
    }

    /// <summary>
    /// Clears the prompt text on first focus, so the player types into an empty field.
    /// </summary>
    private void OnSaveNameTextFieldGainFocusCb(GameObject obj = null)
    {
        if (this.SaveNameTextField.Label.Text == Gui.Localize("%LoadSaveEnterSaveNameTitle"))
        {
            this.SaveNameTextField.ReplaceInputText(string.Empty);
        }
        this.CheckButtons();
    }

    /// <summary>
    /// Enter in the name field saves only in Save mode and only while the save button is enabled.
    /// </summary>
    private void OnSaveNameTextFieldValidateCb(GameObject obj = null)
    {
        if (this.LoadSaveMode == LoadSaveType.Save && this.SaveButton.Enable)
        {
            AgeManager.Instance.FocusedControl = null;
            this.OnSaveCb(null);
        }
    }

    /// <summary>
    /// Stores the toggle in the registry and marks the window dirty, so the next refresh fetches
    /// the list again.
    /// </summary>
    private void OnCloudToggleCb(GameObject obj)
    {
        Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(EndlessSpace2Application.Registers.SteamCloudRemoteStorage, this.CloudToggle.State);
        this.Dirty = true;
    }

    /// <summary>
    /// Hides the window in every case; only in plain Load mode does it open the modding screen
    /// preloaded with the selected save's module list.
    /// </summary>
    private void OnFixModsCb(GameObject obh)
    {
        Gui.GuiService.HideWindow(this, false);
        if (this.GuiTable.SelectedLine != null)
        {
            GameSaveDescriptor gameSaveDescriptor = this.GuiTable.SelectedLine.Data as GameSaveDescriptor;
            if (gameSaveDescriptor != null && this.LoadSaveMode == LoadSaveType.Load)
            {
                ModdingScreen window = Gui.GuiService.GetWindow<ModdingScreen>(true);
                window.AvailableModsPanel.CustomConfiguration = gameSaveDescriptor.RuntimeModules;
                Gui.GuiService.ShowWindow(window, true);
            }
        }
    }

    private void OnOverwriteConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            // confirmed set to true skips the overwrite prompt. The title is the one that was checked.
            this.SaveGame(this.overwriteSaveTitle, true);
        }
    }

    /// <summary>
    /// Runs the same deferred load as LoadGame's direct path, using the descriptor stored before
    /// the box opened.
    /// </summary>
    private void OnLoadGameConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            base.StartCoroutine(this.DeferredLoad(this.loadDescriptor));
            Gui.GuiService.HideWindow(this, false);
        }
    }

    /// <summary>
    /// Deletes the still-selected save, clears the selection, and marks this window and the main
    /// menu dirty so both lists refresh.
    /// </summary>
    private void OnDeleteConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            GameSaveDescriptor gameSaveDescriptor = this.GuiTable.SelectedLine.Data as GameSaveDescriptor;
            this.DeleteSave(gameSaveDescriptor);
            this.Dirty = true;
            this.GuiTable.SelectedLine = null;
            Gui.GuiService.GetWindow<MainMenuScreen>(true).Dirty = true;
        }
    }

    /// <summary>
    /// Only the finished-and-locked and main turn states re-run CheckButtons, whose enable rule
    /// depends on whether the current client state is ready.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.CheckButtons();
        }
    }
}

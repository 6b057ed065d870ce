using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The GUI root. Once initialised it holds the screens, lays them out every frame, finds the control
/// and the tooltip under the cursor and routes the mouse and the keys to the controls: the control
/// under the cursor is the active control (it gets MouseEnter and MouseLeave), a button press goes
/// to it and its release to the control that got the press, and the focused control gets the keys.
/// It is screen container 0; the dispatch screens are the next containers, bound by name to the
/// names of the GuiScreenContainer enum.
/// </summary>
public class AgeManager : AgeComponent, IAgeScreenContainer
{
    /// <summary>
    /// The time the modifiers run on.
    /// </summary>
    public class AgeTime
    {
        public float TimeScale = 1f;

        public float UnityDeltaTime
        {
            get { return UnityEngine.Time.deltaTime; }
        }
    }

    public interface IAgeScreenEnumerator
    {
        IAgeScreen Current { get; }

        bool MoveNext();
    }

    /// <summary>
    /// Answers a texture that no registered texture matches, as the runtime modules do.
    /// </summary>
    public delegate bool LoadDynamicTextureHandler(string path, out Texture2D texture);

    [System.Serializable]
    public struct SpecialCharacter
    {
        public string Tag;
        public string Value;
    }

    private class ScreenEnumerator : IAgeScreenEnumerator
    {
        private readonly List<IAgeScreen> screens;
        private int index = -1;

        public ScreenEnumerator(List<IAgeScreen> screens)
        {
            this.screens = screens;
        }

        public IAgeScreen Current
        {
            get { return screens[index]; }
        }

        public bool MoveNext()
        {
            return ++index < screens.Count;
        }
    }

    public static readonly AgeTime Time = new AgeTime();

    /// <summary>
    /// When false, the panels start hidden and wait to be shown (GuiPanel.Awake reads it).
    /// </summary>
    public static bool AutoInit = true;

    [SerializeField] private bool debugMode;
    [SerializeField] private bool showGui = true;
    [SerializeField] private Color editorBackground = Color.black;
    [SerializeField] private AgeAtlas atlas;
    [SerializeField] private Texture2D transparentTexture;
    [SerializeField] private SpecialCharacter[] specialCharacters = new SpecialCharacter[0];

    // A comparison, which a sort takes as it is (an IComparer is made into a new one at each sort, twice a frame).
    private static readonly System.Comparison<IAgeScreen> screenComparer = new AgeUtils.ScreenSortingOrderComparer().Compare;

    private readonly List<IAgeScreen> screens = new List<IAgeScreen>();
    private readonly List<IAgeScreen> sortedScreens = new List<IAgeScreen>();
    private readonly Dictionary<string, Texture2D> dynamicTextures = new Dictionary<string, Texture2D>();
    private readonly AgeControl[] pressedControls = new AgeControl[3];
    private readonly AgeRenderInfo renderInfo = new AgeRenderInfo();
    private AgeControl focusedControl;
    private Vector2 previousCursor;
    private bool wheelGrabbed;

    public event LoadDynamicTextureHandler OnLoadDynamicTexture;

    public static AgeManager Instance { get; private set; }

    public static bool IsMouseCovered
    {
        get { return Instance != null && Instance.MouseCovered; }
    }

    public static bool IsWheelGrabbed
    {
        get { return Instance != null && Instance.wheelGrabbed; }
    }

    public bool Initialized { get; private set; }

    public bool IsDebugMode { get { return debugMode; } set { debugMode = value; } }

    public bool ShowGui { get { return showGui; } set { showGui = value; } }

    public Color EditorBackground { get { return editorBackground; } }

    public AgeAtlas Atlas { get { return atlas; } set { atlas = value; } }

    public Texture2D TransparentTexture { get { return transparentTexture; } }

    public AgeGlyphManager GlyphManager
    {
        get { return GetComponentInChildren<AgeGlyphManager>(); }
    }

    public IAgeCursor AgeCursor { get; set; }

    /// <summary>
    /// The cursor in screen space, origin at the top left.
    /// </summary>
    public Vector2 Cursor
    {
        get { return AgeCursor.ScreenPoint; }
    }

    public bool MouseCovered { get; private set; }

    /// <summary>
    /// The control under the cursor.
    /// </summary>
    public AgeControl ActiveControl { get; private set; }

    /// <summary>
    /// The transform with a tooltip under the cursor.
    /// </summary>
    public AgeTransform OverrolledTransform { get; set; }

    /// <summary>
    /// The control that gets the keys; the one losing the focus is told first, then the new one.
    /// </summary>
    public AgeControl FocusedControl
    {
        get { return focusedControl; }
        set
        {
            if (focusedControl != value)
            {
                AgeControl previous = focusedControl;
                focusedControl = value;
                if (previous != null)
                {
                    previous.FocusLoss();
                }
                if (focusedControl != null)
                {
                    focusedControl.FocusGain();
                }
            }
        }
    }

    public int ScreenCount
    {
        get { return screens.Count; }
    }

    public IAgeScreen GetScreenAt(int index)
    {
        return screens[index];
    }

    public IAgeScreenEnumerator GetScreenEnumerator()
    {
        return new ScreenEnumerator(new List<IAgeScreen>(SortedScreens()));
    }

    /// <summary>
    /// Container 0 is the manager; container n is the dispatch screen named after the n-th name of
    /// the screen container enum, or else the n-th dispatch screen found.
    /// </summary>
    public IAgeScreenContainer GetScreenContainerAt(int index)
    {
        if (index == 0)
        {
            return this;
        }
        string[] names = AgeScreenContainer.ScreenContainerNames();
        AgeDispatchScreen[] dispatchScreens = FindObjectsOfType<AgeDispatchScreen>();
        if (index < names.Length)
        {
            foreach (AgeDispatchScreen dispatchScreen in dispatchScreens)
            {
                if (dispatchScreen.name == names[index])
                {
                    return dispatchScreen;
                }
            }
        }
        return index - 1 < dispatchScreens.Length ? dispatchScreens[index - 1] : null;
    }

    public void RegisterScreen(IAgeScreen screen)
    {
        if (!screens.Contains(screen))
        {
            screens.Add(screen);
        }
    }

    public void UnregisterScreen(IAgeScreen screen)
    {
        screens.Remove(screen);
    }

    /// <summary>
    /// Registers the screens of the scene (dispatch screens first, as the other screens may
    /// register in them), initialises their hierarchies and tells every object of the scene
    /// (OnAgeManagerInit).
    /// </summary>
    public void Init()
    {
        if (Initialized)
        {
            return;
        }
        Instance = this;
        if (AgeCursor == null)
        {
            AgeCursor = new AgeSimpleCursor();
        }
        Initialized = true;
        CreateSpecialCharactersDictionary();
        foreach (AgeDispatchScreen dispatchScreen in FindObjectsOfType<AgeDispatchScreen>())
        {
            dispatchScreen.Init();
        }
        foreach (AgeScreen screen in FindObjectsOfType<AgeScreen>())
        {
            screen.Init();
            if (screen.Root != null)
            {
                screen.Root.Init();
            }
        }
        SendToScene("OnAgeManagerInit");
    }

    public void Reset()
    {
        FocusedControl = null;
        ActiveControl = null;
        OverrolledTransform = null;
        for (int i = 0; i < pressedControls.Length; ++i)
        {
            pressedControls[i] = null;
        }
        foreach (IAgeScreen screen in screens.ToArray())
        {
            screen.Reset();
        }
        // The next Init initialises the screens again, with the windows that a GUI load instantiates anew.
        Initialized = false;
        SendToScene("OnAgeManagerReset");
    }

    public void CreateSpecialCharactersDictionary()
    {
        AgePrimitiveLabel.SpecialCharacters.Clear();
        foreach (SpecialCharacter specialCharacter in specialCharacters)
        {
            AgePrimitiveLabel.SpecialCharacters["[" + specialCharacter.Tag.ToUpper() + "]"] = specialCharacter.Value;
        }
    }

    /// <summary>
    /// Switches the screens to high definition, scaling them by the optimal scale, or back.
    /// </summary>
    public void SwitchHighDefinition(bool highDefinition)
    {
        if (AgeUtils.HighDefinition == highDefinition)
        {
            return;
        }
        float previousFactor = AgeUtils.CurrentUpscaleFactor();
        AgeUtils.HighDefinition = highDefinition;
        float scale = AgeUtils.CurrentUpscaleFactor() / previousFactor;
        foreach (IAgeScreen screen in screens.ToArray())
        {
            screen.SwitchToHighDefinition(highDefinition, scale, atlas);
        }
    }

    public void OnResolutionChanged()
    {
        foreach (IAgeScreen screen in screens.ToArray())
        {
            screen.OnResolutionChanged(UnityEngine.Screen.width, UnityEngine.Screen.height);
        }
    }

    /// <summary>
    /// Lays out again, now, the whole screen that holds the transform.
    /// </summary>
    public void ForceUpdateOfParentScreen(AgeTransform ageTransform)
    {
        IAgeScreen screen = ageTransform != null ? ageTransform.Screen : null;
        if (screen != null)
        {
            screen.UpdateHierarchy(ScreenRect(), true);
        }
    }

    #region Dynamic textures
    public void RegisterDynamicTexture(Texture2D texture)
    {
        if (texture != null)
        {
            dynamicTextures[texture.name.ToUpper()] = texture;
        }
    }

    public void UnregisterDynamicTexture(string name, bool destroy)
    {
        string key = TextureKey(name);
        Texture2D texture;
        if (dynamicTextures.TryGetValue(key, out texture))
        {
            dynamicTextures.Remove(key);
            if (destroy && texture != null)
            {
                Destroy(texture);
            }
        }
    }

    /// <summary>
    /// A texture by its name or path (the file name, without extension, in capitals): a registered
    /// one, else, when load is set, one that the handlers or the resources give, registered then.
    /// </summary>
    public Texture2D FindDynamicTexture(string path, bool load = true, bool warnIfMissing = true)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        Texture2D texture;
        if (dynamicTextures.TryGetValue(TextureKey(path), out texture))
        {
            return texture;
        }
        if (load)
        {
            if (OnLoadDynamicTexture != null)
            {
                foreach (LoadDynamicTextureHandler handler in OnLoadDynamicTexture.GetInvocationList())
                {
                    if (handler(path, out texture) && texture != null)
                    {
                        RegisterDynamicTexture(texture);
                        return texture;
                    }
                }
            }
            texture = Resources.Load<Texture2D>(path);
            if (texture != null)
            {
                texture.name = TextureKey(path);
                RegisterDynamicTexture(texture);
                return texture;
            }
        }
        if (warnIfMissing)
        {
            Age.LogWarning("Dynamic texture '{0}' not found", path);
        }
        return null;
    }

    private static string TextureKey(string path)
    {
        return System.IO.Path.GetFileNameWithoutExtension(path).ToUpper();
    }
    #endregion

    #region Frame
    // The instance is known from the scene's load on: the GUI manager applies the resolution through it before its Load inits it.
    protected virtual void Awake()
    {
        Instance = this;
    }

    protected virtual void Update()
    {
        if (!Initialized)
        {
            if (!AutoInit)
            {
                return;
            }
            Init();
        }
        Instance = this;
        Vector3 mouse = Input.mousePosition;
        AgeCursor.ScreenPoint = new Vector2(mouse.x, UnityEngine.Screen.height - mouse.y);

        Rect screenRect = ScreenRect();
        foreach (IAgeScreen screen in SortedScreens())
        {
            if (screen.IsVisible)
            {
                screen.UpdateHierarchy(screenRect, false);
            }
        }
        UpdateInteractivity();
        RouteMouse();
        RouteKeys();
        previousCursor = Cursor;
    }

    /// <summary>
    /// Visits the visible screens from the lowest sorting order to the highest, so the highest
    /// screen hit has the last word.
    /// </summary>
    private void UpdateInteractivity()
    {
        float activeZ = 0f;
        AgeControl activeControl = null;
        AgeTransform overrolledTransform = null;
        bool mouseCovered = false;
        bool grabbed = false;
        foreach (IAgeScreen screen in SortedScreens())
        {
            if (screen.IsVisible)
            {
                screen.UpdateInteractivity(AgeCursor, renderInfo, ref activeZ, ref activeControl, ref overrolledTransform, ref mouseCovered, ref grabbed, true, false);
            }
        }
        MouseCovered = mouseCovered;
        wheelGrabbed = grabbed;
        OverrolledTransform = overrolledTransform;
        if (activeControl != ActiveControl)
        {
            AgeControl previous = ActiveControl;
            ActiveControl = activeControl;
            if (previous != null)
            {
                previous.MouseLeave(Cursor);
            }
            if (activeControl != null)
            {
                activeControl.MouseEnter(Cursor);
            }
        }
    }

    private void RouteMouse()
    {
        for (int button = 0; button < pressedControls.Length; ++button)
        {
            AgeMouseEventData mouseEventData = new AgeMouseEventData { MouseButtonIndex = button, Cursor = Cursor };
            if (Input.GetMouseButtonDown(button))
            {
                pressedControls[button] = ActiveControl;
                if (ActiveControl != null)
                {
                    if (ActiveControl.CapturesFocus)
                    {
                        FocusedControl = ActiveControl;
                    }
                    ActiveControl.MouseDown(mouseEventData);
                }
                else
                {
                    FocusedControl = null;
                }
            }
            if (Input.GetMouseButtonUp(button) && pressedControls[button] != null)
            {
                AgeControl pressed = pressedControls[button];
                pressedControls[button] = null;
                pressed.MouseUp(mouseEventData);
            }
        }
        if (pressedControls[0] != null && Input.GetMouseButton(0) && Cursor != previousCursor)
        {
            pressedControls[0].MouseDrag(Cursor - previousCursor);
        }
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (wheel != 0f && ActiveControl != null)
        {
            ActiveControl.MouseWheel(wheel);
        }
        if (pressedControls[0] != null && pressedControls[0] != focusedControl)
        {
            pressedControls[0].UpdateFocused();
        }
    }

    private void RouteKeys()
    {
        if (focusedControl == null)
        {
            return;
        }
        if (Input.anyKeyDown)
        {
            focusedControl.KeyDown();
        }
        if (focusedControl != null && !string.IsNullOrEmpty(Input.inputString))
        {
            focusedControl.KeyInput();
        }
        if (focusedControl != null)
        {
            focusedControl.UpdateFocused();
        }
    }

    private List<IAgeScreen> SortedScreens()
    {
        sortedScreens.Clear();
        sortedScreens.AddRange(screens);
        sortedScreens.Sort(screenComparer);
        return sortedScreens;
    }

    private static Rect ScreenRect()
    {
        return new Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height);
    }

    private static void SendToScene(string message)
    {
        HashSet<GameObject> done = new HashSet<GameObject>();
        foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
        {
            if (done.Add(behaviour.gameObject))
            {
                behaviour.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    #endregion
}

/*
 * Keeps at most one key, TargetKey, registered in a place that each subclass defines through
 * DoRegister and DoUnregister. The key is either TargetBaseName itself or, through Specify,
 * TargetBaseName used as a format string filled with one to four arguments. Every registration
 * first unregisters the current key, and a failed registration leaves no key. When
 * AutoRegisterOnStart is true, the plain key is registered once base.Start has finished. OnDestroy
 * unregisters before the base cleanup runs.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;

public abstract class GuiBaseTarget : GuiBehaviour
{
    #region Fields
    public abstract string TargetBaseName { get; }
    public abstract bool AutoRegisterOnStart { get; }
    #endregion



    #region Properties
    public StaticString TargetKey { get; protected set; }
    /// <summary>
    /// The registered state comes only from TargetKey. Register clears the key when DoRegister
    /// fails, and Unregister clears it only when DoUnregister succeeds.
    /// </summary>
    public bool IsRegistered { get { return !StaticString.IsNullOrEmpty(TargetKey); } }
    #endregion



    #region Public methods : highlight management
    public void Register()
    {
        Register(TargetBaseName);
    }

    public void Specify(string str)
    {
        // Forging a key is asserted to happen only on targets that do not auto-register. For
        // example, a base name "Slot_{0}" with "3" gives the key "Slot_3".
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str));
    }

    public void Specify(string str1, string str2)
    {
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str1, str2));
    }

    public void Specify(string str1, string str2, string str3)
    {
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str1, str2, str3));
    }

    public void Specify(string str1, string str2, string str3, string str4)
    {
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str1, str2, str3, str4));
    }
    public void Unregister()
    {
        // When DoUnregister returns false, TargetKey is kept, so IsRegistered stays true and a
        // later call tries again.
        if (IsRegistered)
            if (DoUnregister(TargetKey))
                TargetKey = null;
    }

    #endregion



    #region Private methods
    private void Register(string highlightName)
    {
        // Unregistering first means that switching keys never leaves the previous key registered
        // alongside the new one.
        Unregister();

        Gui.Assert(!IsRegistered);

        // TargetKey is assigned before DoRegister so that the subclass receives it, and it is
        // reset to null if registration is refused.
        TargetKey = highlightName;
        if (!DoRegister(TargetKey))
        {
            Gui.LogWarning("[TutorialHighlight] Could not register key {0}", TargetKey);
            TargetKey = null;
        }
    }
    #endregion



    #region Desert methods : to be overidden
    /// <summary>
    /// Derived classes define how and where the highlight is registered.
    /// </summary>
    protected abstract bool DoRegister(StaticString actualKey);

    /// <summary>
    /// Derived classes define how the highlight is unregistered.
    /// </summary>
    protected abstract bool DoUnregister(StaticString actualKey);
    #endregion



    #region Unity callbacks; component part of the GameObject
    protected override IEnumerator Start()
    {
        yield return base.Start();

        // Let's other Targets be registered before...
        // (Used in character target for instance)

        if (AutoRegisterOnStart)
            Register();
    }

    protected override void OnDestroy()
    {
        // Unregisters while this component is still intact, before the base destroy logic runs.
        Unregister();

        base.OnDestroy();
    }
    #endregion
}

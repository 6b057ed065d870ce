/*
 * Matches tutorial highlight requests with GUI targets that register themselves under a key.
 * Requests come from a tutorial quest (expectedHighlights, with localized keys) or from
 * AddHighlight (additionalHighlights). Whichever side arrives second triggers creation: a target
 * that registers after its request is highlighted at once, and a new request picks up targets that
 * are already registered. Created highlights are tracked in activeTargets, updated each
 * LateUpdate, and destroyed when the target unregisters or its request is cleared. A separate mode
 * makes the lanes linked to the current garrison cursor's node blink in sync, and it rebuilds them
 * when the cursor changes.
 */
#region Usings

using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;

#endregion

public class GuiHighlightManager : GuiBehaviour
{
    /// <summary>
    /// Setting this to true rebuilds the lane list from the current cursor and starts a blink
    /// coroutine. Setting it to false stops each lane's blink and empties the list, which ends the
    /// coroutine's loop on its next check.
    /// </summary>
    public bool AreLanesHighlighted
    {
        get
        {
            return this.areLanesHighlighted;
        }
        set
        {
            this.areLanesHighlighted = value;
            if (value)
            {
                this.RefreshLaneList();
                StartCoroutine(BlinkLanes_Coroutine());
            }
            else
            {
                InterruptLaneBlinking();
                this.laneList.Clear();
            }
        }
    }

    #region Services

    /// <summary>
    /// Resolves the cursor service lazily through a weak reference and subscribes to CursorChanged
    /// whenever it has to resolve the service again. It asserts that the service exists.
    /// </summary>
    private Cyrotor.Unity.View.ICursorService CursorService
    {
        get
        {
            if (weakCursorService == null || weakCursorService.Target == null)
            {
                this.weakCursorService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<Cyrotor.Unity.View.ICursorService>();
                if (weakCursorService != null && weakCursorService.Target != null)
                {
                    weakCursorService.Target.CursorChanged += Cursor_CursorChanged;
                }
            }

            Gui.AssertNotNull(weakCursorService);
            Gui.AssertNotNull(weakCursorService.Target);

            return weakCursorService.Target;
        }
    }

    #endregion

    /// <summary>
    /// Rebuilds laneList from the first garrison of a garrison cursor, one entry per link of that
    /// garrison's game node. A cursor that is not a garrison cursor, an empty garrison list or a
    /// missing node leaves the list empty.
    /// </summary>
    private void RefreshLaneList(GalaxyGarrisonCursor cursor = null)
    {
        this.laneList.Clear();

        if (cursor == null)
        {
            cursor = this.CursorService.CurrentCursor as GalaxyGarrisonCursor;
        }
        if (cursor != null)
        {
            var galaxyGarrisons = cursor.GalaxyGarrisons;
            if (galaxyGarrisons != null && galaxyGarrisons.Count > 0)
            {
                var garrison = galaxyGarrisons[0].Garrison;
                if (garrison != null)
                {
                    var gameNode = garrison.GetGameNode();
                    if (gameNode != null)
                    {
                        var links = gameNode.Links;
                        foreach (var link in links)
                        {
                            this.laneList.Add(GalaxyEntity.GetGalaxyEntity(link) as GalaxyLink);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs once per frame. It launches all blinks together only when every lane can start one, and
    /// it exits once highlighting is turned off or no lanes remain.
    /// </summary>
    private IEnumerator BlinkLanes_Coroutine()
    {
        // keep the lanes blinking while they are highlighted
        while (this.AreLanesHighlighted && this.laneList.Count > 0)
        {
            // check if all the lanes can blink
            bool canAllBlink = true;
            foreach (var lane in laneList)
            {
                if (lane.CanLaunchBlink() == false)
                {
                    canAllBlink = false;
                    break;
                }
            }
            if (canAllBlink)
            {
                // synchronize lanes blinking by launching blink on all at once
                // otherwise we would have visually disappointing unsynchronized multiple lanes blinking
                foreach (var lane in laneList)
                {
                    lane.RequestBlink();
                }
            }

            yield return null;
        }

        yield break;
    }

    private void InterruptLaneBlinking()
    {
        foreach (var lane in this.laneList)
        {
            lane.StopBlink();
        }
    }

    /// <summary>
    /// Acts only while lanes are highlighted. It stops the old lanes' blinks, rebuilds the list
    /// from the new cursor rather than the service's cursor, and starts the blink coroutine again.
    /// </summary>
    private void Cursor_CursorChanged(object sender, CursorChangeEventArgs e)
    {
        if (this.AreLanesHighlighted)
        {
            this.InterruptLaneBlinking();
            var galaxyGarrisonCursor = e.CurrentCursor as GalaxyGarrisonCursor;
            this.RefreshLaneList(galaxyGarrisonCursor);
            StartCoroutine(BlinkLanes_Coroutine());
        }
    }

    /// <summary>
    /// True while at least one highlight is active.
    /// </summary>
    public bool NeedsUpdate { get { return activeTargets.Count > 0; } }

    /// <summary>
    /// Adds a weak reference to the target under its key and creates that key's list on first use.
    /// If a request for the key already exists, the target is highlighted at once.
    /// </summary>
    public void RegisterHighlight(IGuiHighlightTarget target)
    {
        // register
        List<Cyrotor.WeakReference<IGuiHighlightTarget>> targets = null;
        if (   targetsDictionary.TryGetValue(target.TargetKey, out targets) == false)
        {
            targets = new List<Cyrotor.WeakReference<IGuiHighlightTarget>>();
            targetsDictionary.Add(target.TargetKey, targets);
        }

        Gui.AssertNotNull(targets);
        targets.Add(new Cyrotor.WeakReference<IGuiHighlightTarget>(target));

        // create highlight if we already have it expected
        TutorialGuiElement.Highlight expectedHighlight = this.TryGetExpectedHighlight(target.TargetKey);
        if (expectedHighlight != null)
        {
            // The index is this target's position among targets sharing the key.
            CreateHighlight(target, expectedHighlight, targets.Count - 1);
        }
    }

    /// <summary>
    /// Removes every weak reference to this target, drops the key once its list is empty, and
    /// destroys the target's highlight if it is active. An unknown key only logs a warning.
    /// </summary>
    public void UnregisterHighlight(IGuiHighlightTarget target)
    {
        // remove target
        List<Cyrotor.WeakReference<IGuiHighlightTarget>> targets = null;
        if (targetsDictionary.TryGetValue(target.TargetKey, out targets))
        {
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (target == targets[i].Target)
                {
                    targets.RemoveAt(i);
                }
            }
            if (targets.Count == 0)
            {
                targetsDictionary.Remove(target.TargetKey);
            }

            DestroyHighlight(target);
        }
        else
        {
            Gui.LogWarning("[Tutorial_Highlight] Unregister: Highlight {0} not registered", target.TargetKey);
        }
    }

    /// <summary>
    /// Localizes each highlight's element name through the quest to get its key. A key already
    /// requested by either source is skipped with a warning. A null array creates nothing, but the
    /// final update of all active targets still runs.
    /// </summary>
    public void CreateHighlights(Quest tutorial, TutorialGuiElement.Highlight[] highlights)
    {
        int quantity = highlights != null ? highlights.Length : 0;
        for (int i = 0; i < quantity; i++)
        {
            TutorialGuiElement.Highlight highlight = highlights[i];
            string translation = tutorial.Localize(highlight.HighlightedElementName);
            Cyrotor.StaticString translatedKey = translation;
            if (!IsHighlightExpected(translatedKey))
            {
                expectedHighlights.Add(translatedKey, highlight);
                CreateHighlights(translatedKey, highlight);
            }
            else
            {
                Gui.LogWarning("Same highlight registered several times?");
            }
        }

        LateUpdate();
    }

    /// <summary>
    /// The key is the raw element name, not localized. A key that is already expected or added is
    /// ignored without a warning.
    /// </summary>
    public void AddHighlight(TutorialGuiElement.Highlight highlight)
    {
        if (!IsHighlightExpected(highlight.HighlightedElementName))
        {
            this.additionalHighlights.Add(highlight.HighlightedElementName, highlight);
            CreateHighlights(highlight.HighlightedElementName, highlight);
        }
    }

    /// <summary>
    /// Removes highlights only when the key was an additional request and no quest request shares
    /// it. Targets whose reference is gone are skipped and remain in activeTargets.
    /// </summary>
    public void RemoveHighlight(Cyrotor.StaticString key)
    {
        if (this.additionalHighlights.Remove(key) && !this.expectedHighlights.ContainsKey(key))
        {
            for (int i = this.activeTargets.Count - 1; i >= 0; --i)
            {
                IGuiHighlightTarget target = this.activeTargets[i].Target;

                if (target == null)
                    continue;

                if (target.TargetKey == key)
                {
                    target.DestroyHighlight(HighlightGroup);
                    this.activeTargets.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Walks activeTargets backwards and skips collected targets. Nothing is removed from the list.
    /// </summary>
    public void UpdateHighlightsLayer(IGuiGameWindowService gameWindowService)
    {
        for (int i = activeTargets.Count - 1; i >= 0; i--)
        {
            IGuiHighlightTarget target = activeTargets[i].Target;
            if (target != null)
            {
                target.UpdateHighlightLayer(gameWindowService);
            }
        }
    }

    /// <summary>
    /// With both flags set, everything is cleared, lane blinking included. Otherwise a quest
    /// request is dropped when clearPersistent is set or when the request is not persistent.
    /// Additional requests are considered, and dropped, only when clearAdditional is set. Active
    /// targets whose key is no longer requested then lose their highlight.
    /// </summary>
    public void ClearHighlights(bool clearPersistent = true, bool clearAdditional = true)
    {
        if (clearPersistent && clearAdditional)
        {
            this.ClearAllHighlights();
        }
        else
        {
            // clear unwanted expected highlights
            deletedKeys.Clear();
            var guiHighlightDefinitionDatabase = Databases.GetDatabase<GuiHighlightDefinition>(false);
            // Keys are collected first because the dictionaries cannot be changed while they are
            // being enumerated.
            foreach (var kvp in GetExpectedHighlights(clearAdditional))
            {
                GuiHighlightDefinition highlightDefinition = guiHighlightDefinitionDatabase.GetValue(kvp.Value.HighlightType);
                // The highlight itself decides persistence, with its type's Persistent flag passed
                // in.
                bool persistent = kvp.Value.ShouldBePersistent(highlightDefinition.Persistent);
                if (clearPersistent || !persistent)
                {
                    deletedKeys.Add(kvp.Key);
                }
            }

            foreach (StaticString key in deletedKeys)
            {
                expectedHighlights.Remove(key);
                if (clearAdditional)
                {
                    additionalHighlights.Remove(key);
                }
            }
            deletedKeys.Clear();

            for (int i = activeTargets.Count - 1; i >= 0; --i)
            {
                Cyrotor.WeakReference<IGuiHighlightTarget> targetWkRef = activeTargets[i];
                Gui.AssertNotNull(targetWkRef.Target);

                if (IsHighlightExpected(targetWkRef.Target.TargetKey) == false)
                {
                    targetWkRef.Target.DestroyHighlight(HighlightGroup);
                    activeTargets.RemoveAt(i);
                }
            }
        }
    }

    public static class Highlight
    {
        public static readonly Cyrotor.StaticString Informative = "Informative";
        public static readonly Cyrotor.StaticString Interactive = "Interactive";
    }

    /// <summary>
    /// Clears the highlights before dropping the group reference, because clearing destroys visuals
    /// under HighlightGroup.
    /// </summary>
    protected override void OnDestroy()
    {
        this.ClearHighlights();
        this.HighlightGroup = null;
        this.targetsDictionary.Clear();

        base.OnDestroy();
    }

    /// <summary>
    /// An additional request wins over a quest request for the same key. Returns null when neither
    /// source has the key.
    /// </summary>
    private TutorialGuiElement.Highlight TryGetExpectedHighlight(Cyrotor.StaticString key)
    {
        TutorialGuiElement.Highlight ret = null;
        if (!additionalHighlights.TryGetValue(key, out ret))
        {
            expectedHighlights.TryGetValue(key, out ret);
        }
        return ret;
    }

    private bool IsHighlightExpected(Cyrotor.StaticString highlight)
    {
        return additionalHighlights.ContainsKey(highlight) || expectedHighlights.ContainsKey(highlight);
    }

    /// <summary>
    /// Turning lane highlighting off stops blinking first. If children are still under
    /// HighlightGroup after each target has destroyed its own highlight, the active target names
    /// are logged and the children are destroyed directly, so the group ends up empty.
    /// </summary>
    private void ClearAllHighlights()
    {
        this.AreLanesHighlighted = false;

        for (int i = 0; i < activeTargets.Count; i++)
        {
            Cyrotor.WeakReference<IGuiHighlightTarget> targetWkRef = activeTargets[i];
            Gui.AssertNotNull(targetWkRef.Target);
            targetWkRef.Target.DestroyHighlight(HighlightGroup);
        }

        if (HighlightGroup.Children.Count > 0)
        {
            string targetNames = string.Empty;
            for (int i = 0; i < activeTargets.Count; i++)
            {
                Cyrotor.WeakReference<IGuiHighlightTarget> targetWkRef = activeTargets[i];
                Gui.AssertNotNull(targetWkRef.Target);
                targetNames += "\n   - " + targetWkRef.Target;
            }

            Gui.LogWarning("[TutorialHighlight] Clear highlights failed clearing the following highlights: {0}", targetNames);

            HighlightGroup.DestroyAllChildren();
        }

        activeTargets.Clear();
        expectedHighlights.Clear();
        additionalHighlights.Clear();
    }

    /// <summary>
    /// Lazily yields quest requests first, then additional ones when asked. A key present in both
    /// sources is yielded twice.
    /// </summary>
    private IEnumerable<KeyValuePair<StaticString, TutorialGuiElement.Highlight>> GetExpectedHighlights(bool withAdditional = true)
    {
        foreach (var kvp in expectedHighlights)
        {
            yield return kvp;
        }
        if (withAdditional)
        {
            foreach (var kvp in additionalHighlights)
            {
                yield return kvp;
            }
        }
    }

    // kind of cache
    private Dictionary<StaticString, List<Cyrotor.WeakReference<IGuiHighlightTarget>>> targetsDictionary = new Dictionary<StaticString, List<Cyrotor.WeakReference<IGuiHighlightTarget>>>();
    /// <summary>
    /// Requests from tutorial quests, keyed by the localized element name.
    /// </summary>
    private Dictionary<StaticString, TutorialGuiElement.Highlight> expectedHighlights = new Dictionary<StaticString, TutorialGuiElement.Highlight>();
    /// <summary>
    /// Requests added through AddHighlight, keyed by the raw element name.
    /// </summary>
    private Dictionary<StaticString, TutorialGuiElement.Highlight> additionalHighlights = new Dictionary<StaticString, TutorialGuiElement.Highlight>();
    /// <summary>
    /// Targets currently showing a highlight, held by weak reference.
    /// </summary>
    private List<Cyrotor.WeakReference<IGuiHighlightTarget>> activeTargets = new List<Cyrotor.WeakReference<IGuiHighlightTarget>>();
    /// <summary>
    /// Scratch list reused by ClearHighlights so that no new list is allocated per call.
    /// </summary>
    private List<StaticString> deletedKeys = new List<StaticString>();

    /// <summary>
    /// Highlights every target already registered under the key. Each target's position in its list
    /// is passed as the index.
    /// </summary>
    private void CreateHighlights(StaticString key, TutorialGuiElement.Highlight highlight)
    {
        List<Cyrotor.WeakReference<IGuiHighlightTarget>> targets = null;

        if (targetsDictionary.TryGetValue(key, out targets))
        {
            for (int i = 0; i < targets.Count; ++i)
            {
                Gui.AssertNotNull(targets[i].Target);
                CreateHighlight(targets[i].Target, highlight, i);
            }
        }
    }

    /// <summary>
    /// Builds the visual under HighlightGroup, updates it once right away, then tracks the target
    /// as active.
    /// </summary>
    private void CreateHighlight(IGuiHighlightTarget target, TutorialGuiElement.Highlight highlight, int index)
    {
        target.CreateHighlight(HighlightGroup, highlight, index);
        target.Update();
        activeTargets.Add(new Cyrotor.WeakReference<IGuiHighlightTarget>(target));
    }

    /// <summary>
    /// Called each frame by Unity and once directly by CreateHighlights. Every active target is
    /// asserted to still be alive.
    /// </summary>
    private void LateUpdate()
    {
        for (int i = 0; i < activeTargets.Count; i++)
        {
            Cyrotor.WeakReference<IGuiHighlightTarget> targetRef = activeTargets[i];
            Gui.AssertNotNull(targetRef.Target);
            targetRef.Target.Update();
        }
    }

    /// <summary>
    /// Looks up only targets that report themselves active. The first matching entry is destroyed
    /// and removed. An active target missing from the list is logged as a synchronization issue,
    /// and the method returns false.
    /// </summary>
    private bool DestroyHighlight(IGuiHighlightTarget target)
    {
        if (target.IsActive)
        {
            for (int i = activeTargets.Count - 1; i >= 0; i--)
            {
                IGuiHighlightTarget activeTarget = activeTargets[i].Target;
                Gui.AssertNotNull(activeTarget);

                if (activeTarget == target)
                {
                    target.DestroyHighlight(HighlightGroup);
                    activeTargets.RemoveAt(i);

                    return true;
                }
            }

            Gui.LogWarning("[Tutorial_Highlight] Synchronization issue between HighlightManager and HighlightTarget {0}", target.TargetKey);
        }

        return false;
    }

    // Blinking lanes shortcut
    private bool areLanesHighlighted = false;
    /// <summary>
    /// Links around the selected garrison's node, which blink while AreLanesHighlighted is set.
    /// </summary>
    private List<GalaxyLink> laneList = new List<GalaxyLink>();

    // services
    private Cyrotor.WeakReference<Cyrotor.Unity.View.ICursorService> weakCursorService;

    /// <summary>
    /// Parent transform under which all highlight visuals are created.
    /// </summary>
    public AgeTransform HighlightGroup;
}

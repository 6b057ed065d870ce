/*
 * Groups animated portraits into shared renderers, one per preset, and keeps a pool of inactive
 * portrait instances for reuse. BindServices waits for the runtime and game services, subscribes
 * to their change events unless the pool is turned off, registers itself as a service, and hooks
 * Render to the render manager's start-update event so that every renderer's Render is called on
 * each update. When the database loads, the pool is filled with PreloadCount copies of each
 * affinity model. On game creation, more copies are added for each empire affinity, and on game
 * unloading everything past the initial pool size is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class AnimatedPortraitManager : Manager, IService
{
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        // Kept in a field because RuntimeService_RuntimeChange later unsubscribes from it.
        yield return base.BindService                <IRuntimeService>              (delegate (IRuntimeService service)
        {
            runtimeService = service;
        });
        IGameService gameService = null;
        yield return base.BindService                <IGameService>              (delegate (IGameService service)
        {
            gameService = service;
        });
        // With doNotUsePool set, neither handler is subscribed, so the pool lists are never
        // created; every pool loop tests doNotUsePool first and skips them.
        if (!doNotUsePool)
        {
            runtimeService.RuntimeChange               += new System.EventHandler                <RuntimeChangeEventArgs>              (this.RuntimeService_RuntimeChange);
            gameService.GameChange               += new System.EventHandler                <GameChangeEventArgs>              (this.GameService_GameChange);
        }
        Services.AddService               <AnimatedPortraitManager>              (this);
        // Ties drawing to the render manager: Render runs each time it starts an update.
        AgeRenderManager.Instance.OnStartUpdate               += OnAgeStartUpdate;
    }

    /// <summary>
    /// Finds or creates the renderer for the preset and hands the portrait to it; duplicate is
    /// passed through unchanged.
    /// </summary>
    public AnimatedPortrait AddPortrait(GameObject portraitObject, AnimatedPortraitPreset preset, IAnimationDataProvider dataProvider, bool duplicate = true)
    {
        AnimatedPortraitRenderer animatedPortraitRenderer = this.GetOrCreateRendererForPreset(preset);
        return animatedPortraitRenderer.AddPortrait(portraitObject, dataProvider, duplicate);
    }

    public void AddPortrait(AnimatedPortrait portrait, AnimatedPortraitPreset preset)
    {
        AnimatedPortraitRenderer animatedPortraitRenderer = this.GetOrCreateRendererForPreset(preset);
        animatedPortraitRenderer.AddPortrait(portrait);
    }

    /// <summary>
    /// A portrait that is not attached to any renderer is ignored; forbidHide is passed on to its
    /// renderer.
    /// </summary>
    public void RemovePortrait(AnimatedPortrait portrait, bool forbidHide = false)
    {
        if (portrait == null || portrait.Renderer == null)
        {
            return;
        }
        portrait.Renderer.RemovePortrait(portrait, forbidHide);
    }

    public void ChangePortaitPreset(AnimatedPortrait portrait, AnimatedPortraitPreset preset)
    {
        // Removal comes first so the portrait leaves its current renderer before it joins the one
        // for the new preset.
        this.RemovePortrait(portrait, false);
        this.AddPortrait(portrait, preset);
    }

    public AnimatedPortraitRenderer GetOrCreateRendererForPreset(AnimatedPortraitPreset preset)
    {
        // When the pool is disabled, the search is skipped and every call creates and stores a new
        // renderer.
        for (int i = 0; !doNotUsePool && i < renderers.Count; i++)
        {
            if (renderers[i].ActivePreset == preset)
            {
                return renderers[i];
            }
        }
        AnimatedPortraitRenderer animatedPortraitRenderer = CreateRenderer(preset);
        renderers.Add(animatedPortraitRenderer);
        return animatedPortraitRenderer;
    }

    /// <summary>
    /// Reuses an inactive pooled instance whose name equals the source object's name, otherwise
    /// instantiates a new copy that is not added to the pool.
    /// </summary>
    public AnimatedPortrait GetOrCreateAnimatedPortait(GameObject portraitGameObject)
    {
        for (int i = 0; !doNotUsePool && i < animatedPortraitsPool.Count; i++)
        {
            AnimatedPortrait animatedPortrait = animatedPortraitsPool[i];
            if (!animatedPortrait.gameObject.activeInHierarchy && animatedPortrait.name == portraitGameObject.name)
            {
                animatedPortrait.gameObject.SetActive(true);
                animatedPortrait.transform.SetParent(this.transform);
                return animatedPortrait;
            }
        }
        GameObject portraitInstance = Object.Instantiate<GameObject>(portraitGameObject);
        return portraitInstance.GetComponent<AnimatedPortrait>();
    }

    /// <summary>
    /// Pooled instances are deactivated and kept under the manager for reuse; any other portrait,
    /// including copies made outside the pool, is destroyed.
    /// </summary>
    public void DestroyAnimatedPortrait(AnimatedPortrait portrait)
    {
        for (int i = 0; !doNotUsePool && i < animatedPortraitsPool.Count; i++)
        {
            AnimatedPortrait animatedPortrait = animatedPortraitsPool[i];
            if (animatedPortrait == portrait)
            {
                portrait.transform.SetParent(this.transform);
                portrait.gameObject.SetActive(false);
                return;
            }
        }
        Object.Destroy(portrait.gameObject);
    }

    public void Render()
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            renderers[i].Render();
        }
    }

    private void OnAgeStartUpdate(AgeRenderManager renderManager)
    {
        Render();
    }

    /// <summary>
    /// Returns null when no prefab is assigned, without touching the renderers list.
    /// </summary>
    private AnimatedPortraitRenderer CreateRenderer(AnimatedPortraitPreset preset)
    {
        if (AnimatedPortraitRendererPrefab == null)
        {
            return null;
        }
        // Each new renderer is offset 100 units further along x by the current count, e.g. with
        // two renderers already stored the third sits at x = 200.
        Transform transform = Object.Instantiate<Transform>(AnimatedPortraitRendererPrefab, 100f * renderers.Count * Vector3.right, Quaternion.identity);
        AnimatedPortraitRenderer component = transform.GetComponent<AnimatedPortraitRenderer>();
        transform.parent = this.transform;
        transform.name = "AnimatedPortraitRenderer-" + preset.Name;
        component.SetActivePreset(preset.Name);
        return component;
    }

    private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
    {
        // Unsubscribes on the first Database change, so the pool is built only once.
        if (e.Action == RuntimeChangeAction.Database)
        {
            runtimeService.RuntimeChange               -= new System.EventHandler                <RuntimeChangeEventArgs>              (this.RuntimeService_RuntimeChange);
            CreateAnimtedPortraitPool();
        }
    }

    /// <summary>
    /// Two passes: first collect affinity elements that have a model path, preloading the model for
    /// those with PreloadCount above zero; then instantiate PreloadCount copies of each.
    /// </summary>
    private void CreateAnimtedPortraitPool()
    {
        IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
        affinityGuiElements = new List<AffinityGuiElement>();
        GuiElement[] values = database.GetValues();
        for (int i = 0; i < values.Length; i++)
        {
            AffinityGuiElement affinityGuiElement = values[i] as AffinityGuiElement;
            if (affinityGuiElement != null && affinityGuiElement.ModelPath != null)
            {
                affinityGuiElements.Add(affinityGuiElement);
                if (affinityGuiElement.PreloadCount > 0)
                {
                    affinityGuiElement.PreloadedModel = affinityGuiElement.LoadModel();
                }
            }
        }
        animatedPortraitsPool = new List<AnimatedPortrait>();
        for (int j = 0; j < affinityGuiElements.Count; j++)
        {
            AffinityGuiElement affinityGuiElement = affinityGuiElements[j];
            for (int k = 0; k < affinityGuiElement.PreloadCount; k++)
            {
                AddAnimatedPortaitToPool(affinityGuiElement);
            }
        }
        // Recorded so that GameUnloading can trim the pool back to exactly this preload.
        initialPoolSize = animatedPortraitsPool.Count;
    }

    /// <summary>
    /// When LoadModel returns null or the instance has no AnimatedPortrait, nothing is added, so
    /// the pool can end up holding fewer than PreloadCount copies.
    /// </summary>
    private void AddAnimatedPortaitToPool(AffinityGuiElement affinityGuiElement)
    {
        GameObject gameObject = affinityGuiElement.LoadModel();
        if (gameObject != null)
        {
            Object @object = Object.Instantiate<GameObject>(gameObject);
            if (@object != null)
            {
                AnimatedPortrait animatedPortrait = (@object as GameObject).GetComponent<AnimatedPortrait>();
                if (animatedPortrait != null)
                {
                    // Strips the "(Clone)" suffix that Instantiate adds, so the name matches the
                    // one GetOrCreateAnimatedPortait compares against.
                    animatedPortrait.name = animatedPortrait.name.Replace("(Clone)", string.Empty);
                    animatedPortrait.transform.SetParent(this.transform);
                    animatedPortrait.gameObject.SetActive(false);
                    animatedPortraitsPool.Add(animatedPortrait);
                }
            }
        }
    }

    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        Game game = e.Game as Game;
        if (game == null)
        {
            return;
        }
        if (e.Action == GameChangeAction.GameCreation)
        {
            // Counts extra copies per affinity name. The first empire adds 1 only when the element
            // preloads nothing (PreloadCount <= 0), and each further empire adds 1. Example: three
            // empires sharing an affinity with PreloadCount 2 add 0 + 1 + 1 = 2, giving 4 in the
            // pool; with PreloadCount 0 they add 3.
            Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
            IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
            foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
            {
                StaticString staticString = majorEmpire.Faction.AffinityMapping.Name;
                GuiElement guiElement;
                if (!database.TryGetValue(staticString, out guiElement))
                {
                    continue;
                }
                AffinityGuiElement affinityGuiElement = guiElement as AffinityGuiElement;
                if (affinityGuiElement == null)
                {
                    continue;
                }
                if (!dictionary.ContainsKey(staticString))
                {
                    dictionary.Add(staticString, (affinityGuiElement.PreloadCount <= 0) ? 1 : 0);
                }
                else
                {
                    dictionary[staticString]++;
                }
            }
            using (Dictionary<StaticString, int>.Enumerator portraitCountEnumerator = dictionary.GetEnumerator())
            {
                while (portraitCountEnumerator.MoveNext())
                {
                    KeyValuePair<StaticString, int> portraitCount = portraitCountEnumerator.Current;
                    GuiElement guiElement;
                    if (!database.TryGetValue(portraitCount.Key, out guiElement))
                    {
                        continue;
                    }
                    AffinityGuiElement affinityGuiElement = guiElement as AffinityGuiElement;
                    if (affinityGuiElement == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < portraitCount.Value; i++)
                    {
                        AddAnimatedPortaitToPool(affinityGuiElement);
                    }
                }
                // Ends the handler after creation, so the GameUnloading check below is reached
                // only for other actions.
                return;
            }
        }
        if (e.Action == GameChangeAction.GameUnloading)
        {
            // Walks backward so RemoveAt does not shift entries still to be visited; indices below
            // initialPoolSize (the database preload) are kept.
            for (int i = animatedPortraitsPool.Count - 1; i >= initialPoolSize; i--)
            {
                Object.Destroy(animatedPortraitsPool[i].gameObject);
                animatedPortraitsPool.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// CreateRenderer instantiates this and reads its AnimatedPortraitRenderer component.
    /// </summary>
    public Transform AnimatedPortraitRendererPrefab;

    [SerializeField]
    private bool doNotUsePool;

    private IRuntimeService runtimeService;

    private List<AnimatedPortrait> animatedPortraitsPool;

    private List<AffinityGuiElement> affinityGuiElements;

    private int initialPoolSize;

    /// <summary>
    /// One entry per created renderer; Render walks all of them whether or not the pool is used.
    /// </summary>
    private List<AnimatedPortraitRenderer> renderers = new List<AnimatedPortraitRenderer>();
}

/*
 * Shows one screen label per planet of the star system that the game window has in focus, and
 * keeps those labels in step with the game state. Labels come from a pool: ShowLabel reuses a
 * pooled label or creates one from the prefab, and HideAllLabels hides, unbinds and returns every
 * active label to the pool. Awake builds the event delegates. The StarSystemNode and
 * DepartmentOfTheTreasury setters then attach those delegates to the current node and treasury, so
 * node and resource events set Dirty and Refresh redraws every label. Each frame SpecificUpdate
 * moves and sizes the labels from the camera that Load obtained. OnBeginShow binds the focused
 * node and OnBeginHide releases it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public abstract class PlanetLabelsWindow : GuiWindow
{
  /// <summary>
  /// Prefab cloned under PlanetLabelsContainer when ShowLabel finds the pool empty.
  /// </summary>
  public Transform PlanetLabelPrefab;

  public AgeTransform PlanetLabelsContainer;

  /// <summary>
  /// Passed to each label's BindPlanet along with its planet.
  /// </summary>
  public float PlanetRadiusFactor;

  protected Cyrotor.WeakReference<ICameraService> cameraService;
    
  /// <summary>
  /// Labels that are shown and bound, one per planet of the current node; SpecificUpdate and
  /// Refresh walk this list.
  /// </summary>
  protected List<PlanetLabel> planetLabels = new List<PlanetLabel>();

  /// <summary>
  /// Hidden, unbound labels kept for reuse so that rebuilding the labels does not clone the prefab
  /// again.
  /// </summary>
  protected Stack<PlanetLabel> planetLabelsPool = new Stack<PlanetLabel>();

  protected StarSystemNode privateStarSystemNode;

  protected StarSystemNode StarSystemNode
  {
    get
    {
      return this.privateStarSystemNode;
    }
    set
    {
      // Detaching the four handlers from the old node before switching means a node that is no
      // longer focused cannot mark this window dirty. Because the same delegate instances from
      // Awake are used, assigning the same node twice removes the handlers and adds them back
      // once, so none is doubled.
      if (this.privateStarSystemNode != null)
      {
        StarSystemNode previousNode = this.privateStarSystemNode;
        previousNode.Refreshed -= this.starSystemNodeRefreshedHook;
        this.privateStarSystemNode.OnColonizationChanged -= this.starSystemNodeOnColonizationChangedHook;
        this.privateStarSystemNode.OnDockedEntitiesCollectionChanged -= this.starSystemNodeOnDockedEntitiesCollectionChangedHook;
        this.privateStarSystemNode.DefinitionApplied -= this.starSystemNodeDefinitionAppliedHook;
      }
      this.privateStarSystemNode = value;
      if (this.privateStarSystemNode != null)
      {
        StarSystemNode newNode = this.privateStarSystemNode;
        newNode.Refreshed += this.starSystemNodeRefreshedHook;
        this.privateStarSystemNode.OnColonizationChanged += this.starSystemNodeOnColonizationChangedHook;
        this.privateStarSystemNode.OnDockedEntitiesCollectionChanged += this.starSystemNodeOnDockedEntitiesCollectionChangedHook;
        this.privateStarSystemNode.DefinitionApplied += this.starSystemNodeDefinitionAppliedHook;
      }
    }
  }

  private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

  private StarSystemNode.ColonizationChangedEventHandler starSystemNodeOnColonizationChangedHook;

  private EventHandler starSystemNodeDefinitionAppliedHook;

  private DepartmentOfTheTreasury DepartmentOfTheTreasury
  {
    get
    {
      return this.privateDepartmentOfTheTreasury;
    }
    set
    {
      // Same pattern as StarSystemNode: the handlers move from the old treasury to the new one,
      // and null detaches them without attaching any.
      if (this.privateDepartmentOfTheTreasury != null)
      {
        this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= this.departmentOfTheTreasuryResourcePropertyChangeHook;
        this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.departmentOfTheTreasuryResourceCollectionPassEndedHook;
      }
      this.privateDepartmentOfTheTreasury = value;
      if (this.privateDepartmentOfTheTreasury != null)
      {
        this.privateDepartmentOfTheTreasury.ResourcePropertyChange += this.departmentOfTheTreasuryResourcePropertyChangeHook;
        this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.departmentOfTheTreasuryResourceCollectionPassEndedHook;
      }
    }
  }

  private SimulationObjectWrapper.PropertiesRefreshedEventHandler starSystemNodeRefreshedHook;

  private CollectionChangeEventHandler starSystemNodeOnDockedEntitiesCollectionChangedHook;

  private EventHandler<ResourcePropertyChangeEventArgs> departmentOfTheTreasuryResourcePropertyChangeHook;

  private EventHandler departmentOfTheTreasuryResourceCollectionPassEndedHook;
    
  protected PlanetLabelsWindow()
  {
  }

  protected override void Awake()
  {
    base.Awake();
    // Each delegate is created once and kept in a field so the setters can remove exactly the
    // instance they added; the setters rely on this having run first.
    this.starSystemNodeRefreshedHook = new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.StarSystemNodeRefreshed);
    this.starSystemNodeOnColonizationChangedHook = new StarSystemNode.ColonizationChangedEventHandler(this.StarSystemNodeOnColonizationChanged);
    this.starSystemNodeOnDockedEntitiesCollectionChangedHook = new CollectionChangeEventHandler(this.StarSystemNodeOnDockedEntitiesCollectionChanged);
    this.starSystemNodeDefinitionAppliedHook = new EventHandler(this.StarSystemNodeDefinitionApplied);
    this.departmentOfTheTreasuryResourcePropertyChangeHook = new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasuryResourcePropertyChange);
    this.departmentOfTheTreasuryResourceCollectionPassEndedHook = new EventHandler(this.DepartmentOfTheTreasury_ResourceCollectionPassEnded);
  }

  protected override IEnumerator Load()
  {
    yield return base.Load();

    // The service may not exist yet, so the callback stores the weak reference whenever the
    // service becomes available.
    yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(delegate(Cyrotor.WeakReference<ICameraService> serviceWeakRef)
    {
      this.cameraService = serviceWeakRef;
    });
  }

  protected override void Unload()
  {
    this.cameraService = null;

    base.Unload();
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);
    this.StarSystemNode = Gui.GuiGameWindowService.FocusedStarSystemNode;

    // Labels are built only when the player empire's visibility of the node, read as a byte, is 1
    // or more; a value of 0 leaves the window without labels.
    if (this.StarSystemNode != null && (byte)this.StarSystemNode.Visibility[Gui.PlayerEmpire] >= 1)
    {
      for (int i = 0; i < this.StarSystemNode.Planets.Count; ++i)
      {
        this.ShowLabel(this.StarSystemNode.Planets[i]);
      }
    }
  }

  protected override void OnBeginHide(bool instant)
  {
    this.HideAllLabels(instant);
    this.StarSystemNode = null;

    base.OnBeginHide(instant);
  }

  protected override void SpecificUpdate()
  {
    base.SpecificUpdate();

    for (int i = 0; i < this.planetLabels.Count; ++i)
    {
      // Runs every frame, so it needs cameraService to have been set by Load; Unload sets it back
      // to null.
      this.planetLabels[i].RefreshPositionAndSize(this.cameraService.Target.Camera);
    }
  }

  protected override void Refresh()
  {
    base.Refresh();
    // Resets the shared static counter on PlanetCuriosityItem so that each refresh pass over the
    // labels starts it at zero.
    PlanetCuriosityItem.CuriosityIndex = 0;
    for (int i = 0; i < this.planetLabels.Count; ++i)
    {
      this.planetLabels[i].RefreshNow();
    }
  }

  protected virtual PlanetLabel ShowLabel(Planet planet)
  {
    PlanetLabel planetLabel;

    // A pooled label is already loaded and hidden, so only binding is needed before it is reused.
    if (this.planetLabelsPool.Count > 0)
    {
      planetLabel = this.planetLabelsPool.Pop();
      
      this.BindPlanetLabel(planetLabel, planet);
    }
    else
    {
      planetLabel = this.PlanetLabelsContainer.InstantiateChild<PlanetLabel>(this.PlanetLabelPrefab, "PlanetLabel");
      // A new label is loaded and then hidden instantly, which puts it in the same hidden state as
      // a pooled one before the Show below.
      planetLabel.Load();
      planetLabel.Hide(true);
      this.BindPlanetLabel(planetLabel, planet);
    }
    
    this.planetLabels.Add(planetLabel);
    planetLabel.Show();

    return planetLabel;
  }

  private void HideLabel(Planet planet, bool instant)
  {
    for (int i = 0; i < this.planetLabels.Count; ++i)
    {
      var planetLabel = this.planetLabels[i];
      // Labels are matched by planet GUID, not by reference, and only the first match is handled.
      if (planetLabel.Planet.GUID == planet.GUID)
      {
        planetLabel.Hide(instant);
        this.UnbindPlanetLabel(planetLabel);
        this.planetLabelsPool.Push(planetLabel);
        return;
      }
    }
  }

  protected virtual void BindPlanetLabel(PlanetLabel planetLabel, Planet planet)
  {
    // The label's Client becomes this window's GameObject; UnbindPlanetLabel clears it again in
    // reverse order.
    planetLabel.Client = this.gameObject;
    planetLabel.BindPlanet(planet, this.PlanetRadiusFactor);
  }

  protected virtual void UnbindPlanetLabel(PlanetLabel planetLabel)
  {
    planetLabel.UnbindPlanet();
    planetLabel.Client = null;
  }

  /// <summary>
  /// Overridable hook for the node's colonization event; this class does nothing with it.
  /// </summary>
  protected virtual void StarSystemNodeOnColonizationChanged(object sender)
  {
  }

  protected virtual void OnPlayerEmpireChanged(Empire empire)
  {
    if (empire == null)
    {
      this.DepartmentOfTheTreasury = null;
    }
    else
    {
      // Follows the new player's treasury so that its resource events mark the labels dirty.
      this.DepartmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
    }

    if (this.Visible == false || this.StarSystemNode == null)
    {
      return;
    }

    // The labels are rebuilt for the new player. Unlike OnBeginShow, this rebuild does not check
    // visibility.
    this.HideAllLabels(true);

    for (int i = 0; i < this.StarSystemNode.Planets.Count; ++i)
    {
      this.ShowLabel(this.StarSystemNode.Planets[i]);
    }
  }

  protected void HideAllLabels(bool instant)
  {
    for (int i = 0; i < this.planetLabels.Count; ++i)
    {
      this.planetLabels[i].Hide(instant);
      this.UnbindPlanetLabel(this.planetLabels[i]);
      // Each label goes back to the pool inside the loop, and the list is cleared only after the
      // loop, so the indexes stay valid while it runs.
      this.planetLabelsPool.Push(this.planetLabels[i]);
    }

    this.planetLabels.Clear();
  }

  private void StarSystemNodeRefreshed(object sender)
  {
    // Refreshes from the node are ignored while the window is hiding; the other handlers set Dirty
    // in every case.
    if (this.Hiding == false)
    {
      this.Dirty = true;
    }
  }

  private void DepartmentOfTheTreasuryResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
  {
    this.Dirty = true;
  }

  private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
  {
    this.Dirty = true;
  }

  private void StarSystemNodeOnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
  {
    this.Dirty = true;
  }

  private void StarSystemNodeDefinitionApplied(object sender, EventArgs e)
  {
    // A new definition can change the node's planets, so every label is rebound from the current
    // Planets list, not just redrawn.
    this.HideAllLabels(true);

    if (this.StarSystemNode != null)
    {
      for (int i = 0; i < this.StarSystemNode.Planets.Count; ++i)
      {
        this.ShowLabel(this.StarSystemNode.Planets[i]);
      }
    }

    this.Dirty = true;
  }
}

using Cyrotor.Unity.Framework;
#if ENABLE_DIAGNOSTICS
using Cyrotor.Unity.Gui;
#endif
using Cyrotor.Unity.View;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TechnologyStageItem : GuiBehaviour
{
    #region Constants

    public const float ArcSpreadNormalized = 32f;
    public const float ArcSpreadUnlockNormalized = 10f;

    public const float StageFrameNormalizedBaseWidth = 24f;
    public const float StageFrameNormalizedAdditionalWidth = 32f;

    public const float StageFrameLabelNormalizedWidth = 24f;
    public const float StageFrameLabelNormalizedHeight = 10f;

    #endregion

    #region Fields

    public AgePrimitiveArc TopArc;
    public AgePrimitiveArc BottomArc;

    public AgeTransform LockGroup;
    public AgePrimitiveSector BottomShadow;
    public AgePrimitiveArc[] Arcs;
    public AgePrimitiveArc BottomLockedArc;
    public AgeTransform StageNameGroup;
    public AgeTooltip StageTooltip;
    public AgePrimitiveSector StageNameBackground;
    public Color StageNameBackgroundLocked;
    public Color StageNameBackgroundUnlocked;
    public AgePrimitiveLabel StageNumber;
    public AgePrimitiveLineRadial StageFrameLeft;
    public AgePrimitiveLineRadial StageFrameRight;
    public AgePrimitiveArc StageFrameTop;
    public GuiHighlightBaseTarget StageNameHighlightTarget;

    public AgePrimitiveSector BackgroundSector;
    public AgeControlButton GodCursorUnlock;
    public AgePrimitiveSector HighlightSector;
    public AgeTransform UnlockProgressContainer;
    public Transform UnlockProgressPrefab;
    public AgeTransform TechnologyUnlocksContainer;
    public Transform TechnologyUnlockItemPrefab;

    public DeedItem2 DeedItem;

    private List<bool> unlocksList = new List<bool>();

    private List<GuiUnlock> availableTechnologyGuiUnlocks = new List<GuiUnlock>();
    private List<TechnologyItem2> technologyItems;

    private int maxUnlocks;
    private int currentUnlocks;

    private GuiValueObserverMultiplier observerStageNumber;

    private float angle;
    private float angleSpread = 8f;

    private AgeTransform tutorialHighlightFrameOverride;

    private DepartmentOfScience departmentOfScience;

    private AgeTransform.RefreshTableItem<bool> showUnlockProgressDelegateHook;
    private AgeTransform.RefreshTableItem<bool> hideUnlockProgressDelegateHook;
    private AgeTransform.RefreshTableItem<bool> refreshUnlockProgressDelegateHook;

    #endregion

    #region Properties

    public bool FirstRefresh
    {
        get;
        set;
    }

    public GuiTechnologyStage GuiTechnologyStage
    {
        get;
        private set;
    }

    public GuiValueController GuiValueController
    {
        get;
        private set;
    }

    public Empire Empire
    {
        get;
        private set;
    }

    public float MinAngle
    {
        get;
        private set;
    }

    public float MaxAngle
    {
        get;
        private set;
    }

    public float MinRadius
    {
        get;
        private set;
    }

    public float MaxRadius
    {
        get;
        private set;
    }

    public float ViewportNormalizedSize
    {
        get;
        private set;
    }

    public bool Locked
    {
        get;
        private set;
    }

    #endregion

    #region Methods

    public void Bind(GuiTechnologyStage guiTechnologyStage, float minRadius, float maxRadius, float minAngle, float maxAngle, float viewportNormalizedSize, GuiValueController zoomController, AgeTransform highlightFrame)
    {
        Cyrotor.Unity.View.ICursorService cursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
        Gui.AssertNotNull(cursorService);
        cursorService.CursorChanged += this.CursorService_CursorChanged;
        this.GuiTechnologyStage = guiTechnologyStage;
        this.GuiValueController = zoomController;
        this.name = this.GuiTechnologyStage.Name;
        this.MinRadius = minRadius;
        this.MaxRadius = maxRadius;
        this.MinAngle = minAngle;
        this.MaxAngle = maxAngle;
        this.ViewportNormalizedSize = viewportNormalizedSize;
        this.tutorialHighlightFrameOverride = highlightFrame;

        // Shadow
        this.BottomShadow.MaxRadius = this.MinRadius;
        this.BottomShadow.MinRadius = this.MinRadius - 0.2f * (this.MaxRadius - this.MinRadius);
        this.BottomShadow.MinAngle = this.MinAngle;
        this.BottomShadow.MaxAngle = this.MaxAngle;
        this.SetupSectorModifiers(this.BottomShadow);

        // Arcs
        int currentDepth = 1;
        for (int i = 0; i < this.Arcs.Length; i++)
        {
            this.Arcs[i].MinAngle = this.MinAngle;
            this.Arcs[i].MaxAngle = this.MaxAngle;
            this.Arcs[i].Radius = this.MinRadius + currentDepth / 6f * (this.MaxRadius - this.MinRadius);
            this.SetupArcModifiers(this.Arcs[i]);
            currentDepth++;
        }

        // BackgroundSector
        this.BackgroundSector.MaxRadius = this.MaxRadius;
        this.BackgroundSector.MinRadius = this.MinRadius;
        this.BackgroundSector.MinAngle = this.MinAngle;
        this.BackgroundSector.MaxAngle = this.MaxAngle;
        this.SetupSectorModifiers(this.BackgroundSector);

        // HighlightSector
        this.HighlightSector.MaxRadius = this.MaxRadius;
        this.HighlightSector.MinRadius = this.MinRadius;
        this.HighlightSector.MinAngle = this.MinAngle;
        this.HighlightSector.MaxAngle = this.MaxAngle;

        // TopArc
        this.TopArc.Radius = this.MaxRadius;
        this.TopArc.MinAngle = this.MinAngle;
        this.TopArc.MaxAngle = this.MaxAngle;
        this.BottomLockedArc.Radius = this.MinRadius;
        this.BottomLockedArc.MinAngle = this.MinAngle;
        this.BottomLockedArc.MaxAngle = this.MaxAngle;

        // BottomArc
        if (this.BottomArc.AgeTransform.Visible)
        {
            this.BottomArc.Radius = this.MinRadius;
            this.BottomArc.MinAngle = this.MinAngle;
            this.BottomArc.MaxAngle = this.MaxAngle;
        }

        // UnlockInfo
        this.unlocksList.Clear();
        int unlockTechnologyCount = this.GuiTechnologyStage.UnlockTechnologyCount;
        for (int i = 0; i < unlockTechnologyCount; i++)
        {
            this.unlocksList.Add(true);
        }

        float radius = this.ViewportNormalizedSize * 0.5f * this.MinRadius;
        this.angleSpread = Mathf.Rad2Deg * 0.5f * 20f / radius;
        this.angle = 0.5f * (this.MinAngle + this.MaxAngle);
        this.angle -= 0.5f * this.angleSpread * (unlockTechnologyCount - 1);
        this.UnlockProgressContainer.StrictVisibility = true;
        this.UnlockProgressContainer.ReserveChildren<bool>(this.unlocksList.Count, this.UnlockProgressPrefab, "UnlockProgress");
        this.UnlockProgressContainer.RefreshChildrenIList<bool>(unlocksList, this.BindUnlockProgress);

        // Technologies
        this.technologyItems = new List<TechnologyItem2>();

        // Status
        this.Locked = true;
        this.FirstRefresh = true;

        // StageTooltip
        this.StageTooltip.Content = this.GuiTechnologyStage.Name;
        this.StageTooltip.Class = this.GuiTechnologyStage.TooltipClass;
        this.StageTooltip.Target = this.GuiTechnologyStage;
    }

    public void Unbind()
    {
        // Status
        foreach (TechnologyStageUnlockProgress child in this.UnlockProgressContainer.GetChildren<TechnologyStageUnlockProgress>(true))
        {
            child.Unbind();
        }

        this.GuiValueController = null;
        this.technologyItems = null;

        Cyrotor.Unity.View.ICursorService cursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
        Gui.AssertNotNull(cursorService);
        cursorService.CursorChanged -= this.CursorService_CursorChanged;
    }

    public void BindUnlocks(Empire empire)
    {
        this.Empire = empire;
        this.departmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
        this.availableTechnologyGuiUnlocks.Clear();
        for (int i = 0; i < this.GuiTechnologyStage.TechnologyUnlocks.Count; i++)
        {
            GuiUnlock guiUnlockTechnology = this.GuiTechnologyStage.TechnologyUnlocks[i];
            IPrerequisiteProvider prerequisiteProvider = guiUnlockTechnology.Unlock as IPrerequisiteProvider;
            if (prerequisiteProvider != null && !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(empire.SimulationObject, prerequisiteProvider, ConstructionFlags.UnlockAvailability))
            {
                continue;
            }
            this.availableTechnologyGuiUnlocks.Add(guiUnlockTechnology);
        }

        this.BindStageFrame();
        this.TechnologyUnlocksContainer.ReserveChildren<GuiUnlock>(this.availableTechnologyGuiUnlocks.Count, this.TechnologyUnlockItemPrefab, "TechnologyUnlock");
        this.TechnologyUnlocksContainer.RefreshChildrenIList<GuiUnlock>(this.availableTechnologyGuiUnlocks, this.BindTechnologyUnlock);
    }

    public void RefreshUnlocksBackground()
    {
        var unlocksCount = this.TechnologyUnlocksContainer.Children.Count;
        for (int i = 0; i < unlocksCount; i++)
        {
            UnlockableItem unlockableItem = this.TechnologyUnlocksContainer.Children[i].GetComponent<UnlockableItem>();
            if (unlockableItem.Background != null)
            {
                unlockableItem.Background.AgeTransform.Visible = !Locked;
            }
        }   
    }

    public void UnbindUnlocks()
    {
        foreach (UnlockableItem unlockableItem in this.TechnologyUnlocksContainer.GetChildren<UnlockableItem>(true))
        {
            unlockableItem.Unbind();
            unlockableItem.AgeTransform.Visible = false;
        }
        this.UnbindStageFrame();
        this.departmentOfScience = null;
        this.Empire = null;
    }

    public void BindDeed(Empire empire)
    {
        this.DeedItem.Bind(this.GuiTechnologyStage, this.GuiValueController, empire);
        float deedPositionRadius = this.ViewportNormalizedSize * 0.5f * 0.5f * (this.MinRadius + this.MaxRadius);
        float deedPositionAngle = Mathf.Deg2Rad * (90f - 0.5f * (this.MinAngle + this.MaxAngle));
        float newX = Mathf.Round(this.ViewportNormalizedSize * 0.5f + deedPositionRadius * Mathf.Cos(deedPositionAngle));
        float newY = Mathf.Round(this.ViewportNormalizedSize * 0.5f - deedPositionRadius * Mathf.Sin(deedPositionAngle));
        this.DeedItem.SetPosition(newX, newY);
        this.DeedItem.AgeTransform.Visible = true;
    }

    public void UnbindDeed()
    {
        this.DeedItem.AgeTransform.Visible = false;
        this.DeedItem.Unbind();
    }

    public void RegisterTechnology(TechnologyItem2 technologyItem)
    {
        this.technologyItems.Add(technologyItem);
        float x;
        float y;
        this.ComputeNormalizedTechnologyPosition(technologyItem, out x, out y);
        technologyItem.SetPosition(x, y);
    }

    public void UnregisterTechnologies()
    {
        this.technologyItems.Clear();
    }

    public void Refresh()
    {
        bool newLockStatus = !(this.departmentOfScience.GetTechnologyState(this.GuiTechnologyStage.TechnologyStageDefinition.Name) == ScienceConstructibleElement.State.Researched);

        if (this.FirstRefresh)
        {
            this.Locked = newLockStatus;
            this.FirstRefresh = false;
            this.StageNameBackground.TintColor = this.Locked ? this.StageNameBackgroundLocked : this.StageNameBackgroundUnlocked;
            this.RefreshUnlocksBackground();
        }

        if (this.Locked == newLockStatus)
        {
            if (this.Locked)
            {
                this.LockGroup.ResetAllModifiers(false);
            }
            else
            {
                this.LockGroup.ResetAllModifiers();
            }
            this.StageNameBackground.TintColor = this.Locked ? this.StageNameBackgroundLocked : this.StageNameBackgroundUnlocked;
            this.RefreshUnlocksBackground();
        }
        else
        {
            this.LockGroup.StartAllModifiers(newLockStatus);
            StartCoroutine(this.DefferedLockUnlock(newLockStatus));
        }

        this.RefreshUnlocks();

        // Update TechnologyItems.
        this.StageTooltip.Context = Gui.PlayerEmpire;
        foreach (TechnologyItem2 technologyItem in this.technologyItems)
        {
            technologyItem.Refresh();
        }
        this.DeedItem.Refresh();
    }

    public void RefreshUnlocks()
    {
        this.maxUnlocks = this.GuiTechnologyStage.UnlockTechnologyCount;
        this.currentUnlocks = this.GuiTechnologyStage.CurrentTechnologyCount(this.Empire);
        if (this.currentUnlocks < this.maxUnlocks)
        {
            this.unlocksList.Clear();
            for (int i = 0; i < this.maxUnlocks; i++)
            {
                this.unlocksList.Add(i < this.currentUnlocks);
            }
            this.UnlockProgressContainer.RefreshChildrenIList<bool>(this.unlocksList, this.refreshUnlockProgressDelegateHook);
        }
        else
        {
            foreach (AgeTransform child in this.UnlockProgressContainer.Children)
            {
                child.Visible = false;
            }
        }
    }

    public void Blend(float currentTransparency, float zoomFactor, bool animationInProgress, bool previousUnlocked)
    {
        this.StageNameGroup.Alpha = currentTransparency;
        this.StageNameGroup.Visible = currentTransparency > 0.0f && zoomFactor != 1f && !animationInProgress;
        this.TechnologyUnlocksContainer.Alpha = currentTransparency;
        this.TechnologyUnlocksContainer.Visible = this.StageNameGroup.Visible;
        this.UnlockProgressContainer.Alpha = currentTransparency;
        if (animationInProgress)
        {
            this.UnlockProgressContainer.Visible = false;
        }
        else if (zoomFactor == 1f)
        {
            this.UnlockProgressContainer.Visible = this.currentUnlocks < this.maxUnlocks && previousUnlocked;
        }
        else
        {
            this.UnlockProgressContainer.Visible = this.currentUnlocks < this.maxUnlocks;
        }
        if (this.UnlockProgressContainer.Visible)
        {
            if (zoomFactor == 1f)
            {
                this.UnlockProgressContainer.RefreshChildrenIList<bool>(this.unlocksList, this.hideUnlockProgressDelegateHook);
            }
            else
            {
                this.UnlockProgressContainer.RefreshChildrenIList<bool>(this.unlocksList, this.showUnlockProgressDelegateHook);
            }
        }

        this.BottomLockedArc.AgeTransform.Visible = this.Locked && previousUnlocked && !animationInProgress;
        this.BottomLockedArc.AgeTransform.Alpha = currentTransparency;

        if (!this.LockGroup.ModifiersRunning)
        {
            this.LockGroup.Visible = this.Locked;
        }

        this.GodCursorUnlock.Enable = this.Locked && GodGalaxyCursor.IsGuiInGodMode();
    }

    public float GetTechnologyAngle(TechnologyItem2 technologyItem)
    {
        float stageHalfSize = this.ViewportNormalizedSize * 0.5f * 0.5f * (this.MinRadius + this.MaxRadius);
        float deltaAngle = (TechnologyStageItem.ArcSpreadNormalized * technologyItem.GuiTechnology.PositionX) / stageHalfSize;
        float deltaAngleInDegrees = deltaAngle * Mathf.Rad2Deg;
        float mainAngle = 0.5f * (this.MinAngle + this.MaxAngle);
        float angle = mainAngle + deltaAngleInDegrees;
        return angle;
    }

    protected override void Awake()
    {
        base.Awake();
        this.observerStageNumber = this.StageNumber.GetComponent<GuiValueObserverMultiplier>();
        this.showUnlockProgressDelegateHook = new AgeTransform.RefreshTableItem<bool>(this.ShowUnlockProgress);
        this.hideUnlockProgressDelegateHook = new AgeTransform.RefreshTableItem<bool>(this.HideUnlockProgress);
        this.refreshUnlockProgressDelegateHook = new AgeTransform.RefreshTableItem<bool>(this.RefreshUnlockProgress);
    }

    private void BindStageFrame()
    {
        // Definition de la taille de la frame en fonction du nombre d'unlocks
        float frameSizeNormalized = TechnologyStageItem.StageFrameNormalizedBaseWidth;
        int unlocksCount = this.availableTechnologyGuiUnlocks.Count;
        if (unlocksCount > 0)
        {
            float pairCount = (unlocksCount % 2 == 0 ? unlocksCount / 2 : unlocksCount / 2 + 1);
            frameSizeNormalized += pairCount * TechnologyStageItem.StageFrameNormalizedAdditionalWidth;
        }
        float radius = this.ViewportNormalizedSize * this.MinRadius;
        float angularSize = Mathf.Rad2Deg * frameSizeNormalized / radius;
        float mainAngle = 0.5f * (this.MinAngle + this.MaxAngle);
        float frameBackgroundMinAngle = mainAngle - 0.5f * angularSize;
        float frameBackgroundMaxAngle = mainAngle + 0.5f * angularSize;

        // Définition de la taille et de la position de la frame
        float frameRadiusMin = this.MinRadius;
        float frameRadiusMax = this.Arcs[0].Radius;
        this.StageNameBackground.MinRadius = frameRadiusMin;
        this.StageNameBackground.MaxRadius = frameRadiusMax;
        this.StageNameBackground.MinAngle = frameBackgroundMinAngle;
        this.StageNameBackground.MaxAngle = frameBackgroundMaxAngle;

        this.StageFrameTop.Radius = frameRadiusMax;
        this.StageFrameTop.MinAngle = frameBackgroundMinAngle;
        this.StageFrameTop.MaxAngle = frameBackgroundMaxAngle;

        this.StageFrameLeft.MinRadius = frameRadiusMin;
        this.StageFrameLeft.MaxRadius = frameRadiusMax;
        this.StageFrameLeft.Angle = frameBackgroundMinAngle;

        this.StageFrameRight.MinRadius = frameRadiusMin;
        this.StageFrameRight.MaxRadius = frameRadiusMax;
        this.StageFrameRight.Angle = frameBackgroundMaxAngle;

        // Définition du label du stage
        this.StageNumber.Text = this.GuiTechnologyStage.StageNumber.ToString();
        float labelNormalizedRadius = 0.5f * (this.StageFrameLeft.MinRadius + this.StageFrameLeft.MaxRadius);
        this.observerStageNumber.Bind(this.GuiValueController);
        this.ComputeLabelPosition(this.StageNumber, mainAngle, labelNormalizedRadius);

        if (this.StageNameHighlightTarget != null)
        {
            this.StageNameHighlightTarget.FrameOverride = this.tutorialHighlightFrameOverride;
            this.StageNameHighlightTarget.Register();
        }
    }

    private void UnbindStageFrame()
    {
        if (this.StageNameHighlightTarget != null)
        {
            this.StageNameHighlightTarget.FrameOverride = null;
            this.StageNameHighlightTarget.Unregister();
        }

        this.observerStageNumber.Unbind();
    }

    private void SetupSectorModifiers(AgePrimitiveSector sector)
    {
        AgeModifierSet rotationModifier = sector.AgeTransform.AgeFirstModifierSet;
        rotationModifier.ModifierItems[0].SetValue(0, 0.5f * (sector.MinAngle + sector.MaxAngle));
        rotationModifier.ModifierItems[0].SetValue(1, sector.MinAngle);
        rotationModifier.ModifierItems[1].SetValue(0, 0.5f * (sector.MinAngle + sector.MaxAngle));
        rotationModifier.ModifierItems[1].SetValue(1, sector.MaxAngle);
    }

    private void SetupArcModifiers(AgePrimitiveArc arc)
    {
        AgeModifierSet rotationModifier = arc.AgeTransform.AgeFirstModifierSet;
        rotationModifier.ModifierItems[0].SetValue(0, 0.5f * (arc.MinAngle + arc.MaxAngle));
        rotationModifier.ModifierItems[0].SetValue(1, arc.MinAngle);
        rotationModifier.ModifierItems[1].SetValue(0, 0.5f * (arc.MinAngle + arc.MaxAngle));
        rotationModifier.ModifierItems[1].SetValue(1, arc.MaxAngle);
    }

    private void BindUnlockProgress(AgeTransform item, bool unlocked, int index)
    {
        TechnologyStageUnlockProgress unlockProgress = item.GetComponent<TechnologyStageUnlockProgress>();
        this.ComputeNormalizedItemPosition(item, this.angle, this.MinRadius - 0.00882353f, TechnologyStageUnlockProgress.StageUnlockNormalizedSize, TechnologyStageUnlockProgress.StageUnlockNormalizedSize);
        unlockProgress.Bind(this.GuiValueController, this.tutorialHighlightFrameOverride);
        this.angle += this.angleSpread;
    }

    private void RefreshUnlockProgress(AgeTransform item, bool unlocked, int index)
    {
        TechnologyStageUnlockProgress unlockProgress = item.GetComponent<TechnologyStageUnlockProgress>();
        bool unlockedSpecial = !this.Locked && this.currentUnlocks < this.maxUnlocks;
        unlockProgress.Refresh(unlocked, this.currentUnlocks, this.unlocksList.Count, unlockedSpecial);
    }

    private void ShowUnlockProgress(AgeTransform item, bool unlocked, int index)
    {
        TechnologyStageUnlockProgress unlockProgress = item.GetComponent<TechnologyStageUnlockProgress>();
        unlockProgress.LockedIcon.AgeTransform.Alpha = 1.0f;
        unlockProgress.UnlockedIcon.AgeTransform.Alpha = 1.0f;
    }

    private void HideUnlockProgress(AgeTransform item, bool unlocked, int index)
    {
        TechnologyStageUnlockProgress unlockProgress = item.GetComponent<TechnologyStageUnlockProgress>();
        unlockProgress.LockedIcon.AgeTransform.Alpha = 0.0f;
        unlockProgress.UnlockedIcon.AgeTransform.Alpha = 0.0f;
    }

    private void BindTechnologyUnlock(AgeTransform tableItem, GuiUnlock guiUnlock, int index)
    {
        tableItem.Anchored = false;
        UnlockableItem unlockableItem = tableItem.GetComponent<UnlockableItem>();
        if (unlockableItem != null)
        {
            unlockableItem.UnlockSubcategory.MinAngle = 0f;
            unlockableItem.UnlockSubcategory.MaxAngle = 360f;

            float radius = 0.5f * (this.MinRadius + this.Arcs[0].Radius);
            float baseRadius = this.ViewportNormalizedSize * this.MinRadius;
            float baseArcSize = Mathf.Rad2Deg * 24f / baseRadius;
            float baseAngle = 0.5f * (this.MinAngle + this.MaxAngle);
            float refBaseMinAngle = baseAngle - 0.5f * baseArcSize;
            float refBaseMaxAngle = baseAngle + 0.5f * baseArcSize;
            float arcSize = refBaseMaxAngle - refBaseMinAngle;

            // Dispatch available icons
            float angle = 0f;
            if (index % 2 == 0)
            {
                angle = refBaseMaxAngle + arcSize * (0.27f + (0.65f * (index / 2)));
            }
            else
            {
                angle = refBaseMinAngle - arcSize * (0.27f + (0.65f * (index / 2)));
            }

            unlockableItem.Bind(guiUnlock, this.Empire);
            this.ComputeItemPosition(tableItem, angle, radius, 8f, 8f);
        }
    }

    private void OnUnlockStageCb(GameObject obj)
    {
        var state = this.departmentOfScience.GetTechnologyState(this.GuiTechnologyStage.TechnologyStageDefinition.Name);
        if (state == ScienceConstructibleElement.State.NotAvailable)
        {
            OrderUnlockTechnology orderUnlockTechnology = new OrderUnlockTechnology(this.Empire.Index, this.GuiTechnologyStage.TechnologyStageDefinition.Name, false);
            this.Empire.PlayerControllers.Client.PostOrder(orderUnlockTechnology);
        }
    }

    private void ComputeNormalizedTechnologyPosition(TechnologyItem2 technologyItem, out float x, out float y)
    {
        float stageSizeFromTop = this.MaxRadius - this.MinRadius;
        float radius = this.ViewportNormalizedSize * 0.5f * (this.MinRadius + stageSizeFromTop * 0.5f);
        float deltaAngle = (TechnologyStageItem.ArcSpreadNormalized * technologyItem.GuiTechnology.PositionX) / radius;
        float mainAngle = 0.5f * (this.MinAngle + this.MaxAngle);
        float angle = Mathf.Deg2Rad * (90f - mainAngle) - deltaAngle;
        x = Mathf.Round(this.ViewportNormalizedSize * 0.5f + radius * Mathf.Cos(angle));
        y = Mathf.Round(this.ViewportNormalizedSize * 0.5f - radius * Mathf.Sin(angle));
    }

    private void ComputeLabelPosition(AgePrimitiveLabel label, float mainAngle, float ratio)
    {
        float normalizedCenter = 0.5f * this.ViewportNormalizedSize;
        float radius = normalizedCenter * ratio;
        float itemNormalizedWidth = label.Font.ComputeTextWidth(label.Text, label.UsedSize, label.ForceCaps, false) / 3f;
        float itemNormalizedHeight = label.Font.Ascender(label.UsedSize) / 3f;
        float angle = Mathf.Deg2Rad * (90f - mainAngle);
        GuiValueObserverMultiplier observerMultiplier = label.AgeTransform.GetComponent<GuiValueObserverMultiplier>();
        observerMultiplier.MultiplyX = true;
        observerMultiplier.NormalizedX = normalizedCenter + radius * Mathf.Cos(angle);
        observerMultiplier.MultiplyY = true;
        observerMultiplier.NormalizedY = normalizedCenter - radius * Mathf.Sin(angle);
        observerMultiplier.NormalizedX -= itemNormalizedWidth * 0.5f;
        observerMultiplier.NormalizedY -= itemNormalizedHeight * 0.5f;
        observerMultiplier.MultiplyWidth = true;
        observerMultiplier.NormalizedWidth = itemNormalizedWidth;
        observerMultiplier.MultiplyHeight = true;
        observerMultiplier.NormalizedHeight = itemNormalizedHeight;
    }

    private void ComputeNormalizedItemPosition(AgeTransform ageTransform, float mainAngle, float ratio, float itemWidth, float itemHeight)
    {
        float normalizedCenter = 0.5f * this.ViewportNormalizedSize;
        float radius = normalizedCenter * ratio;
        float angle = Mathf.Deg2Rad * (90f - mainAngle);
        GuiValueObserverMultiplier observerMultiplier = ageTransform.GetComponent<GuiValueObserverMultiplier>();
        observerMultiplier.MultiplyX = true;
        observerMultiplier.NormalizedX = normalizedCenter + radius * Mathf.Cos(angle);
        observerMultiplier.MultiplyY = true;
        observerMultiplier.NormalizedY = normalizedCenter - radius * Mathf.Sin(angle);
        observerMultiplier.NormalizedX -= itemWidth * 0.5f;
        observerMultiplier.NormalizedY -= itemHeight * 0.5f;
    }

    private void ComputeItemPosition(AgeTransform ageTransform, float mainAngle, float ratio, float itemNormalizedWidth, float itemNormalizedHeight)
    {
        float center = 0.5f * ViewportNormalizedSize * 3f * AgeUtils.CurrentUpscaleFactor();
        float radius = center * ratio;
        float angle = Mathf.Deg2Rad * (90f - mainAngle);
        ageTransform.X = center + radius * Mathf.Cos(angle);
        ageTransform.Y = center - radius * Mathf.Sin(angle);
        ageTransform.X -= itemNormalizedWidth * 0.5f * 3f * AgeUtils.CurrentUpscaleFactor();
        ageTransform.Y -= itemNormalizedHeight * 0.5f * 3f * AgeUtils.CurrentUpscaleFactor();
    }

    private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
    {
    }

    private IEnumerator DefferedLockUnlock(bool newLockStatus)
    {
        Gui.PlaySound(0x8C0E1A50);

        // Wait for the end of LockGroup animation.
        yield return new WaitForSeconds(this.LockGroup.AgeFirstModifierSet.ModifierItems[0].Duration);

        this.Locked = newLockStatus;
        this.StageNameBackground.TintColor = this.Locked ? this.StageNameBackgroundLocked : this.StageNameBackgroundUnlocked;
        this.RefreshUnlocksBackground();
    }
    #endregion
}

/*
 * Renders a small galaxy map. Each node the empire has identified becomes a circle, and each link
 * between two identified nodes becomes a line; all are drawn through a GuiPrimitiveRendererManager
 * with an extra shadow pass. BuildGalaxy creates the primitives. Show lays them out and sets a GPU
 * color-evolution slot to white, Hide sets that slot to clear, and Clear frees the slot and the
 * primitives. ShowSystem highlights one node and animates a cursor onto it. Shader property ids
 * are resolved once into static fields shared by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class ElectionGalaxyOverview : AgePrimitive
{
    private static readonly string GlobalParamsShaderParam = "_ElectionGalaxyParams";
    private static readonly string ShadowColorShaderParam = "_ElectionGalaxyShadowColor";
    private static readonly string AnimParamsShaderParam = "_ElectionGalaxyAnimParams";
    private static readonly string AnimationIndexShaderParam = "_AnimationIndex";
    private static readonly string GalaxyClippingZoneShaderParam = "_GalaxyOverviewClipZone";
    /// <summary>
    /// Each id stays -1 until SetupShaderParamHashIFN resolves them; that method checks only the
    /// first one, so all five must be set together.
    /// </summary>
    private static int globalParamsShaderParamHash = -1;
    private static int shadowColorShaderParamHash = -1;
    private static int animParamsShaderParamHash = -1;
    private static int animationIndexShaderParamHash = -1;
    private static int galaxyClippingZoneShaderParamHash = -1;

    /// <summary>
    /// Refresh and RefreshPosition write only through Circle, so calling them on the struct copy
    /// read from the list still updates the circle object; a change to Owned or GameNode on such a
    /// copy would be lost.
    /// </summary>
    public struct GalaxyOverviewGameNode
    {
        public bool Owned;
        public GameNode GameNode;
        public GuiCircleToRender Circle;

        public void Refresh(ElectionGalaxyOverview.Settings settings)
        {
            Gui.AssertNotNull(this.GameNode);
            Gui.AssertNotNull(this.Circle);
            this.Circle.Axis = Vector3.right;
            this.Circle.Color = this.Owned ? settings.NodeOwnedColor : settings.NodeIdentifiedColor;
            // Owned nodes become filled discs and identified ones rings: with NodeRadius 4 and
            // NodeThickness 2, a ring spans radius 3 to 5 and an owned disc spans 0 to 5.
            this.Circle.MaxRadius = settings.NodeRadius + (0.5f * settings.NodeThickness);
            this.Circle.MinRadius = this.Owned ? 0f : settings.NodeRadius - (0.5f * settings.NodeThickness);
            this.Circle.MinAngle = 0f;
            this.Circle.MaxAngle = 2.0f * Mathf.PI;
        }

        public void RefreshPosition(ElectionGalaxyOverview.Settings settings, ref Matrix4x4 galaxyMatrix)
        {
            Gui.AssertNotNull(this.GameNode);
            Gui.AssertNotNull(this.Circle);
            Vector3 position = this.GameNode.GalaxyPosition;
            // The node's galaxy position is mapped into this primitive's space by the matrix built
            // in RefreshNodesAndLinks.
            this.Circle.Position = galaxyMatrix * (position.XZY().XYZ1());
        }
    }

    public struct GalaxyOverviewLink
    {
        public Link GameLink;
        public GuiLineToRender Line;

        public void Refresh(ElectionGalaxyOverview.Settings settings)
        {
            Gui.AssertNotNull(this.GameLink);
            Gui.AssertNotNull(this.Line);
            this.Line.LineWidth = settings.LinkThickness;
            this.Line.Color0 = settings.LinkColor;
            this.Line.Color1 = settings.LinkColor;
        }

        public void RefreshPosition(ElectionGalaxyOverview.Settings settings, ref Matrix4x4 galaxyMatrix)
        {
            Vector3 origin = this.GameLink.ExtremityNode1.GalaxyPosition;
            Vector3 end = this.GameLink.ExtremityNode2.GalaxyPosition;
            origin = galaxyMatrix * (origin.XZY().XYZ1());
            end = galaxyMatrix * (end.XZY().XYZ1());
            // Both ends are pulled in by LinkOffset along the link direction, so with LinkOffset 5
            // a 100-unit link is drawn 90 units long; for two ends at the same place, Normalize
            // yields a zero vector and no offset applies.
            Vector3 normalized = end - origin;
            normalized.Normalize();
            this.Line.Position0 = origin + (settings.LinkOffset * normalized);
            this.Line.Position1 = end - (settings.LinkOffset * normalized);
        }
    }

    /// <summary>
    /// OnApplyHighDefinition multiplies the four size values of these settings in place.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public float LinkThickness;
        public float LinkOffset;
        public float NodeThickness;
        public float NodeRadius;
        public Color LinkColor;
        public Color NodeOwnedColor;
        public Color NodeIdentifiedColor;
        public Color NodeSelectedColor;
    }

    public AgeLayerIndex ShadowLayerIndex;
    /// <summary>
    /// Speed handed to the color-evolution service when Show and Hide change the animation slot's
    /// color.
    /// </summary>
    public float PrimitiveTransitionSpeed = 0.01f;
    public GuiPrimitiveRendererManager PrimitiveRenderer;
    public GuiGrid Grid;
    public AgeTransform CursorTransform;
    public AgePrimitiveImage GalaxyBackgroundImage;
    public Settings DisplaySettings;
    public Vector3 ShadowOffset;
    public Color ShadowColor;
    public Rect ClippingZone;
    public Texture GalaxyTexture;
    public Vector3 GalaxyRotation;
    public Vector3 GalaxyScale;
    private bool isVisible;
    /// <summary>
    /// Rebuilt by each RefreshNodesAndLinks and passed by reference to every node and link.
    /// </summary>
    private Matrix4x4 galaxyMatrix;
    private Matrix4x4 guiMatrix;
    private Matrix4x4 projectionMatrix;
    private Matrix4x4 shadowOffsetMatrix;
    private CommandBuffer primitiveCommandBuffer;
    private CommandBuffer shadowCommandBuffer;
    private IGPUColorEvolutionService colorEvolutionService;
    /// <summary>
    /// -1 means no color slot is registered; CheckSlots registers one on the next Show.
    /// </summary>
    private int animationSlot = -1;
    private List<GalaxyOverviewGameNode> nodes = new List<GalaxyOverviewGameNode>();
    private List<GalaxyOverviewLink> links = new List<GalaxyOverviewLink>();
    private AgeModifierSet cursorModifier;

    public IGPUColorEvolutionService ColorEvolutionService
    {
        get
        {
            if (this.colorEvolutionService == null)
            {
                // The service is fetched lazily and cached in the field, which RegisterSlots then
                // reads directly.
                this.GetColorEvolutionService();
            }
            return this.colorEvolutionService;
        }
    }

    private AgeModifierSet CursorModifier
    {
        get
        {
            if (this.cursorModifier == null)
            {
                this.cursorModifier = this.CursorTransform.GetComponent<AgeModifierSet>();
            }
            return this.cursorModifier;
        }
    }

    public void BuildGalaxy(Empire empire)
    {
        // Rebuilding first releases the primitives of any previous build.
        this.ClearNodesAndLinks();
        DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
        foreach (GameNode gameNode in agency.GetIdentifiedNodes())
        {
            GalaxyOverviewGameNode guiNode = new GalaxyOverviewGameNode
            {
                GameNode = gameNode,
                Circle = this.PrimitiveRenderer.CreateCircle(),
                Owned = ((byte)gameNode.Exploration[empire.Index] >= 5)
            };
            guiNode.Refresh(this.DisplaySettings);
            this.nodes.Add(guiNode);
        }
        for (int i = 0; i < this.nodes.Count; i++)
        {
            GalaxyOverviewGameNode node =  this.nodes[i];
            GameNode gameNode1 = node.GameNode;
            for (int j = 0; j < gameNode1.Links.Count; j++)
            {
                Link link = gameNode1.Links[j];
                for (int k = 0; k < nodes.Count; k++)
                {
                    GameNode gameNode2 = this.nodes[k].GameNode;
                    // A link is added only when both its ends are identified nodes and the outer
                    // node is its ExtremityNode1, so a link listed by both ends is added once.
                    if (link.ExtremityNode1 == gameNode1 && link.ExtremityNode2 == gameNode2)
                    {
                        GalaxyOverviewLink guiLink = new GalaxyOverviewLink
                        {
                            GameLink = link,
                            Line = this.PrimitiveRenderer.CreateLine()
                        };
                        guiLink.Refresh(this.DisplaySettings);
                        this.links.Add(guiLink);
                    }
                }
            }
        }
    }

    public void Show()
    {
        // Repeated Show calls do nothing until Hide has run.
        if (this.isVisible == true)
        {
            return;
        }
        // Layout is recomputed before the primitives are shown, so size changes since BuildGalaxy
        // are picked up.
        this.RefreshNodesAndLinks();
        for (int i = 0; i < this.nodes.Count; i++)
        {
            Gui.AssertNotNull(this.nodes[i].Circle);
            this.PrimitiveRenderer.ShowPrimitive(this.nodes[i].Circle);
        }
        for (int i = 0; i < this.links.Count; i++)
        {
            Gui.AssertNotNull(this.links[i].Line);
            this.PrimitiveRenderer.ShowPrimitive(this.links[i].Line);
        }
        if (this.Grid != null)
        {
            this.Grid.ShowCursor();
            this.Grid.Show(false);
        }
        this.CheckSlots();
        // CheckSlots must run first so that animationSlot is valid; the slot's color then changes
        // to white at PrimitiveTransitionSpeed.
        this.ColorEvolutionService.ChangeColorSlot(this.animationSlot, Color.white, this.PrimitiveTransitionSpeed);
        this.UpdateMaterialProperties();
        this.isVisible = true;
    }

    public void Hide()
    {
        if (this.isVisible == false)
        {
            return;
        }
        for (int i = 0; i < this.nodes.Count; i++)
        {
            Gui.AssertNotNull(this.nodes[i].Circle);
            this.PrimitiveRenderer.HidePrimitive(this.nodes[i].Circle);
        }
        for (int i = 0; i < this.links.Count; i++)
        {
            Gui.AssertNotNull(this.links[i].Line);
            this.PrimitiveRenderer.HidePrimitive(this.links[i].Line);
        }
        if (this.Grid != null)
        {
            this.Grid.Hide(false);
        }
        // Without a registered slot, the color change is skipped and only the primitives and grid
        // are hidden.
        if (this.colorEvolutionService != null && this.animationSlot >= 0)
        {
            this.colorEvolutionService.ChangeColorSlot(this.animationSlot, Color.clear, this.PrimitiveTransitionSpeed);
        }
        this.isVisible = false;
    }

    public void Clear()
    {
        this.UnregisterSlots();
        this.ClearNodesAndLinks();
        // Dropping the service and resetting the slot makes the next Show fetch the service again
        // and register a fresh slot.
        this.colorEvolutionService = null;
        this.animationSlot = -1;
        if (this.Grid != null)
        {
            this.Grid.Clear();
        }
    }

    public void ShowSystem(StarSystemNode node)
    {
        Settings settings = this.DisplaySettings;
        Vector2 cursorPosition = Vector2.zero;
        for (int i = 0; i < this.nodes.Count; i++)
        {
            // Only the matching node takes NodeSelectedColor; all others go back to their owned or
            // identified color, and the cursor target stays at zero if no node matches.
            if (this.nodes[i].GameNode == node)
            {
                this.nodes[i].Circle.Color = settings.NodeSelectedColor;
                cursorPosition = this.nodes[i].Circle.Position;
            }
            else
            {
                this.nodes[i].Circle.Color = this.nodes[i].Owned ? settings.NodeOwnedColor : settings.NodeIdentifiedColor;
            }
        }
        if (this.Grid != null)
        {
            // The cursor is moved only when a grid is assigned.
            this.MoveCursorTransform(cursorPosition);
        }
    }

    protected void CheckSlots()
    {
        if (this.animationSlot < 0)
        {
            this.RegisterSlots();
        }
    }

    protected void RegisterSlots()
    {
        if (this.ColorEvolutionService != null)
        {
            this.animationSlot = this.colorEvolutionService.RegisterColorSlot(Color.clear);
            ElectionGalaxyOverview.SetupShaderParamHashIFN();
            for (int i = 0; i < this.PrimitiveRenderer.Materials.Length; i++)
            {
                // The slot index is packed into _AnimationIndex of every material of the primitive
                // renderer, with 0 as the second index.
                this.PrimitiveRenderer.Materials[i].SetColor(ElectionGalaxyOverview.animationIndexShaderParamHash, ElectionGalaxyOverview.EncodeIndex(this.animationSlot, 0));
            }
        }
    }

    protected void UnregisterSlots()
    {
        if (this.colorEvolutionService != null)
        {
            this.colorEvolutionService.FreeColorSlot(this.animationSlot);
        }
    }

    protected override void DrawGUI()
    {
        ElectionGalaxyOverview.SetupShaderParamHashIFN();
        // Both command buffers are created on the first draw, then cleared and refilled on later
        // draws.
        if (this.primitiveCommandBuffer == null)
        {
            this.primitiveCommandBuffer = new CommandBuffer();
            this.primitiveCommandBuffer.name = this.name + " - Primitive Command Buffer";
        }
        else
        {
            this.primitiveCommandBuffer.Clear();
        }
        if (this.shadowCommandBuffer == null)
        {
            this.shadowCommandBuffer = new CommandBuffer();
            this.shadowCommandBuffer.name = this.name + " - Shadow Command Buffer";
        }
        else
        {
            this.shadowCommandBuffer.Clear();
        }
        this.shadowOffsetMatrix = Matrix4x4.TRS(this.ShadowOffset, Quaternion.identity, Vector3.one);
        this.projectionMatrix = this.AgeTransform.Screen.Camera.ProjectionMatrix;
        this.guiMatrix = this.AgeTransform.Screen.GuiMatrix;
        Vector4 globalParams = new Vector4(this.AgeTransform.ActualAlpha, 0f, 0f, 0f);
        this.primitiveCommandBuffer.SetGlobalVector(ElectionGalaxyOverview.globalParamsShaderParamHash, globalParams);
        this.primitiveCommandBuffer.SetGlobalColor(ElectionGalaxyOverview.shadowColorShaderParamHash, this.ShadowColor);
        this.primitiveCommandBuffer.SetGlobalVector(ElectionGalaxyOverview.animParamsShaderParamHash, Vector4.zero);
        // The two buffers get the same parameters except globalParams.y, which is 1 for the shadow
        // pass and 0 for the main pass; x carries the transform's actual alpha.
        globalParams.y = 1f;
        this.shadowCommandBuffer.SetGlobalVector(ElectionGalaxyOverview.globalParamsShaderParamHash, globalParams);
        this.shadowCommandBuffer.SetGlobalColor(ElectionGalaxyOverview.shadowColorShaderParamHash, this.ShadowColor);
        this.shadowCommandBuffer.SetGlobalVector(ElectionGalaxyOverview.animParamsShaderParamHash, Vector4.zero);
        // The shadow pass is translated by ShadowOffset before the GUI matrix is applied, and it
        // is queued before the main buffer on the same layer, so the primitives are drawn after
        // their shadow.
        this.PrimitiveRenderer.Render(this.shadowCommandBuffer, this.guiMatrix * this.shadowOffsetMatrix, this.projectionMatrix);
        this.PrimitiveRenderer.Render(this.primitiveCommandBuffer, this.guiMatrix, this.projectionMatrix);
        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.ExecuteCommandBuffer(this.shadowCommandBuffer, base.LayerIndex.Index);
        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.ExecuteCommandBuffer(this.primitiveCommandBuffer, base.LayerIndex.Index);
    }

    private static void SetupShaderParamHashIFN()
    {
        if (ElectionGalaxyOverview.globalParamsShaderParamHash != -1)
        {
            return;
        }
        ElectionGalaxyOverview.globalParamsShaderParamHash = Shader.PropertyToID(ElectionGalaxyOverview.GlobalParamsShaderParam);
        ElectionGalaxyOverview.shadowColorShaderParamHash = Shader.PropertyToID(ElectionGalaxyOverview.ShadowColorShaderParam);
        ElectionGalaxyOverview.animParamsShaderParamHash = Shader.PropertyToID(ElectionGalaxyOverview.AnimParamsShaderParam);
        ElectionGalaxyOverview.galaxyClippingZoneShaderParamHash = Shader.PropertyToID(ElectionGalaxyOverview.GalaxyClippingZoneShaderParam);
        ElectionGalaxyOverview.animationIndexShaderParamHash = Shader.PropertyToID(ElectionGalaxyOverview.AnimationIndexShaderParam);
    }

    /// <summary>
    /// Packs two indices as 16-bit values, low byte first, into the bytes of a Color32: idx1 300
    /// gives r 44 and g 1, and bits above 16 are dropped. The Color32 becomes a Color on SetColor,
    /// so each channel reaches the shader as byte/255.
    /// </summary>
    private static Color32 EncodeIndex(int idx1, int idx2)
    {
        return new Color32((byte)(idx1 & 0xff), (byte)((idx1 & 0xff00) >> 8), (byte)(idx2 & 0xff), (byte)((idx2 & 0xff00) >> 8));
    }

    private void MoveCursorTransform(Vector2 cursorPosition)
    {
        Rect targetPosition = this.CursorTransform.Position;
        // Centres the cursor on the point: a 40x40 cursor for point (100,60) moves to (80,40).
        targetPosition.position = cursorPosition - (0.5f * targetPosition.size);
        this.CursorModifier.AnimateTo("AgeTransform", "X", targetPosition.position.x);
        this.CursorModifier.AnimateTo("AgeTransform", "Y", targetPosition.position.y);
    }

    [ContextMenu("RefreshNodesAndLinks")]
    private void RefreshNodesAndLinks()
    {
        this.UpdatePositionAndSizeIfNeeded();
        // Translating by half of LastSize puts the galaxy origin at the centre of this primitive;
        // TRS applies GalaxyScale and GalaxyRotation before that translation.
        Vector3 translation = this.LastSize * 0.5f;
        this.galaxyMatrix = Matrix4x4.TRS(translation, Quaternion.Euler(this.GalaxyRotation), this.GalaxyScale);
        for (int i = 0; i < this.nodes.Count; i++)
        {
            // Colors are reset from DisplaySettings here, which undoes any ShowSystem highlight.
            this.nodes[i].Refresh(this.DisplaySettings);
            this.nodes[i].RefreshPosition(this.DisplaySettings, ref this.galaxyMatrix);
        }
        for (int i = 0; i < this.links.Count; i++)
        {
            this.links[i].Refresh(this.DisplaySettings);
            this.links[i].RefreshPosition(this.DisplaySettings, ref this.galaxyMatrix);
        }
    }

    private void ClearNodesAndLinks()
    {
        for (int i = 0; i < this.nodes.Count; i++)
        {
            // Primitives are released only when both the primitive and the renderer exist; the
            // lists are cleared either way.
            if (this.nodes[i].Circle != null && this.PrimitiveRenderer != null)
            {
                this.PrimitiveRenderer.ReleasePrimitive(this.nodes[i].Circle);
            }
        }
        for (int i = 0; i < this.links.Count; i++)
        {
            if (this.links[i].Line != null && this.PrimitiveRenderer != null)
            {
                this.PrimitiveRenderer.ReleasePrimitive(this.links[i].Line);
            }
        }
        this.nodes.Clear();
        this.links.Clear();
    }

    private void OnApplyHighDefinition(float scale)
    {
        // Sizes are multiplied in place, so repeated calls compound: NodeRadius 4 becomes 8 at
        // scale 2, and 16 after a second call.
        this.ShadowOffset *= scale;
        this.GalaxyScale *= scale;
        this.DisplaySettings.LinkOffset *= scale;
        this.DisplaySettings.NodeRadius *= scale;
        this.DisplaySettings.LinkThickness *= scale;
        this.DisplaySettings.NodeThickness *= scale;
        this.RefreshNodesAndLinks();
    }

    [ContextMenu("UpdateMaterialProperties")]
    private void UpdateMaterialProperties()
    {
        ElectionGalaxyOverview.SetupShaderParamHashIFN();
        // The clipping zone is given in pixels and normalised by screen size: x 192 and width 960
        // on a 1920-wide screen become 0.1 and 0.5.
        Vector4 clippingZone = new Vector4(this.ClippingZone.x / Screen.width, this.ClippingZone.y / Screen.height, this.ClippingZone.width / Screen.width, this.ClippingZone.height / Screen.height);
        if (this.Grid != null && this.Grid.MainMaterial != null)
        {
            this.Grid.MainMaterial.SetVector(ElectionGalaxyOverview.galaxyClippingZoneShaderParamHash, clippingZone);
        }
        this.GalaxyBackgroundImage.Texture = this.GalaxyTexture;
    }

    private void GetColorEvolutionService()
    {
        if (this.colorEvolutionService != null)
        {
            return;
        }
        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
    }
}

/*
 * Replays an AgeCommandBuffer each frame by walking its commands in order and issuing
 * immediate-mode Unity draws. Push and Pop commands move a per-kind "current context" id along
 * each context's PreviousContext link. Apply* methods turn that id into a value, write it into the
 * shared context property block, and raise a dirty flag only when the value changed. Draw commands
 * switch material and texture only when their ids change, and fill a per-command property block;
 * quads also rebuild one shared 16-vertex nine-slice mesh. SetCurrentMaterialForRendering then
 * pushes dirty context values and selects a shader pass right before Graphics.DrawMeshNow. The
 * composition compute buffer is created by Init or Reset, bound globally, and filled once per
 * Render.
 */
using System;
using UnityEngine;
using Cyrotor;
using UnityEngine.Rendering;

/// <summary>
/// A Render Technique is responsible for taking drawing commands that comprise the current
/// frame and sorting/batching them in an optimal manner before calling Unity API methods to do the
/// actual drawing.
/// </summary>
[ExecuteInEditMode]
public class AgeDefaultRenderTechnique : AgeRenderTechnique {
    // static Properties
    static readonly int ContextPropertyBlockSize = 16;
    /// <summary>
    /// Capacity of the per-command block; InitCommandPropertyBlock registers five entries in it.
    /// </summary>
    static readonly int CommandPropertyBlockSize = 6;
    /// <summary>
    /// These two mask properties are registered by name string, while every other property here
    /// uses a hash from AgeRenderingUtils.
    /// </summary>
    static readonly string MaskPositionAndSizeShaderProperty = "_Age_DEFAULT_MaskPositionAndSize";
    static readonly string MaskTexcoordShaderProperty = "_Age_DEFAULT_MaskTexcoord";
    /// <summary>
    /// Returned by ShaderVariantName.
    /// </summary>
    static readonly string DefaultShaderVariantName = "default";

    /// <summary>
    /// Any value other than None makes SetCurrentMaterialForRendering draw with DebugMaterial, and
    /// the numeric value is written as a float into the context block's debug-mode property.
    /// </summary>
    public enum VisualDebugMode {
        None = 0,
        UV = 1,
    }

    /// <summary>
    /// Read on every draw, so changing it takes effect on the next draw call, not the next frame.
    /// </summary>
    public VisualDebugMode DebugMode;

    public override string ShaderVariantName {
        get {
            return DefaultShaderVariantName;
        }
    }

    // Render State/Caching
    [NonSerialized]
    Mesh quadMesh;
    /// <summary>
    /// The one nine-slice mesh reused by every quad draw; UpdateBorderQuadMesh overwrites it right
    /// before each DrawMeshNow, so each draw must be issued before the next quad is prepared.
    /// </summary>
    [NonSerialized]
    Mesh borderQuadMesh;
    /// <summary>
    /// Copy obtained from GetMaterialCopy for currentMaterialId; both property blocks are applied
    /// onto this object, not onto the shared asset.
    /// </summary>
    [NonSerialized]
    Material currentMaterial;
    /// <summary>
    /// Set from the render data type for draws and set to Invalid for every push or pop; DrawQuad
    /// and DrawMesh write it into the draw-mode shader property.
    /// </summary>
    AgeRenderingUtils.DrawMode currentDrawMode;
    /// <summary>
    /// Cached material and texture ids let MaterialSwitch and TextureSwitch skip redundant work;
    /// Reset sets them to Invalid at the start of each frame.
    /// </summary>
    AgeAssetDataId currentMaterialId;
    AgeAssetDataId currentTextureId;
    /// <summary>
    /// Each context id names the innermost pushed context of its kind; a Pop moves it to the popped
    /// context's PreviousContext, so pushes and pops must nest.
    /// </summary>
    AgeRenderDataId currentColorContextId;
    AgeRenderDataId currentClippingContextId;
    AgeRenderDataId currentMatrixContextId;
    AgeRenderDataId currentDepthContextId;
    AgeRenderDataId currentRenderAreaContextId;
    AgeRenderDataId currentPropertyContextId;
    AgeRenderDataId currentMaterialContextId;
    AgeRenderDataId currentCompositionContextId;
    AgeRenderDataId currentMaskContextId;

    // Material Property Ids
    AgeMaterialPropertyId mainTexUVPropertyId;
    AgeMaterialPropertyId drawModePropertyId;
    AgeMaterialPropertyId clippingPropertyId;
    AgeMaterialPropertyId colorPropertyId;
    AgeMaterialPropertyId matrixPropertyId;
    AgeMaterialPropertyId depthPropertyId;
    AgeMaterialPropertyId renderAreaPropertyId;
    AgeMaterialPropertyId propertyBlockPropertyFloat0Id;
    AgeMaterialPropertyId propertyBlockPropertyFloat1Id;
    AgeMaterialPropertyId propertyBlockPropertyUInt0Id;
    AgeMaterialPropertyId propertyBlockPropertyUInt1Id;
    AgeMaterialPropertyId compositionContextPropertyId;
    AgeMaterialPropertyId debugModePropertyId;
    AgeMaterialPropertyId texturePropertyId;
    AgeMaterialPropertyId texelOffsetPropertyId;
    AgeMaterialPropertyId compositionPropertyId;
    AgeMaterialPropertyId maskAtlasTexturePropertyId;
    AgeMaterialPropertyId maskPositionAndSizePropertyId;
    AgeMaterialPropertyId maskTexcoordPropertyId;
    /// <summary>
    /// Holds CompositionPropertyBlockSize elements, each with the marshalled size of
    /// AgeSmallPropertyBlock. It is bound as a global shader buffer, refilled from the command
    /// buffer each Render, and released in Clear.
    /// </summary>
    ComputeBuffer gpuCompositionPropertyBlockCBuffer;

    /// <summary>
    /// Pass index taken from the current material context; SetCurrentMaterialForRendering resets it
    /// to 0 when the chosen material has fewer passes.
    /// </summary>
    [NonSerialized]
    int currentMaterialPass = 0;

    /// <summary>
    /// Raised by the Apply* methods and UpdateDebugModeMaterial when a context value really
    /// changed; SetCurrentMaterialForRendering consumes it before the next SetPass.
    /// </summary>
    [NonSerialized]
    bool materialContextPropertyDirty = false;

    AgeMaterialPropertyBlock contextPropertyBlock;
    /// <summary>
    /// Creates the block lazily. The field is assigned before InitContextPropertyBlock runs,
    /// because that method reads this getter again; that second read then returns the new block
    /// instead of recursing.
    /// </summary>
    public AgeMaterialPropertyBlock ContextPropertyBlock {
        get {
            if(contextPropertyBlock == null) {
                contextPropertyBlock = new AgeMaterialPropertyBlock(ContextPropertyBlockSize);

                InitContextPropertyBlock();
            }

            return contextPropertyBlock;
        }
    }

    AgeMaterialPropertyBlock commandPropertyBlock;
    /// <summary>
    /// Same lazy pattern as ContextPropertyBlock: the field must be set before
    /// InitCommandPropertyBlock, which calls back into this getter.
    /// </summary>
    public AgeMaterialPropertyBlock CommandPropertyBlock {
        get {
            if(commandPropertyBlock == null) {
                commandPropertyBlock = new AgeMaterialPropertyBlock(CommandPropertyBlockSize);

                InitCommandPropertyBlock();
            }

            return commandPropertyBlock;
        }
    }

    /// <summary>
    /// Adds nothing to the base constructor; all GPU resources are created in Init or Reset.
    /// </summary>
    public AgeDefaultRenderTechnique() : base() {

    }

    /// <summary>
    /// Implement this to do specialized data structure initialization.
    /// </summary>
    public override void Init() {
        // Runs the base initialisation first, then creates the composition buffer only if none
        // exists, so repeated Init calls keep one buffer.
        base.Init();

        // Easier to initialize that in all cases
        if(gpuCompositionPropertyBlockCBuffer == null) {
            // Marshal.SizeOf gives the unmanaged size of the struct, which becomes the buffer
            // stride and must match the struct layout the shaders read.
            int sizeOfStructPropertyBlock = System.Runtime.InteropServices.Marshal.SizeOf(typeof(AgeSmallPropertyBlock));
            gpuCompositionPropertyBlockCBuffer = new ComputeBuffer(AgeRenderManager.Parameters.CompositionPropertyBlockSize,
                sizeOfStructPropertyBlock);

            // Binding globally makes the buffer visible to every shader without setting it on each
            // material copy.
            Shader.SetGlobalBuffer(AgeRenderingUtils.CompositionPropertyBlockBufferShaderParam, gpuCompositionPropertyBlockCBuffer);
        }
    }

    /// <summary>
    /// Implement this to specialized cleanup of data structure when the technique is unused.
    /// </summary>
    public override void Clear() {
        // Releases the GPU buffer and nulls the field, so a later Init or Reset recreates and
        // rebinds it.
        base.Clear();

        if(gpuCompositionPropertyBlockCBuffer != null) {
            gpuCompositionPropertyBlockCBuffer.Release();
            gpuCompositionPropertyBlockCBuffer = null;
        }
    }

    /// <summary>
    /// Implement this to do rendering! First you need to transform the drawing commands in your
    /// AgeCommandBuffer into something useful, e.g. commands and/or data structure for your
    /// target renderer/API.
    /// </summary>
    /// <param name="commandBuffer">Rendering Plan</param>
    public override void Render(AgeCommandBuffer commandBuffer) {
        // The frame body, including EndFrame, runs only when StartFrame returns true; otherwise
        // nothing is drawn this call.
        if(Debug.StartFrame(true)) {
            // Start of Frame
            Reset();

            AgeRenderData renderData = AgeRenderManager.RenderData;

            CheckInternalState(true);

            DirtyMaterialCacheProperties();

            // Uploads this frame's composition blocks once, before any draw; the buffer is
            // guaranteed to exist because Reset above creates it when absent.
            gpuCompositionPropertyBlockCBuffer.SetData(commandBuffer.CompositionPropertyBlocks);

            // Initialize Rendering State
            currentClippingContextId = commandBuffer.FirstClippingContextId;
            // Only the clipping and color context ids are seeded from the command buffer here; the
            // matrix, depth, render area, property, material, composition and mask context ids are
            // not reset by Render or Reset.
            currentColorContextId = commandBuffer.FirstColorContextId;

            // We switch to the default (NULL) material
            MaterialSwitch(commandBuffer, DefaultMaterialId);
            // MaterialSwitch may have read a pass from the material context; the frame still
            // starts on pass 0.
            currentMaterialPass = 0;

            // Commands run strictly in buffer order, so the context state seen by a draw is
            // whatever the pushes and pops before it left behind.
            for(int i = 0; i < commandBuffer.CommandCount; ++i) {
                ExecuteCommand(renderData, commandBuffer, commandBuffer.GetCommandAt(i));
            }

            Debug.EndFrame();
        }
    }

    /// <summary>
    /// Default clipping and render area cover the whole screen as (x, y, width, height); for
    /// example, a 1920x1080 screen gives (0, 0, 1920, 1080). The mask defaults of (0, 0, -1, -1)
    /// match what ApplyMaskContext computes when no mask is active, so the first apply without a
    /// mask raises no dirty flag.
    /// </summary>
    void InitContextPropertyBlock() {
        UnityEngine.Vector4 defaultClipping = new UnityEngine.Vector4(0.0f, 0.0f, Screen.width, Screen.height);

        // Stored once here; UpdateDebugModeMaterial keeps it in step with DebugMode afterwards.
        debugModePropertyId = ContextPropertyBlock.AddFloat(AgeRenderingUtils.DebugModeShaderParamHash, (float)DebugMode);
        clippingPropertyId = ContextPropertyBlock.AddVector(AgeRenderingUtils.ClippingContextShaderParamHash, defaultClipping);
        colorPropertyId = ContextPropertyBlock.AddColor(AgeRenderingUtils.ColorContextShaderParamHash, Color.white);
        matrixPropertyId = ContextPropertyBlock.AddMatrix(AgeRenderingUtils.MatrixContextShaderParamHash, Matrix4x4.identity);
        depthPropertyId = ContextPropertyBlock.AddFloat(AgeRenderingUtils.DepthContextShaderParamHash, 0.0f);
        renderAreaPropertyId = ContextPropertyBlock.AddVector(AgeRenderingUtils.RenderAreaContextShaderParamHash, defaultClipping);
        propertyBlockPropertyFloat0Id = ContextPropertyBlock.AddVector(AgeRenderingUtils.PropertyContextShaderFloat0ParamHash, Vector4.zero);
        propertyBlockPropertyFloat1Id = ContextPropertyBlock.AddVector(AgeRenderingUtils.PropertyContextShaderFloat1ParamHash, Vector4.zero);
        propertyBlockPropertyUInt0Id = ContextPropertyBlock.AddInt(AgeRenderingUtils.PropertyContextShaderUInt0ParamHash, 0);
        propertyBlockPropertyUInt1Id = ContextPropertyBlock.AddInt(AgeRenderingUtils.PropertyContextShaderUInt1ParamHash, 0);
        compositionContextPropertyId = ContextPropertyBlock.AddVector(AgeRenderingUtils.CompositionContextShaderParamHash, Vector4.zero);
        // A white texture as the default atlas means sampling the mask before any mask context is
        // applied returns white.
        maskAtlasTexturePropertyId = ContextPropertyBlock.AddTexture(AgeRenderingUtils.MaskAtlasTextureShaderParamHash, Texture2D.whiteTexture);
        maskPositionAndSizePropertyId = ContextPropertyBlock.AddVector(MaskPositionAndSizeShaderProperty, new Vector4(0.0f, 0.0f, -1.0f, -1.0f));
        maskTexcoordPropertyId = ContextPropertyBlock.AddVector(MaskTexcoordShaderProperty, new Vector4(0.0f, 0.0f, -1.0f, -1.0f));
    }

    /// <summary>
    /// The texture starts as null until the first TextureSwitch sets it, and draw mode starts at -1
    /// until the first draw writes it.
    /// </summary>
    void InitCommandPropertyBlock() {
        texturePropertyId = CommandPropertyBlock.AddTexture(AgeRenderingUtils.MainTexShaderParamHash, null);
        mainTexUVPropertyId = CommandPropertyBlock.AddVector(AgeRenderingUtils.MainTexUVShaderParamHash, new Vector4(0.0f, 0.0f, 1.0f, 1.0f));
        texelOffsetPropertyId = CommandPropertyBlock.AddVector(AgeRenderingUtils.TexelOffsetShaderParamHash, Vector4.zero);
        compositionPropertyId = CommandPropertyBlock.AddVector(AgeRenderingUtils.CompositionShaderParamHash, Vector4.zero);
        drawModePropertyId = CommandPropertyBlock.AddFloat(AgeRenderingUtils.DrawModeShaderParamHash, -1.0f);
    }

    void UpdateDebugModeMaterial() {
        // Compares the stored float with the enum's integer value; for example, a stored 0.0
        // against UV (1) differs, so 1.0 is written and the flag is raised.
        if(ContextPropertyBlock.GetFloat(debugModePropertyId) != (int)DebugMode) {
            ContextPropertyBlock.SetFloat(debugModePropertyId, (float)DebugMode);
            materialContextPropertyDirty = true;
        }
    }

    /// <summary>
    /// Dispatches draws to their renderer and push or pop commands to the matching context handler;
    /// commands of any other type fall through both branches and are ignored.
    /// </summary>
    void ExecuteCommand(AgeRenderData renderData, AgeCommandBuffer commandBuffer, AgeCommand command) {
        if(command.Type == AgeCommand.CommandType.Draw) {
            // Computed before the switch so DrawQuad and DrawMesh can write it into the draw-mode
            // property.
            currentDrawMode = AgeRenderingUtils.RenderDataTypeToDrawMode(command.RenderDataId.RenderDataType);

            switch(command.RenderDataId.RenderDataType) {
            case AgeRenderData.RenderDataType.Clear: 
                AgeClearCommand clearCommand = commandBuffer.GetClearCommand(command.RenderDataId);

                // Tests each flag as a bitmask, so a command with both the DepthOnly and Color
                // bits clears depth and color in one call.
                GL.Clear(((clearCommand.Type & AgeClearCommand.ClearType.DepthOnly) == AgeClearCommand.ClearType.DepthOnly), 
                    ((clearCommand.Type & AgeClearCommand.ClearType.Color) == AgeClearCommand.ClearType.Color),
                    clearCommand.ClearColor);
                break;

            case AgeRenderData.RenderDataType.CommandBuffer:
                UnityEngine.Rendering.CommandBuffer renderCommandBuffer = commandBuffer.GetUnityCommandBuffer(command.RenderDataId);
                // Runs the Unity command buffer immediately, in its place among the immediate-mode
                // draws, so command order is preserved.
                Graphics.ExecuteCommandBuffer(renderCommandBuffer);
                break;

            case AgeRenderData.RenderDataType.Quad:
                DrawQuad(renderData, commandBuffer, command);
                break;

            case AgeRenderData.RenderDataType.Mesh:
                DrawMesh(renderData, commandBuffer, command);
                break;

            default:
                // An unknown draw type is logged and skipped; the rest of the frame still renders.
                Age.LogError("Unsupported Draw Command: " + command);
                break;
            }
        }
        else if(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop) {
            // Context changes draw nothing, so the draw mode is marked Invalid until the next draw
            // sets it.
            currentDrawMode = AgeRenderingUtils.DrawMode.Invalid;
            switch(command.RenderDataId.RenderDataType) {
            // Projection contexts are accepted but change no state here.
            case AgeRenderData.RenderDataType.ProjectionContext: // No-Op
                break;
            case AgeRenderData.RenderDataType.ColorContext:
                PushPopColorContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.ClippingContext:
                PushPopClippingContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.MatrixContext:
                PushPopMatrixContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.DepthContext:
                PushPopDepthContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.RenderAreaContext:
                PushPopRenderAreaContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.PropertyContext:
                PushPopPropertyContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.MaterialContext:
                PushPopMaterialContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.CompositionContext:
                PushPopCompositionContext(commandBuffer, command);
                break;
            case AgeRenderData.RenderDataType.MaskContext:
                PushPopMaskContext(commandBuffer, command);
                break;
            default:
                Age.LogError("Unsupported Push/Pop Command: " + command);
                break;
            }
        }
    }

    /// <summary>
    /// Order matters: MaterialSwitch first, because a new material copy gets the whole context
    /// block applied; then TextureSwitch; then the per-command values and mesh.
    /// SetCurrentMaterialForRendering comes last, because DrawMeshNow uses whatever pass was set
    /// most recently.
    /// </summary>
    void DrawQuad(AgeRenderData renderData, AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Quad);

        AgeQuadInfo quadInfo = renderData.GetQuadInfo(command.RenderDataId);

        AgeAssetDataId newMatId = quadInfo.MaterialId;
        MaterialSwitch(commandBuffer, newMatId);

        AgeAssetDataId newTexId = quadInfo.TextureId;
        TextureSwitch(newTexId);
        // Uses currentTextureId rather than the quad's own id, because TextureSwitch may have
        // replaced an invalid id with ClearTextureId.
        AgeTextureInfo textureInfo = AgeRenderManager.AssetData.GetTextureInfo(currentTextureId);

        // All states should now be properly set for drawing
        CommandPropertyBlock.SetVector(compositionPropertyId, AgeRenderTechnique.CompositionDataVectorFromQuadInfo(quadInfo));
        // Uses the field directly; this is valid only because the getter call on the previous line
        // has already created the block.
        commandPropertyBlock.SetVector(mainTexUVPropertyId, textureInfo.Uv);
        commandPropertyBlock.SetFloat(drawModePropertyId, (float)currentDrawMode);

        // The tint reaches the shader through the mesh's vertex colors, not through a property
        // block.
        Color tint = quadInfo.Color;

        AgeRenderTechnique.RenderQuadInfo renderQuadInfo = new AgeRenderTechnique.RenderQuadInfo();
        AgeRenderTechnique.QuadInfoToRenderQuadInfo(quadInfo, AgeRenderManager.AssetData.GetTextureInfo(currentTextureId), ref renderQuadInfo);
        // Rebuilds the shared nine-slice mesh for this quad's size, insets and UV rectangles.
        UpdateBorderQuadMesh(renderQuadInfo, tint); 

        // Pushes texture, UV, composition and draw mode onto the material copy before SetPass, so
        // this draw sees them.
        CommandPropertyBlock.ApplyToMaterial(currentMaterial);
        SetCurrentMaterialForRendering();

        Graphics.DrawMeshNow(borderQuadMesh, renderQuadInfo.Position, Quaternion.identity);
    }

    /// <summary>
    /// Follows the same state sequence as DrawQuad but draws the command's own mesh with its
    /// object-to-world matrix.
    /// </summary>
    void DrawMesh(AgeRenderData renderData, AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Mesh);

        AgeMeshInfo meshInfo = renderData.GetMeshInfo(command.RenderDataId);

        AgeAssetDataId newMatId = meshInfo.MaterialId;
        MaterialSwitch(commandBuffer, newMatId);

        AgeAssetDataId newTexId = meshInfo.TextureId;
        TextureSwitch(newTexId);
        AgeTextureInfo textureInfo = AgeRenderManager.AssetData.GetTextureInfo(currentTextureId);

        // All states should now be properly set for drawing
        CommandPropertyBlock.SetVector(compositionPropertyId, AgeRenderTechnique.CompositionDataVectorFromMeshInfo(meshInfo));
        commandPropertyBlock.SetVector(mainTexUVPropertyId, textureInfo.Uv);
        commandPropertyBlock.SetFloat(drawModePropertyId, (float)currentDrawMode);

        CommandPropertyBlock.ApplyToMaterial(currentMaterial);
        // Material state and the pass are set before the null-mesh check, so a command without a
        // mesh still updates the bound material and pass.
        SetCurrentMaterialForRendering();

        Mesh commandMesh = meshInfo.Mesh;
        if(commandMesh == null) {
            return;
        }

        Graphics.DrawMeshNow(commandMesh, meshInfo.ObjectToWorldMatrix);
    }

    /// <summary>
    /// Switches only when the cached id is not a material or its Index differs from the new one;
    /// returns whether a switch happened. A fresh copy gets the full context block applied, so it
    /// carries every current context value whether or not the dirty flag is set.
    /// </summary>
    bool MaterialSwitch(AgeCommandBuffer commandBuffer, AgeAssetDataId newMatId) {
        if((currentMaterialId.AssetDataType != AgeAssetData.AssetDataType.Material) ||
            (currentMaterialId.Index != newMatId.Index))
        {
            currentMaterialId = newMatId;
            // The id is passed by ref, so currentMaterialId keeps whatever value GetMaterialCopy
            // leaves in it.
            currentMaterial = GetMaterialCopy(ref currentMaterialId);

            ContextPropertyBlock.ApplyToMaterial(currentMaterial);

            // A new material re-reads its pass from the current material context.
            currentMaterialPass = commandBuffer.GetMaterialPass(currentMaterialContextId);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Invalid ids are replaced by ClearTextureId, so textureless draws still bind a texture.
    /// Switching compares only Index: two consecutive draws with the same texture index skip
    /// resetting both the texture and the texel offset. Returns whether a switch happened.
    /// </summary>
    bool TextureSwitch(AgeAssetDataId newTexId) {
        if(newTexId.IsValid == false) {
            newTexId = AgeRenderManager.AssetData.ClearTextureId;
        }

        if(newTexId.Index != currentTextureId.Index) {
            currentTextureId = newTexId;

            Texture newTexture = GetCurrentTexture();
            
            CommandPropertyBlock.SetTexture(texturePropertyId, newTexture);
            CommandPropertyBlock.SetVector(texelOffsetPropertyId, AgeRenderManager.AssetData.GetTexelOffset(currentTextureId));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the texture or atlas texture for texture, atlassed-texture and atlas ids, and a
    /// white texture for an invalid id or any other asset type.
    /// </summary>
    Texture GetCurrentTexture() {
        if(currentTextureId.IsValid == true) {
            // Need to wrap a texture/atlas
            if(currentTextureId.AssetDataType == AgeAssetData.AssetDataType.Texture ||
                currentTextureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture ||
                currentTextureId.AssetDataType == AgeAssetData.AssetDataType.Atlas) {

                return AgeRenderManager.AssetData.GetTextureOrAtlasTexture(currentTextureId, true);
            }
        }
        return Texture2D.whiteTexture;
    }


    /// <summary>
    /// Recomputes the color and clipping contexts, then selects the material and pass, so any
    /// change they raised is applied before drawing.
    /// </summary>
    void ApplyContexts(AgeCommandBuffer commandBuffer) {
        ApplyColorContext(commandBuffer);

        ApplyClippingContext(commandBuffer);

        SetCurrentMaterialForRendering();
    }

    /// <summary>
    /// Chooses the material copy, or DebugMaterial after refreshing the debug-mode value. Dirty
    /// context values go onto the chosen material only, then the flag is cleared. Worked case: a
    /// stored pass of 2 on a material with passCount 1 becomes pass 0 before SetPass.
    /// </summary>
    void SetCurrentMaterialForRendering() {
        Material materialToRenderWith;

        if(DebugMode == VisualDebugMode.None) {
            materialToRenderWith = currentMaterial;
        }
        else {
            UpdateDebugModeMaterial();
            materialToRenderWith = DebugMaterial;
        }

        if(materialContextPropertyDirty) {
            ContextPropertyBlock.ApplyToMaterial(materialToRenderWith);
            materialContextPropertyDirty = false;
        }

        if(currentMaterialPass >= materialToRenderWith.passCount) {
            currentMaterialPass = 0;
        }

        materialToRenderWith.SetPass(currentMaterialPass);
    }

    void PushPopColorContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        // A Push makes the pushed id current. A Pop asserts it closes the current context and
        // moves to that context's PreviousContext.
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.ColorContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentColorContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentColorContextId.Index);
            AgeRenderContext<Color> previousColorContext = commandBuffer.GetColorContext(command.RenderDataId);

            currentColorContextId = previousColorContext.PreviousContext;
        }

        ApplyColorContext(commandBuffer);

        // Unlike the other context kinds, a color change is written to the current material copy
        // immediately, rather than waiting for the dirty flag at the next draw.
        ContextPropertyBlock.ApplyToMaterial(currentMaterial);
    }

    /// <summary>
    /// Same push and pop walk as the color context; the new clipping value reaches the material at
    /// the next SetCurrentMaterialForRendering through the dirty flag.
    /// </summary>
    void PushPopClippingContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.ClippingContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentClippingContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentClippingContextId.Index);
            AgeRenderContext<Rect> previousClippingContext = commandBuffer.GetClippingContext(command.RenderDataId);

            currentClippingContextId = previousClippingContext.PreviousContext;
        }

        ApplyClippingContext(commandBuffer);
    }

    /// <summary>
    /// Same push and pop walk as the other contexts; the combined matrix reaches the material
    /// through the dirty flag.
    /// </summary>
    void PushPopMatrixContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.MatrixContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentMatrixContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentMatrixContextId.Index);
            AgeRenderContext<Matrix4x4> previousMatrixContext = commandBuffer.GetMatrixContext(command.RenderDataId);

            currentMatrixContextId = previousMatrixContext.PreviousContext;
        }

        ApplyMatrixContext(commandBuffer);
    }

    /// <summary>
    /// Same push and pop walk as the other contexts; depth is recomputed and marked dirty only if
    /// it changed.
    /// </summary>
    void PushPopDepthContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.DepthContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentDepthContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentDepthContextId.Index);
            AgeRenderContext<float> previousDepthContext = commandBuffer.GetDepthContext(command.RenderDataId);

            currentDepthContextId = previousDepthContext.PreviousContext;
        }

        ApplyDepthContext(commandBuffer);
    }

    /// <summary>
    /// Same push and pop walk as the other contexts; the four small-property values are reapplied
    /// from the new current context.
    /// </summary>
    void PushPopPropertyContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.PropertyContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentPropertyContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentPropertyContextId.Index);
            AgeRenderContext<AgeSmallPropertyBlock> previousPropertyContext = commandBuffer.GetPropertyContext(command.RenderDataId);

            currentPropertyContextId = previousPropertyContext.PreviousContext;
        }

        ApplyPropertyContext(commandBuffer);
    }

    /// <summary>
    /// Same push and pop walk as the other contexts; the render area is reapplied from the context
    /// that is now current.
    /// </summary>
    void PushPopRenderAreaContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.RenderAreaContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentRenderAreaContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentRenderAreaContextId.Index); 
            AgeRenderContext<Rect> previousClippingContext = commandBuffer.GetRenderAreaContext(command.RenderDataId);

            currentRenderAreaContextId = previousClippingContext.PreviousContext;
        }

        ApplyRenderAreaContext(commandBuffer);
    }

    /// <summary>
    /// A Pop here looks up the current material context id, not the command's id, and moves to its
    /// PreviousContext. The pass for the new context is stored and takes effect at the next
    /// SetPass.
    /// </summary>
    void PushPopMaterialContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.MaterialContext);
        
        if(command.Type == AgeCommand.CommandType.Push) {
            currentMaterialContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            AgeRenderContext<AgeMaterialContextData> previousMaterialContext = commandBuffer.GetMaterialContext(currentMaterialContextId);
            currentMaterialContextId = previousMaterialContext.PreviousContext;
        }

        currentMaterialPass = commandBuffer.GetMaterialPass(currentMaterialContextId);
    }

    /// <summary>
    /// Same push and pop walk as the other contexts; the composition vector is reapplied
    /// afterwards.
    /// </summary>
    void PushPopCompositionContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.CompositionContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentCompositionContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentCompositionContextId.Index);
            AgeRenderContext<AgeCommandBuffer.Composition> previousCompositonContext = commandBuffer.GetCompositionContext(command.RenderDataId);

            currentCompositionContextId = previousCompositonContext.PreviousContext;
        }

        ApplyCompositionContext(commandBuffer);
    }

    /// <summary>
    /// Same push and pop walk as the other contexts; mask position, texcoords and atlas are
    /// reapplied afterwards.
    /// </summary>
    void PushPopMaskContext(AgeCommandBuffer commandBuffer, AgeCommand command) {
        Age.Assert(command.Type == AgeCommand.CommandType.Push || command.Type == AgeCommand.CommandType.Pop);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.MaskContext);

        if(command.Type == AgeCommand.CommandType.Push) {
            currentMaskContextId = command.RenderDataId;
        }
        else if(command.Type == AgeCommand.CommandType.Pop) {
            Age.Assert(command.RenderDataId.Index == currentMaskContextId.Index);
            AgeRenderContext<AgeMaskContextData> previousMaskContext = commandBuffer.GetMaskContext(command.RenderDataId);

            currentMaskContextId = previousMaskContext.PreviousContext;
        }

        ApplyMaskContext(commandBuffer);
    }

    // Apply Context

    void ApplyColorContext(AgeCommandBuffer commandBuffer) {
        // Falls back to white with no color context; otherwise uses the value computed from the
        // current context id. Writes only on change, so equal colors raise no dirty flag.
        Color color = Color.white;
        if(currentColorContextId.IsValid) {
            color = commandBuffer.ComputeColorContext(currentColorContextId);
        }
        if(ContextPropertyBlock.GetColor(colorPropertyId) != color) {
            ContextPropertyBlock.SetColor(colorPropertyId, color);
            materialContextPropertyDirty = true;
        }
    }

    void ApplyClippingContext(AgeCommandBuffer commandBuffer) {
        // ComputeClipping is called even when the id is invalid, so the command buffer supplies
        // the clipping value in that case.
        Vector4 newClipping = commandBuffer.ComputeClipping(currentClippingContextId);
        if(ContextPropertyBlock.GetVector(clippingPropertyId) != newClipping) {
            ContextPropertyBlock.SetVector(clippingPropertyId, newClipping);
            materialContextPropertyDirty = true;
        }
    }

    void ApplyMatrixContext(AgeCommandBuffer commandBuffer) {
        // Identity is used with no matrix context; otherwise the computed matrix is compared and
        // stored only on change.
        Matrix4x4 mat = Matrix4x4.identity;
        if(currentMatrixContextId.IsValid) {
            mat = commandBuffer.ComputeMatrixContext(currentMatrixContextId);
        }
        if(ContextPropertyBlock.GetMatrix(matrixPropertyId) != mat) {
            ContextPropertyBlock.SetMatrix(matrixPropertyId, mat);
            materialContextPropertyDirty = true;
        }
    }

    void ApplyDepthContext(AgeCommandBuffer commandBuffer) {
        // Depth is 0 with no depth context.
        float depth = 0.0f;
        if(currentDepthContextId.IsValid) {
            depth = commandBuffer.ComputeDepthContext(currentDepthContextId);
        }
        if(ContextPropertyBlock.GetFloat(depthPropertyId) != depth) {
            ContextPropertyBlock.SetFloat(depthPropertyId, depth);
            materialContextPropertyDirty = true;
        }
    }

    void ApplyRenderAreaContext(AgeCommandBuffer commandBuffer) {
        // With no context, the render area is the full screen. Otherwise the current context's own
        // Rect is used as stored, with no Compute step; for example, Rect(10, 20, 300, 200)
        // becomes (10, 20, 300, 200).
        Vector4 newArea = new Vector4(0.0f, 0.0f, Screen.width, Screen.height);
        if(currentRenderAreaContextId.IsValid) {
            Rect area = commandBuffer.GetRenderAreaContext(currentRenderAreaContextId).ContextData;
            newArea = new Vector4(area.x, area.y, area.width, area.height);
        }
        if(ContextPropertyBlock.GetVector(renderAreaPropertyId) != newArea) {
            ContextPropertyBlock.SetVector(renderAreaPropertyId, newArea);
            materialContextPropertyDirty = true;
        }
    }

    void ApplyPropertyContext(AgeCommandBuffer commandBuffer) {
        // With no property context, default gives zero vectors and zero integers. Each of the four
        // fields is compared and written separately.
        AgeSmallPropertyBlock smallPropertyBlock = default(AgeSmallPropertyBlock);
        if(currentPropertyContextId.IsValid) {
            smallPropertyBlock = commandBuffer.GetPropertyContext(currentPropertyContextId).ContextData;
        }
        if(ContextPropertyBlock.GetVector(propertyBlockPropertyFloat0Id) != smallPropertyBlock.Vector0) {
            ContextPropertyBlock.SetVector(propertyBlockPropertyFloat0Id, smallPropertyBlock.Vector0);
            materialContextPropertyDirty = true;
        }
        if(ContextPropertyBlock.GetVector(propertyBlockPropertyFloat1Id) != smallPropertyBlock.Vector1) {
            ContextPropertyBlock.SetVector(propertyBlockPropertyFloat1Id, smallPropertyBlock.Vector1);
            materialContextPropertyDirty = true;
        }
        // Casting uint to int keeps the bit pattern in the default unchecked context; for example,
        // 4294967295 is stored as -1.
        if(ContextPropertyBlock.GetInt(propertyBlockPropertyUInt0Id) != (int)smallPropertyBlock.UInt0) {
            ContextPropertyBlock.SetInt(propertyBlockPropertyUInt0Id, (int)smallPropertyBlock.UInt0);
            materialContextPropertyDirty = true;
        }
        if(ContextPropertyBlock.GetInt(propertyBlockPropertyUInt1Id) != (int)smallPropertyBlock.UInt1) {
            ContextPropertyBlock.SetInt(propertyBlockPropertyUInt1Id, (int)smallPropertyBlock.UInt1);
            materialContextPropertyDirty = true;
        }
    }

    void ApplyCompositionContext(AgeCommandBuffer commandBuffer) {
        // Packs the composition context's Offset and Count into x and y, with zero in z and w; the
        // whole vector is zero when no composition context is active.
        Vector4 newCompositionContext = Vector4.zero;

        if(currentCompositionContextId.IsValid) {
            AgeRenderContext<AgeCommandBuffer.Composition> composition = commandBuffer.GetCompositionContext(currentCompositionContextId);

            newCompositionContext = new Vector4(composition.ContextData.Offset,
                composition.ContextData.Count,
                0.0f,
                0.0f);
        }

        if(ContextPropertyBlock.GetVector(compositionContextPropertyId) != newCompositionContext) {
            ContextPropertyBlock.SetVector(compositionContextPropertyId, newCompositionContext);
            materialContextPropertyDirty = true;
        }
    }

    void ApplyMaskContext(AgeCommandBuffer commandBuffer) {
        // With no mask, position and size are (0, 0, -1, -1) and texcoords are zero. The atlas
        // texture is written only when a non-null one is found, so after a mask is popped the
        // previously bound atlas stays set.
        Vector4 newPositionAndSize = new Vector4(0.0f, 0.0f, -1.0f, -1.0f);
        Vector4 newMaskTexcoord = Vector4.zero;
        Texture atlasTex = null;

        if(currentMaskContextId.IsValid) {
            AgeRenderContext<AgeMaskContextData> maskContext = commandBuffer.GetMaskContext(currentMaskContextId);
            newPositionAndSize = new Vector4(maskContext.ContextData.Position.x, maskContext.ContextData.Position.y, maskContext.ContextData.Size.x, maskContext.ContextData.Size.y);
            newMaskTexcoord = maskContext.ContextData.MaskCoordinates;

            AgeAssetDataId atlasId = commandBuffer.GetMaskAtlasIdForMaskContext(currentMaskContextId);
            if(atlasId.IsValid) {
                atlasTex = AgeRenderManager.AssetData.GetTextureOrAtlasTexture(atlasId, true);
            }
        }

        if(ContextPropertyBlock.GetVector(maskPositionAndSizePropertyId) != newPositionAndSize) {
            ContextPropertyBlock.SetVector(maskPositionAndSizePropertyId, newPositionAndSize);
            materialContextPropertyDirty = true;
        }
        if(ContextPropertyBlock.GetVector(maskTexcoordPropertyId) != newMaskTexcoord) {
            ContextPropertyBlock.SetVector(maskTexcoordPropertyId, newMaskTexcoord);
            materialContextPropertyDirty = true;
        }
        if(ContextPropertyBlock.GetTexture(maskAtlasTexturePropertyId) != atlasTex && atlasTex != null) {
            ContextPropertyBlock.SetTexture(maskAtlasTexturePropertyId, atlasTex);
            materialContextPropertyDirty = true;
        }
    }

    // Internal Data Structures

    void InitQuadMesh() {
        // Initialize Quad Mesh
        Vector3[] defaultVerts = new Vector3[4];
        // One quad with zeroed positions; vertex 0 gets v = 1, matching UpdateQuadMesh, which maps
        // vertex 0 at y = 0 to the top of the UV rectangle.
        Vector2[] defaultUV = new Vector2[4];

        // Default Values (zeroes)
        defaultVerts[0] = Vector3.zero;
        defaultVerts[1] = Vector3.zero;
        defaultVerts[2] = Vector3.zero;
        defaultVerts[3] = Vector3.zero;
        defaultUV[0] = new Vector2(0.0f, 1.0f);
        defaultUV[1] = new Vector2(1.0f, 1.0f);
        defaultUV[2] = new Vector2(1.0f, 0.0f);
        defaultUV[3] = new Vector2(0.0f, 0.0f);

        // Two triangles, (0, 1, 2) and (0, 2, 3), share the diagonal from vertex 0 to vertex 2.
        int[] baseQuadTriangles = { 0, 1, 2, 0, 2, 3 };

        // Allocating the quad
        quadMesh = new Mesh();

        // While we don't set color, Unity can't handle updates to a mesh without
        // colors or normals attributes.
        quadMesh.vertices = defaultVerts;
        quadMesh.uv = defaultUV;
        quadMesh.triangles = baseQuadTriangles;
    }

    void InitBorderQuadMesh() {
        // A 4x4 vertex grid stored row by row, with index = column + 4 * row; the rows and columns
        // are the outer edges and inset lines of a nine-slice.
        Vector3[] defaultVerts = new Vector3[4 * 4];
        Vector2[] defaultUV = new Vector2[4 * 4];

        for(int i = 0; i < defaultVerts.Length; ++i) {
            defaultVerts[i] = Vector3.zero;
            defaultUV[i] = Vector2.zero;
        }

        // Holds 54 indices: 9 cells times 2 triangles times 3 vertices.
        int[] borderQuadTriangles = new int[3 * 2 * 3 * 3];    // 2 triangles, 3 vertex each, 3 rows, 3 column

        // [i, i+1, i+5, i+5, i+4, i]
        for(int i = 0; i < 3; ++i) {
            for(int j = 0; j < 3; ++j) {
                // Cell column i and row j use vertices (c, c+1, c+5) and (c+5, c+4, c) where c = i
                // + 4j; for example, i = 1, j = 2 writes 9, 10, 14, 14, 13, 9 starting at index
                // 30.
                borderQuadTriangles[18*i + 6*j] = i + 4 * j;
                borderQuadTriangles[18*i + 6*j + 1] = i + 1 + 4 * j;
                borderQuadTriangles[18*i + 6*j + 2] = i + 1 + 4 * (j + 1);
                borderQuadTriangles[18*i + 6*j + 3] = i + 1 + 4 * (j + 1);
                borderQuadTriangles[18*i + 6*j + 4] = i + 4 * (j + 1);
                borderQuadTriangles[18*i + 6*j + 5] = i + 4 * j;
            }
        }

        // Created once; later updates replace its attributes but never its 16-vertex count, so
        // these triangle indices stay valid.
        borderQuadMesh = new Mesh();

        // While we don't set color, Unity can't handle updates to a mesh without
        // colors or normals attributes.
        borderQuadMesh.vertices = defaultVerts;
        borderQuadMesh.uv = defaultUV;
        borderQuadMesh.triangles = borderQuadTriangles;
    }

    void UpdateQuadMesh(RenderQuadInfo renderQuadInfo, Color tint) {
        UpdateQuadMesh(renderQuadInfo.Position.z, tint, renderQuadInfo.Size, renderQuadInfo.InUV);
    }

    /// <summary>
    /// Spans the quad from the origin to size at depth z, with uv given as (x, y, width, height).
    /// For example, uv (0.25, 0.5, 0.25, 0.5) gives vertex 0 (0.25, 1.0), vertex 1 (0.5, 1.0),
    /// vertex 2 (0.5, 0.5) and vertex 3 (0.25, 0.5). uv2 runs from 0 to 1 across the quad.
    /// </summary>
    void UpdateQuadMesh(float z, Color tint, Vector2 size, Vector4 uv) {
        Vector3[] quadVertices = new Vector3[4];
        Vector2[] quadUV = new Vector2[4];
        Vector2[] quadUV2 = new Vector2[4];
        Color[] quadColor = new Color[4];

        quadVertices[0] = new Vector3(0.0f, 0.0f, z);
        quadVertices[1] = new Vector3(size.x, 0.0f, z);
        quadVertices[2] = new Vector3(size.x, size.y, z);
        quadVertices[3] = new Vector3(0.0f, size.y, z);
        quadUV[0] = new Vector2(uv.x, uv.y + uv.w);
        quadUV[1] = new Vector2(uv.x + uv.z, uv.y + uv.w);
        quadUV[2] = new Vector2(uv.x + uv.z, uv.y);
        quadUV[3] = new Vector2(uv.x, uv.y);
        quadUV2[0] = new Vector2(0.0f, 0.0f);
        quadUV2[1] = new Vector2(1.0f, 0.0f);
        quadUV2[2] = new Vector2(1.0f, 1.0f);
        quadUV2[3] = new Vector2(0.0f, 1.0f);
        quadColor[0] = tint;
        quadColor[1] = tint;
        quadColor[2] = tint;
        quadColor[3] = tint;

        // Built lazily on first use; new attribute arrays are allocated on every call.
        if(quadMesh == null) {
            InitQuadMesh();
        }

        // Update the Mesh (there will only be one)
        quadMesh.vertices = quadVertices;
        // quadMesh.colors = only here because we need this information in vertex color, and the backend only has uv and uv2
        quadMesh.colors = quadColor;
        quadMesh.uv = quadUV;
        quadMesh.uv2 = quadUV2;
    }

    void UpdateBorderQuadMesh(RenderQuadInfo renderQuadInfo, Color tint) {
        UpdateBorderQuadMesh(renderQuadInfo.Position.z, tint, renderQuadInfo.Size, renderQuadInfo.OutUV, renderQuadInfo.InUV, renderQuadInfo.BorderInset);
    }

    /// <summary>
    /// Builds a nine-slice. Columns sit at 0, the left inset, size.x minus the right inset and
    /// size.x; rows follow the same pattern using y and w. For example, size (100, 50) with inset
    /// (10, 5, 20, 8) gives x = 0, 10, 80, 100 and y = 0, 5, 42, 50.
    /// </summary>
    void UpdateBorderQuadMesh(float z, Color tint, Vector2 size, Vector4 outUV, Vector4 inUV, Vector4 borderInset) {
        Vector3[] quadVertices = new Vector3[4 * 4];    // 4 vertices per row/col
        Vector2[] quadUV = new Vector2[4 * 4];
        Vector2[] quadUV2 = new Vector2[4 * 4];
        Color[] quadColor = new Color[4 * 4];

        float posx1, posy1, posx2, posy2, posx3, posy3, posx4, posy4;
        float uvx1, uvy1, uvx2, uvy2, uvx3, uvy3, uvx4, uvy4;

        posx1 = 0.0f;
        posy1 = 0.0f;
        posx2 = size.x;
        posy2 = size.y;
        posx3 = borderInset.x;
        posy3 = borderInset.y;
        posx4 = size.x - borderInset.z;
        posy4 = size.y - borderInset.w;

        quadVertices[0] = new Vector3(posx1, posy1, z);
        quadVertices[1] = new Vector3(posx3, posy1, z);
        quadVertices[2] = new Vector3(posx4, posy1, z);
        quadVertices[3] = new Vector3(posx2, posy1, z);
        quadVertices[4] = new Vector3(posx1, posy3, z);
        quadVertices[5] = new Vector3(posx3, posy3, z);
        quadVertices[6] = new Vector3(posx4, posy3, z);
        quadVertices[7] = new Vector3(posx2, posy3, z);
        quadVertices[8] = new Vector3(posx1, posy4, z);
        quadVertices[9] = new Vector3(posx3, posy4, z);
        quadVertices[10] = new Vector3(posx4, posy4, z);
        quadVertices[11] = new Vector3(posx2, posy4, z);
        quadVertices[12] = new Vector3(posx1, posy2, z);
        quadVertices[13] = new Vector3(posx3, posy2, z);
        quadVertices[14] = new Vector3(posx4, posy2, z);
        quadVertices[15] = new Vector3(posx2, posy2, z);

        // Columns use the outer left edge, inner left, inner right and outer right; rows run from
        // the outer top down to the outer bottom, so v is reversed relative to position. For
        // example, outUV (0, 0, 1, 1) with inUV (0.1, 0.2, 0.8, 0.6) gives u = 0, 0.1, 0.9, 1 and
        // v = 1, 0.8, 0.2, 0.
        uvx1 = outUV.x;
        uvy1 = outUV.y;
        uvx2 = inUV.x;
        uvy2 = inUV.y;
        uvx3 = inUV.x + inUV.z;
        uvy3 = inUV.y + inUV.w;
        uvx4 = outUV.x + outUV.z;
        uvy4 = outUV.y + outUV.w;

        quadUV[0] = new Vector2(uvx1, uvy4);
        quadUV[1] = new Vector2(uvx2, uvy4);
        quadUV[2] = new Vector2(uvx3, uvy4);
        quadUV[3] = new Vector2(uvx4, uvy4);
        quadUV[4] = new Vector2(uvx1, uvy3);
        quadUV[5] = new Vector2(uvx2, uvy3);
        quadUV[6] = new Vector2(uvx3, uvy3);
        quadUV[7] = new Vector2(uvx4, uvy3);
        quadUV[8] = new Vector2(uvx1, uvy2);
        quadUV[9] = new Vector2(uvx2, uvy2);
        quadUV[10] = new Vector2(uvx3, uvy2);
        quadUV[11] = new Vector2(uvx4, uvy2);
        quadUV[12] = new Vector2(uvx1, uvy1);
        quadUV[13] = new Vector2(uvx2, uvy1);
        quadUV[14] = new Vector2(uvx3, uvy1);
        quadUV[15] = new Vector2(uvx4, uvy1);

        // The position variables are reused to hold each grid line as a 0-to-1 fraction of the
        // size for uv2. A zero size maps the inner lines to 0 and 1, avoiding a division by zero.
        // For the earlier example, x = 0, 0.1, 0.8, 1 and y = 0, 0.1, 0.84, 1.
        posx1 = 0.0f;
        posx2 = 1.0f;
        posy1 = 0.0f;
        posy2 = 1.0f;
        posx3 = size.x == 0.0f ? 0.0f : borderInset.x / size.x;
        posx4 = size.x == 0.0f ? 1.0f : (size.x - borderInset.z) / size.x;
        posy3 = size.y == 0.0f ? 0.0f : borderInset.y / size.y;
        posy4 = size.y == 0.0f ? 1.0f : (size.y - borderInset.w) / size.y;

        quadUV2[0] = new Vector2(posx1, posy1);
        quadUV2[1] = new Vector2(posx3, posy1);
        quadUV2[2] = new Vector2(posx4, posy1);
        quadUV2[3] = new Vector2(posx2, posy1);
        quadUV2[4] = new Vector2(posx1, posy3);
        quadUV2[5] = new Vector2(posx3, posy3);
        quadUV2[6] = new Vector2(posx4, posy3);
        quadUV2[7] = new Vector2(posx2, posy3);
        quadUV2[8] = new Vector2(posx1, posy4);
        quadUV2[9] = new Vector2(posx3, posy4);
        quadUV2[10] = new Vector2(posx4, posy4);
        quadUV2[11] = new Vector2(posx2, posy4);
        quadUV2[12] = new Vector2(posx1, posy2);
        quadUV2[13] = new Vector2(posx3, posy2);
        quadUV2[14] = new Vector2(posx4, posy2);
        quadUV2[15] = new Vector2(posx2, posy2);

        // Every one of the 16 vertices gets the same tint.
        for(int i = 0; i < quadColor.Length; ++i) {
            quadColor[i] = tint;
        }

        // Created lazily on the first quad draw; vertices, colors and both UV sets are then
        // replaced as whole arrays.
        if(borderQuadMesh == null) {
            InitBorderQuadMesh();
        }

        borderQuadMesh.vertices = quadVertices;
        borderQuadMesh.colors = quadColor;
        borderQuadMesh.uv = quadUV;
        borderQuadMesh.uv2 = quadUV2;
    }

    /// <summary>
    /// Clears the cached material, texture and color ids at the start of each frame, so comparisons
    /// do not reuse the last frame's state. It also recreates and rebinds the composition buffer if
    /// Clear released it, using the same code as Init.
    /// </summary>
    void Reset() {
        currentMaterial = null;
        currentMaterialId = AgeAssetDataId.Invalid;
        currentTextureId = AgeAssetDataId.Invalid;
        currentColorContextId = AgeRenderDataId.Invalid;

        if(gpuCompositionPropertyBlockCBuffer == null) {
            int sizeOfStructPropertyBlock = System.Runtime.InteropServices.Marshal.SizeOf(typeof(AgeSmallPropertyBlock));
            gpuCompositionPropertyBlockCBuffer = new ComputeBuffer(AgeRenderManager.Parameters.CompositionPropertyBlockSize,
                sizeOfStructPropertyBlock);

            Shader.SetGlobalBuffer(AgeRenderingUtils.CompositionPropertyBlockBufferShaderParam, gpuCompositionPropertyBlockCBuffer);
        }
    }
}

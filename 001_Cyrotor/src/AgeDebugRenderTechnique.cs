/*
 * Draws a command buffer as a wireframe debug overlay after the camera has rendered. Render loads
 * the default Age camera's projection and then runs each command in buffer order. Quads and meshes
 * become white line outlines. A clipping push becomes a red outline plus a translucent fill of the
 * computed clipping rect. Matrix-context push and pop commands nest on the GL matrix stack. The
 * command whose index equals HighlightedCommandIndex is drawn in magenta. One Sprites/Default
 * material is created on the first Render and reused by every pass.
 */
using System;
using UnityEngine;

public class AgeDebugRenderTechnique : AgeComponent, IAgeRenderTechnique {
    /// <summary>
    /// Running at OnCameraPostRender draws the overlay on top of the image the camera has already
    /// rendered.
    /// </summary>
    public virtual AgeRenderHook RenderHook { get { return AgeRenderHook.OnCameraPostRender; } }

    private Material debugMat;

    private static string shaderVariantName = "debug";
    public string ShaderVariantName { get { return shaderVariantName; } }

    /// <summary>
    /// -1 matches no command index, so by default nothing is highlighted.
    /// </summary>
    private int highlightedCommandIndex = -1;
    public int HighlightedCommandIndex {
        get { return highlightedCommandIndex; }
        set { highlightedCommandIndex = value; }
    }

    public AgeTechniqueDebug Debug { get; private set; }

    public virtual void Init() {
    }

    public virtual void Clear() {
    }

#pragma warning disable 0168 // disable unused variable
    public virtual void Render(AgeCommandBuffer commandBuffer) {
        // The material is built once and kept across frames, so later calls skip Shader.Find.
        if (debugMat == null) {
            debugMat = new Material(Shader.Find("Sprites/Default"));
        }

        // The outer push/pop restores the caller's GL matrices afterwards. Matrix-context commands
        // from the buffer push and pop inside it.
        GL.PushMatrix();
        GL.LoadProjectionMatrix(AgeRenderManager.Instance.DefaultAgeCamera.ProjectionMatrix);
        // The model-view is reset, so quad and clipping coordinates are transformed only by matrix
        // contexts pushed earlier in the buffer and by the camera projection.
        GL.LoadIdentity();

        // Order matters: a matrix-context push affects every later draw until its matching pop.
        for (int i = 0; i < commandBuffer.CommandCount; i++) {
            bool highlight = (i == HighlightedCommandIndex);
            ExecuteCommand(commandBuffer.GetCommandAt(i), commandBuffer, highlight);
        }

        GL.PopMatrix();
    }

    private void ExecuteCommand(AgeCommand command, AgeCommandBuffer commandBuffer, bool highlight) {
        // Dispatches on the kind of render data the command refers to; other kinds draw nothing.
        // Clipping pops are ignored, so each clipping context is drawn once, at its push.
        switch (command.RenderDataId.RenderDataType) {
            case AgeRenderData.RenderDataType.Quad:
                ExecuteQuadCommand(command, highlight);
                break;

            case AgeRenderData.RenderDataType.Mesh:
                ExecuteMeshCommand(command, highlight);
                break;

            case AgeRenderData.RenderDataType.ClippingContext:
                if (command.Type == AgeCommand.CommandType.Push) {
                    ExecuteClippingCommand(command, commandBuffer, highlight);
                }
                break;

            case AgeRenderData.RenderDataType.MatrixContext:
                if (command.Type == AgeCommand.CommandType.Push) {
                    GL.PushMatrix();
                    // GL.MultMatrix multiplies onto the current matrix, so nested contexts
                    // compose. Pushing A then B draws with current × A × B.
                    var matrixContext = commandBuffer.GetMatrixContext(command.RenderDataId);
                    GL.MultMatrix(matrixContext.ContextData);
                } else if (command.Type == AgeCommand.CommandType.Pop) {
                    GL.PopMatrix();
                }
                break;
        }
    }

    /// <summary>
    /// Draws the quad's four edges as separate GL.LINES pairs, so each corner is emitted twice. For
    /// Position (0,0) and Size (10,5), the edges are (0,0)-(10,0), (10,0)-(10,5), (10,5)-(0,5) and
    /// (0,5)-(0,0).
    /// </summary>
    private void ExecuteQuadCommand(AgeCommand command, bool highlight) {
        var renderData = AgeRenderManager.RenderData;

        Age.Assert(command.Type == AgeCommand.CommandType.Draw);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Quad);

        var quadInfo = renderData.GetQuadInfo(command.RenderDataId);

        // Pass Material
        debugMat.SetColor("_Color", highlight ? Color.magenta : Color.white);
        // SetPass after SetColor applies the chosen color to the GL lines drawn next.
        debugMat.SetPass(0);
        // Execution of Drawing Command

        GL.Begin(GL.LINES);
        GL.Vertex3(quadInfo.Position.x, quadInfo.Position.y, quadInfo.Position.z);
        GL.Vertex3(quadInfo.Position.x + quadInfo.Size.x, quadInfo.Position.y, quadInfo.Position.z);

        GL.Vertex3(quadInfo.Position.x + quadInfo.Size.x, quadInfo.Position.y, quadInfo.Position.z);
        GL.Vertex3(quadInfo.Position.x + quadInfo.Size.x, quadInfo.Position.y + quadInfo.Size.y, quadInfo.Position.z);

        GL.Vertex3(quadInfo.Position.x + quadInfo.Size.x, quadInfo.Position.y + quadInfo.Size.y, quadInfo.Position.z);
        GL.Vertex3(quadInfo.Position.x, quadInfo.Position.y + quadInfo.Size.y, quadInfo.Position.z);

        GL.Vertex3(quadInfo.Position.x, quadInfo.Position.y + quadInfo.Size.y, quadInfo.Position.z);
        GL.Vertex3(quadInfo.Position.x, quadInfo.Position.y, quadInfo.Position.z);
        GL.End();
    }

    /// <summary>
    /// Draws every triangle of the mesh as three lines, placed by the mesh's ObjectToWorldMatrix.
    /// </summary>
    private void ExecuteMeshCommand(AgeCommand command, bool highlight) {
        var renderData = AgeRenderManager.RenderData;

        Age.Assert(command.Type == AgeCommand.CommandType.Draw);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Mesh);

        // Pass Material
        debugMat.SetColor("_Color", highlight ? Color.magenta : Color.white);
        debugMat.SetPass(0);

        var meshInfo = renderData.GetMeshInfo(command.RenderDataId);
        var mesh = meshInfo.Mesh;

        // Execution of Drawing Command
        GL.PushMatrix();
        // LoadIdentity discards any matrix contexts pushed earlier in the buffer. The mesh is
        // therefore positioned only by its own ObjectToWorldMatrix under the projection.
        GL.LoadIdentity();
        GL.MultMatrix(meshInfo.ObjectToWorldMatrix);
        GL.Begin(GL.LINES);

        // Indices are read three at a time, one triangle each. An edge shared by two triangles is
        // drawn twice.
        for (int i = 0; i < mesh.triangles.Length; i += 3) {
            int id0 = mesh.triangles[i];
            int id1 = mesh.triangles[i + 1];
            int id2 = mesh.triangles[i + 2];

            GL.Vertex(mesh.vertices[id0]);
            GL.Vertex(mesh.vertices[id1]);

            GL.Vertex(mesh.vertices[id1]);
            GL.Vertex(mesh.vertices[id2]);

            GL.Vertex(mesh.vertices[id2]);
            GL.Vertex(mesh.vertices[id0]);
        }

        GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// Outlines the context's stored rect and fills the rect returned by ComputeClipping, so the
    /// stored rect and the computed clip can be compared on screen.
    /// </summary>
    private void ExecuteClippingCommand(AgeCommand command, AgeCommandBuffer commandBuffer, bool highlight) {
        var renderData = AgeRenderManager.RenderData;

        Age.Assert(command.Type == AgeCommand.CommandType.Push);
        Age.Assert(command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.ClippingContext);

        Age.Assert(command.RenderDataId.IsValid);
        // The id must point inside this buffer's clipping contexts before GetClippingContext is
        // called.
        Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < commandBuffer.ClippingContextCount);

        var outlineColor = highlight ? Color.magenta : Color.red;
        var filledColor = outlineColor;
        // The fill uses the outline color at 0.1 alpha: red normally, magenta when highlighted.
        filledColor.a = 0.1f;

        var clippingContext      = commandBuffer.GetClippingContext(command.RenderDataId);
        var clippingContextValue = clippingContext.ContextData;

        // Draw Outline
        {
            // Pass Material
            debugMat.SetColor("_Color", outlineColor);
            debugMat.SetPass(0);

            // Execution of Drawing Command
            GL.Begin(GL.LINES);
            GL.Vertex3(clippingContextValue.x, clippingContextValue.y, 0);
            GL.Vertex3(clippingContextValue.x + clippingContextValue.width, clippingContextValue.y, 0);

            GL.Vertex3(clippingContextValue.x + clippingContextValue.width, clippingContextValue.y, 0);
            GL.Vertex3(clippingContextValue.x + clippingContextValue.width, clippingContextValue.y + clippingContextValue.height, 0);

            GL.Vertex3(clippingContextValue.x + clippingContextValue.width, clippingContextValue.y + clippingContextValue.height, 0);
            GL.Vertex3(clippingContextValue.x, clippingContextValue.y + clippingContextValue.height, 0);

            GL.Vertex3(clippingContextValue.x, clippingContextValue.y + clippingContextValue.height, 0);
            GL.Vertex3(clippingContextValue.x, clippingContextValue.y, 0);
            GL.End();
        }

        // Draw Interior
        {
            // Pass Material
            debugMat.SetColor("_Color", filledColor);
            debugMat.SetPass(0);

            // The result is read as x, y for the origin and z, w for width and height.
            var testClippingRect = commandBuffer.ComputeClipping(command.RenderDataId);

            // Execution of Drawing Command
            GL.Begin(GL.QUADS);
            // GL.QUADS takes the four corners in order, here counter-clockwise from (x, y).
            GL.Vertex3(testClippingRect.x, testClippingRect.y, 0);
            GL.Vertex3(testClippingRect.x + testClippingRect.z, testClippingRect.y, 0);
            GL.Vertex3(testClippingRect.x + testClippingRect.z, testClippingRect.y + testClippingRect.w, 0);
            GL.Vertex3(testClippingRect.x, testClippingRect.y + testClippingRect.w, 0);
            GL.End();
        }
    }
}

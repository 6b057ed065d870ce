/*
 * Keeps one AgeCommandBuffer sized by AgeRenderManager.Parameters.CommandBufferSize. The
 * constructor creates it, and the MainCommandBuffer getter creates it again if the field is null.
 */
using UnityEngine;

public class AgeCommandBufferContainer {

    #region CommandBuffer
    private bool isInitialized = false;

    public bool IsInitialized {
        get { return isInitialized; }
    }

    private AgeCommandBuffer mainCommandBuffer;
    public AgeCommandBuffer MainCommandBuffer {
        get {
            if (mainCommandBuffer == null) {
                Init();
            }

            return mainCommandBuffer;
        }
    }
    #endregion

    public AgeCommandBufferContainer() {
        Init();
    }

    /// <summary>
    /// Initializes Command Buffers and render info.
    /// </summary>
    public void Init(bool forceInit = false) {
        // Without forceInit, an initialized container keeps its existing buffer. With forceInit,
        // the buffer is always replaced by a new one.
        if (!forceInit && isInitialized && mainCommandBuffer != null) {
            return;
        }

        mainCommandBuffer = new AgeCommandBuffer(AgeRenderManager.Parameters.CommandBufferSize);

        isInitialized = true;
    }
}

/*
 * Declares a service that renders ship designs into views. CreateView returns an integer view id
 * and hands back a RenderTexture, and the other view methods take that id to change content,
 * rotation, size or position.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
public interface IShipDesignRendererService : IService
{
    int AnimatedViewIndex { get; set; }
    int CreateView(int width, int height, out RenderTexture render, float posX, float posY);
    void ChangeViewContent(int viewId, ShipDesign shipDesign, bool playArrival);
    void UpdateViewContent(int viewId, ShipDesign shipDesign);
    void RotateView(int viewId, float angle);
    void ResetViewRotation(int viewId);
    bool SlotDummyInfoReady(int viewId);
    /// <summary>
    /// Reports through out parameters whether the named slot dummy was found, along with its world
    /// position and its projected position in pixels.
    /// </summary>
    void GetSlotDummyInfo(int viewId, string slotDummyName, out bool found, out Vector3 worldPosition, out Vector2 projectedPosInPixels);
    void ChangeViewSize(int viewId, int width, int height, float posX, float posY);
    void ChangeViewPos(int viewId, float posX, float posY);
    void ReleaseView(int viewId);
    void Disable();
    void Enable();
}

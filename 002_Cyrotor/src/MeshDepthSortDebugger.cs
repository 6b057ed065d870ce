/*
 * Uses the forward direction of the camera on its own object as the sort axis for every
 * MeshDepthSort component found in the scene. It sorts once at Start and again whenever Sort is
 * called. The enable and disable methods switch the _ZWrite state on the same set of components.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MeshDepthSortDebugger : MonoBehaviour
{

    private Camera AxisCamera
    {
        get
        {
            if (this.axisCamera == null)
            {
                this.axisCamera = this.GetComponent<Camera>();
            }
            return this.axisCamera;
        }
    }
    private Camera axisCamera;

    private MeshDepthSort[] meshDepthSorts;

    public void Sort()
    {
        // The scene is searched again on each call, so components added since the last call are
        // included.
        this.meshDepthSorts = FindObjectsOfType<MeshDepthSort>();
        for (int i = 0; i < this.meshDepthSorts.Length; ++i)
        {
            this.meshDepthSorts[i].SetSortAxis(this.AxisCamera.transform.forward, true);
        }
    }

    public void EnableMaterialDebug()
    {
        this.meshDepthSorts = FindObjectsOfType<MeshDepthSort>();
        for (int i = 0; i < this.meshDepthSorts.Length; ++i)
        {
            this.meshDepthSorts[i].EnableMaterialDebug();            
        }
    }
    public void DisableMaterialDebug()
    {
        this.meshDepthSorts = FindObjectsOfType<MeshDepthSort>();
        for (int i = 0; i < this.meshDepthSorts.Length; ++i)
        {
            this.meshDepthSorts[i].DisableMaterialDebug();
        }
    }

    protected virtual void Start()
    {
        this.Sort();
    }
}

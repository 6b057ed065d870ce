/*
 * Adapts Unity's Resources.LoadAsync to the ResourceRequest shape. The load starts in the
 * constructor, and Asset and IsDone read its progress.
 */
using UnityEngine;

public class UnityEngineResourceRequest : ResourceRequest
{
    private global::UnityEngine.ResourceRequest resourceRequest;

    public UnityEngineResourceRequest(string path)
        : base(path)
    {
        this.resourceRequest = Resources.LoadAsync(path);
    }

    public override Object Asset
    {
        get { return this.resourceRequest.asset; }
    }

    public override bool IsDone
    {
        get { return this.resourceRequest.isDone; }
    }
}

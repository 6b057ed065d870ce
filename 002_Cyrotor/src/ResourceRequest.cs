/*
 * Common shape of an async asset load: the loaded Asset and an IsDone flag. The path is not kept.
 */
using UnityEngine;

public abstract class ResourceRequest
{
    public ResourceRequest(string path)
    {

    }

    public abstract Object Asset { get; }
    public abstract bool IsDone { get; }
}

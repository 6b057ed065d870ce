/*
 * Attribute that tags a field or property with the resource type it refers to, and a serializable
 * path that loads its resource through Resources.Load.
 */
using System;
using System.IO;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited=true, AllowMultiple=false)]
public class ResourceReferenceAttribute : PropertyAttribute
{
    private readonly Type resourceType;

    public ResourceReferenceAttribute(System.Type resourceType)
    {
        this.resourceType = resourceType;
    }

    public Type ResourceType
    {
        get
        {
            return this.resourceType;
        }
    }
}

[Serializable]
public struct ResourceReferencePath
{
    [SerializeField]
    private string path;
    public T Resolve<T>() where T: UnityEngine.Object
    {
        // Resources.Load takes paths without an extension, so "Icons/Star.png" becomes
        // "Icons/Star".
        string path = System.IO.Path.ChangeExtension(this.path, null);
        T local = Resources.Load<T>(path);
        return local;
    }
}

/*
 * Holds a serialized descriptor name that Init turns into a StaticString; an empty or null name
 * leaves Name null.
 */
using System;
using UnityEngine;
using Cyrotor;

[Serializable]
public class LayerDescriptor
{
    [SerializeField]
    private string name = string.Empty;

    public StaticString Name { get; private set; }

    public void Init()
    {
        if (!string.IsNullOrEmpty(this.name))
            this.Name = new StaticString(this.name);
    }
}

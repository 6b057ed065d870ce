/*
 * Keeps the game's node effects in a dictionary keyed by each effect's GUID, registers itself as
 * the INodeEffectRepositoryService, and saves the dictionary with the game. Register and
 * Unregister pair adding or removing an entry with applying or unapplying the effect. LoadGame
 * instead calls Load on every effect restored from a save, without applying it again.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NodeEffectRepository : GameAncillary, INodeEffectRepositoryService
{
    private IEventService eventService;
    /// <summary>
    /// Keyed by the GUID converted to ulong, the same form used for serialization and for every
    /// lookup below.
    /// </summary>
    private Dictionary<ulong, NodeEffect> nodeEffects = new Dictionary<ulong, NodeEffect>();
    public NodeEffectRepository()
    {
    }
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.nodeEffects = serializer.SerializeElement<ulong, NodeEffect>("NodeEffects", this.nodeEffects);
    }
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        // The base services are bound first, so the repository becomes available to others only
        // after that finishes.
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<INodeEffectRepositoryService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        serviceContainer.RemoveService<INodeEffectRepositoryService>();
    }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
        yield break;
    }

    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        // Effects restored by the serializer never went through Register, so this loop is where
        // they are loaded.
        foreach (KeyValuePair<ulong, NodeEffect> keyValue in this.nodeEffects)
        {
            keyValue.Value.Load();
        }
        yield break;
    }

    public void Register(NodeEffect instance)
    {
        // A GUID already present is ignored, so an effect is applied at most once however often it
        // is registered.
        if (!this.nodeEffects.ContainsKey((ulong)instance.GUID))
        {
            this.nodeEffects.Add((ulong)instance.GUID, instance);
            instance.Apply();
        }
    }
    public void Unregister(NodeEffect instance)
    {
        // UnApply runs only when an entry was actually removed, so unregistering an unknown effect
        // does nothing.
        if (this.nodeEffects.Remove((ulong)instance.GUID))
        {
            instance.UnApply();
        }
    }

    public bool TryGetValue(GameEntityGUID guid, out NodeEffect nodeEffect)
    {
        if (this.nodeEffects.ContainsKey((ulong)guid))
        {
            nodeEffect = this.nodeEffects[(ulong)guid];
            return true;
        }
        nodeEffect = null;
        return false;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, scanning every effect's targets; effects
    /// with null Targets are skipped, and each matching effect is added only once because of the
    /// break.
    /// </summary>
    public void GetEffectsOnNode(GameEntityGUID nodeGUID, List<NodeEffect> effects)
    {
        foreach (KeyValuePair<ulong, NodeEffect> keyValue in this.nodeEffects)
        {
            GameNode[] targets = keyValue.Value.Targets;
            if (targets != null)
            {
                bool found = false;
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i].GUID == nodeGUID)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    effects.Add(keyValue.Value);
                }
            }
        }
    }

    public IEnumerator<NodeEffect> GetEnumerator()
    {
        return this.nodeEffects.Values.GetEnumerator();
    }

    protected override void Releasing()
    {
        base.Releasing();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}

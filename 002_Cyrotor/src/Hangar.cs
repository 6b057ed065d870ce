/*
 * A garrison attached to an owner entity that has a position: its NodePosition follows the owner,
 * and its display name includes the node's name. The owner is saved as a GUID element and found
 * again through the entity repository after base.Load has run. It answers entity mapping with a
 * fixed class name and a context holding its GUID.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Hangar : Garrison, IGalaxyEntityMappingOverride
{
    /// <summary>
    /// The simulation name is built from the GUID, for example "Hangar#" followed by the GUID text.
    /// </summary>
    public Hangar(GameEntityGUID guid)
        : base(guid, "Hangar#" + guid, ModifierForwardType.None)
    {
    }

    public Hangar()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Writes the owner's GUID, or Zero when there is no owner; on load the field receives the
        // saved value, which Load then uses.
        this.serializeOwnerEntityGUID = serializer.SerializeElement<GameEntityGUID>("OwnerEntityGUID", this.OwnerEntity != null ? this.OwnerEntity.GUID : GameEntityGUID.Zero);
    }

    public override string LocalizedName
    {
        get
        {
            // Prefixes the localized hangar title to the node name whenever the hangar has a node.
            if (GetGameNode() != null)
                return  Gui.Localize("%HangarTitle") + " (" + GetGameNode().LocalizedName + ")";

            return  base.LocalizedName;
        }
    }

    public override NodePosition NodePosition
    {
        get
        {
            // Without an owner the position is Invalid, so GetGameNode returns null and
            // CanBeModified is false.
            if (this.OwnerEntity == null)
                return NodePosition.Invalid;

            return this.OwnerEntity.NodePosition;
        }
    }

    public IGameEntityWithPosition OwnerEntity { get; set; }

    public bool TryResolve(out string mappingName)
    {
        // Always succeeds with the same mapping name, whatever the hangar's state.
        mappingName = "ClassGarrisonHangar";
        return true;
    }

    public bool TryResolve(out InterpreterContext context)
    {
        context = new InterpreterContext();
        context.Register("GUID", GUID);
        return true;
    }

    public override void Load()
    {
        base.Load();
        // Zero means no owner was saved, and that case only logs a warning.
        if (this.serializeOwnerEntityGUID != GameEntityGUID.Zero)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (gameEntityRepositoryService.TryGetValue(this.serializeOwnerEntityGUID, out gameEntity))
            {
                // An as-cast: an entity that has no position leaves OwnerEntity null without any
                // warning.
                this.OwnerEntity = gameEntity as IGameEntityWithPosition;
            }
            else
            {
                Game.LogWarning("[Dock] Could not retrieve owner of Hangar #{0}", new object[] { GUID });
            }
        }
        else
        {
            Game.LogWarning("[Dock] Hangar #{0} has no serializeOwnerEntityGUID", new object[] { GUID });
        }
    }

    public override string ToString()
    {
        return this.Empire + " hangar on " + GetGameNode();
    }

    private GameEntityGUID serializeOwnerEntityGUID;
}

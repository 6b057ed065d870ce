/*
 * Represents an empire's attack, defend or information marker at a galaxy position, shown only to
 * players who are allied with its owner. Message, position and visibility changes each raise their
 * own event, and only when the value actually changes. LoadGame must run before the alliance
 * checks can succeed, because it fetches the alliance service and resolves OwnerEmpire from the
 * saved index. Release clears both references, after which IsVisible returns false.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CoordinationRequest : ISerializable, IGameEntity, IGalaxyEntityMappingOverride, IGameEntityWithGalaxyPosition
{
    public enum CoordinationRequestType
    {
        Undefined,
        Attack,
        Defend,
        Information,
    }

    private int ownerEmpireIndex;
    private IAllianceRepositoryService allianceService;
    private bool wasVisible;
    private bool forceHidden;
    private StaticString name;

    public GameEntityGUID GUID { get; private set; }

    public StaticString Name
    {
        get
        {
            if (name == null)
            {
                // Computed once and cached. For example, a plain CoordinationRequest of type
                // Attack gets "AttackCoordinationRequest". A later change to RequestType does not
                // change the cached name.
                name = (RequestType.ToString() + this.GetType().ToString());
            }

            return name;
        }
    }

    public string Message { get; private set; }
    public CoordinationRequestType RequestType { get; private set; }
    public Empire OwnerEmpire { get; private set; }
    public GalaxyPosition GalaxyPosition { get; private set; }
    public bool IsSurplus { get; set; }

    public event EventHandler PositionChanged;

    public event EventHandler MessageChanged;

    public event EventHandler VisibilityChanged;

    public CoordinationRequest()
    {
        return;
    }

    public CoordinationRequest(GameEntityGUID guid, int ownerEmpireIndex, GalaxyPosition galaxyPosition, CoordinationRequestType requestType, string message)
    {
        this.GUID = guid;
        this.ownerEmpireIndex = ownerEmpireIndex;
        this.RequestType = requestType;
        string localizedMessage = message;
        // The message is stored in the form TryLocalize writes out. SetMessage raises
        // MessageChanged only if a handler is attached.
        Gui.TryLocalize(message, out localizedMessage);
        this.SetMessage(localizedMessage);
        this.GalaxyPosition = galaxyPosition;
    }

    /// <summary>
    /// The owner is saved as an empire index and resolved in LoadGame. The position is saved as an
    /// element in SerializeElements. Both methods are virtual so that subclasses can add their own
    /// data.
    /// </summary>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.RequestType = serializer.SerializeAttribute<CoordinationRequestType>("RequestType", this.RequestType);
        this.Message = serializer.SerializeAttribute<string>("Message", this.Message);
        this.ownerEmpireIndex = serializer.SerializeAttribute<int>("OwnerEmpireIndex", this.ownerEmpireIndex);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("Position", this.GalaxyPosition);
    }

    public void LoadGame(Game game)
    {
        this.allianceService = Services.GetService<IAllianceRepositoryService>();
        Game.AssertNotNull(this.allianceService);
        this.OwnerEmpire = game.Empires[this.ownerEmpireIndex];
    }

    public void Release()
    {
        this.allianceService = null;
        this.OwnerEmpire = null;
    }

    public override string ToString()
    {
        return string.Format("CoordinationRequest: {0} (GUID: {1}", this.Name, this.GUID);
    }

    public bool IsPlayerInAlliance(Empire playerEmpire)
    {
        // True whenever the player belongs to any alliance at all. Returns false before LoadGame
        // or after Release, when the service is null.
        if (this.allianceService != null && playerEmpire != null)
        {
            Alliance playerAlliance = this.allianceService.FindAllianceOf(playerEmpire);
            return playerAlliance != null;
        }
        return false;
    }

    public bool IsPlayerInSameAllianceWithOwner(Empire playerEmpire)
    {
        if (this.allianceService != null && playerEmpire != null && this.OwnerEmpire != null)
        {
            Alliance playerAlliance = this.allianceService.FindAllianceOf(playerEmpire);
            Alliance ownerAlliance = this.allianceService.FindAllianceOf(this.OwnerEmpire);
            if (playerAlliance != null && ownerAlliance != null)
            {
                // Reference comparison: both empires must map to the same Alliance instance. An
                // empire with no alliance on either side gives false.
                return playerAlliance == ownerAlliance;
            }
            return false;
        }
        return false;
    }

    public bool IsVisible(Empire empire)
    {
        // Computes visibility on demand without touching wasVisible, so it raises no
        // VisibilityChanged event.
        return !this.forceHidden && this.CanShowRequestBasedOnAlliances(empire);
    }

    public bool SetMessage(string message)
    {
        // Compares with string equality. Because the setter returns false when nothing changed,
        // callers can merge results, as UpdateCoordinationRequest does.
        if (Message == message)
        {
            return false;
        }

        Message = message;
        if (this.MessageChanged != null)
        {
            this.MessageChanged(this, null);
        }

        return true;
    }

    public bool SetGalaxyPosition(GalaxyPosition galaxyPosition)
    {
        if (this.GalaxyPosition == galaxyPosition)
        {
            return false;
        }

        this.GalaxyPosition = galaxyPosition;
        if (this.PositionChanged != null)
        {
            this.PositionChanged(this, null);
        }

        return true;
    }

    public void UpdateVisiblity(Empire playerEmpire)
    {
        // wasVisible starts false, so the first call that finds the request visible raises
        // VisibilityChanged. A request that is hidden from the start raises nothing.
        bool isVisible = !this.forceHidden && this.CanShowRequestBasedOnAlliances(playerEmpire);
        if (isVisible != this.wasVisible)
        {
            this.wasVisible = isVisible;
            if (this.VisibilityChanged != null)
            {
                this.VisibilityChanged(this, null);
            }
        }
    }

    public void SetForceHidden(bool value)
    {
        // Raises no event. The change is reflected by IsVisible at once, but VisibilityChanged
        // fires only at the next UpdateVisiblity.
        this.forceHidden = value;
    }

    bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
    {
        // Every request resolves to the same mapping name. Requests are told apart only by the
        // GUID registered in the context below.
        mappingName = "ClassCoordinationRequest";
        return true;
    }

    bool IGalaxyEntityMappingOverride.TryResolve(out InterpreterContext context)
    {
        context = new InterpreterContext();
        context.Register("GUID", this.GUID);
        return true;
    }

    private bool CanShowRequestBasedOnAlliances(Empire playerEmpire)
    {
        // Both checks must pass, so a player outside every alliance, or in a different alliance
        // from the owner, never sees the request.
        return this.IsPlayerInAlliance(playerEmpire) && this.IsPlayerInSameAllianceWithOwner(playerEmpire);
    }
}

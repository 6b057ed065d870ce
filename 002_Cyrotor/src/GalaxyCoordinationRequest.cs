/*
 * Scene view of a CoordinationRequest. Ignite binds the entity, places the view at the request's
 * galaxy position, and subscribes to four events: the request's visibility and position changes,
 * active-player changes, and the show-request toggle. The child objects are shown only while the
 * request is visible to Gui.PlayerEmpire and the toggle is on, and each visibility-related event
 * re-evaluates that same condition. After the visuals are set, Ignite waits for the audio emitter
 * and plays the initialize sound. Release plays the release sound for a request that is not
 * surplus, then detaches every handler.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;

using System;
using System.Collections;
using UnityEngine;

public class GalaxyCoordinationRequest : GalaxyEntity, IGalaxyEntityWithCulling, IComparable, IComparable<GalaxyCoordinationRequest>
{
    private IPlayerControllerRepositoryService playerControllerRepository;
    private ICoordinationRequestRepositoryService requestService;
    private AudioEmitter audioEmitter;
    [SerializeField]
    private AudioMaterial onInitialize;
    [SerializeField]
    private AudioMaterial onRelease;

    /// <summary>
    /// Cached from the component's transform in Ignite and used by UpdatePosition.
    /// </summary>
    public Transform Transform
    {
        get;
        private set;
    }

    bool IGalaxyEntityWithCulling.Static
    {
        get
        {
            return true;
        }
    }

    float IGalaxyEntityWithCulling.BoundingSphereRadius
    {
        get
        {
            // A small culling sphere of radius 0.1 around the request's marker.
            return 0.1f;
        }
    }

    int IGalaxyEntityWithCulling.InternalIndex
    {
        get; set;
    }

    /// <summary>
    /// Read every frame by Update, which forwards it to the audio emitter.
    /// </summary>
    public bool Visible
    {
        get; set;
    }

    public CoordinationRequest CoordinationRequest
    {
        get; private set;
    }

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        // After the base ignite, GameEntity is already set when the type check below runs.
        yield return base.Ignite(gameEntity);
        Transform = transform;

        this.CoordinationRequest = gameEntity as CoordinationRequest;
        // Thrown as a NullReferenceException when the entity is of another type; the base binding
        // is left in place.
        if (this.CoordinationRequest == null)
            throw new NullReferenceException("The game entity is not a CoordinationRequest.");

        transform.position = this.CoordinationRequest.GalaxyPosition;

        playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
        Game.Assert(playerControllerRepository != null);

        requestService = Services.GetService<ICoordinationRequestRepositoryService>();
        Game.AssertNotNull(requestService);

        this.CoordinationRequest.VisibilityChanged += this.CoordinationRequest_VisibilityChanged;
        this.CoordinationRequest.PositionChanged += this.CoordinationRequest_PositionChanged;
        this.playerControllerRepository.ActivePlayerControllerChange += this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        this.requestService.OnShowRequestToggleChange += this.RequestService_OnShowRequestToggleChange;

        var dashedMeshRenderer = this.transform.GetComponentInChildren<DashedMeshRenderer>();
        if (dashedMeshRenderer != null)
        {
            // GetComponentInChildren also searches this object and returns the first match, so
            // only that renderer's glow is tinted with the owner empire's colour.
            dashedMeshRenderer.MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, this.CoordinationRequest.OwnerEmpire.Color);
        }

        // The visuals are set before the audio wait below, so the marker shows the right state
        // right away.
        this.ToggleGameObjectTransform(this.CoordinationRequest.IsVisible(Gui.PlayerEmpire) && requestService.ShowRequestToggle);

        // Every later audioEmitter call in this class depends on this component being found here.
        audioEmitter = GetComponent<AudioEmitter>();

        // Waits one frame at a time; if the emitter never initializes, Ignite never finishes and
        // the sound below is never posted.
        while (!audioEmitter.Initialized)
            yield return null;

        // Plays the initialize sound only if the request is visible to the active player
        // controller's empire.
        if (this.CoordinationRequest.IsVisible((Empire)this.playerControllerRepository.ActivePlayerController.Empire))
        {
            if (onInitialize != null)
            {
                audioEmitter.PostEvent(onInitialize);
            }
        }
    }

    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        // Runs before the request reference is cleared below, because the surplus check needs it.
        if (this.CoordinationRequest != null && !this.CoordinationRequest.IsSurplus && onRelease != null)
        {
            audioEmitter.PostEvent(onRelease);
        }

        // The base release only clears GameEntity and the initialized flag; the handlers are
        // detached after it.
        base.Release(unbindType);
        if (this.playerControllerRepository != null)
        {
            this.playerControllerRepository.ActivePlayerControllerChange -= this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.playerControllerRepository = null;
        }

        if (this.requestService != null)
        {
            this.requestService.OnShowRequestToggleChange -= this.RequestService_OnShowRequestToggleChange;
            this.requestService = null;
        }

        if (this.CoordinationRequest != null)
        {
            this.CoordinationRequest.VisibilityChanged -= this.CoordinationRequest_VisibilityChanged;
            this.CoordinationRequest.PositionChanged -= this.CoordinationRequest_PositionChanged;
            this.CoordinationRequest = null;
        }
    }

    public int CompareTo(object obj)
    {
        return this.CompareTo((GalaxyCoordinationRequest)obj);
    }

    /// <summary>
    /// Views with no bound request compare equal to each other and sort after bound ones. Bound
    /// views order by request GUID.
    /// </summary>
    public int CompareTo(GalaxyCoordinationRequest other)
    {
        if (this.CoordinationRequest == null && other.CoordinationRequest == null)
        {
            return 0;
        }
        if (this.CoordinationRequest == null)
        {
            return 1;
        }
        if (other.CoordinationRequest == null)
        {
            return -1;
        }
        return this.CoordinationRequest.GUID.CompareTo(other.CoordinationRequest.GUID);
    }

    /// <summary>
    /// Passes the Visible flag to the emitter each frame once the emitter is ready; before that,
    /// nothing is sent.
    /// </summary>
    protected void Update()
    {
        if (audioEmitter != null && audioEmitter.Initialized)
        {
            audioEmitter.SetVisibility(Visible);
        }
    }

    private void UpdatePosition()
    {
        this.Transform.position = (Vector3)this.CoordinationRequest.GalaxyPosition;
    }

    /// <summary>
    /// Only the children are switched. The root object stays active, so this component keeps
    /// running and keeps receiving events while hidden. Children already in the wanted state are
    /// not touched.
    /// </summary>
    private void ToggleGameObjectTransform(bool value)
    {
        Transform transform = base.transform;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf != value)
            {
                child.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Fired when the request moves; the cached Transform is moved to match.
    /// </summary>
    private void CoordinationRequest_PositionChanged(object sender, EventArgs e)
    {
        this.UpdatePosition();
    }

    private void CoordinationRequest_VisibilityChanged(object sender, EventArgs e)
    {
        this.ToggleGameObjectTransform(this.CoordinationRequest.IsVisible(Gui.PlayerEmpire) && requestService.ShowRequestToggle);
    }

    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.ToggleGameObjectTransform(this.CoordinationRequest.IsVisible(Gui.PlayerEmpire) && requestService.ShowRequestToggle);
    }

    /// <summary>
    /// Handles the same visibility condition as the other three handlers, so the toggle, a
    /// visibility change and a player switch all produce the same result.
    /// </summary>
    private void RequestService_OnShowRequestToggleChange(object sender, EventArgs e)
    {
        this.ToggleGameObjectTransform(this.CoordinationRequest.IsVisible(Gui.PlayerEmpire) && requestService.ShowRequestToggle);
    }
}

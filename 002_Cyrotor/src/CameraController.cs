/*
 * Turns mouse or touch input into moves of a camera rig each LateUpdate. A drag slides the support
 * transform over the ground collider, and a horizontal right-drag or two-finger twist spins it
 * around Y. A vertical right-drag or two-finger vertical slide tilts it around X, and the wheel or
 * a pinch zooms by orthographic size or by the holder's local Z. Each gesture starts only once its
 * own dead zone is crossed, and from then on it is computed from values saved at its start rather
 * than summed frame by frame. After drags and zooms, the rig is pushed back so the ground under
 * the screen-edge midpoints stays inside a box.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private float mouseWheelZoomSpeed;

    [SerializeField]
    private float rightClickRotateSpeed;

    [SerializeField]
    private float rightClickTiltSpeed;

    /// <summary>
    /// Screen position where right-drag rotation began; horizontal offsets from it drive the yaw.
    /// </summary>
    private Vector3 rightClickRotateStartMouseScreenPos;

    /// <summary>
    /// Where the right button went down; the rotate and tilt dead zones are measured from here.
    /// </summary>
    private Vector3 rightClickStartScreenPos;

    /// <summary>
    /// Where the left button went down; the desktop drag dead zone is measured from it.
    /// </summary>
    private Vector3 leftClickStartScreenPos;

    /// <summary>
    /// Screen position where right-drag tilt began; vertical offsets from it drive the pitch.
    /// </summary>
    private Vector3 rightClickTiltStartMouseScreenPos;

    /// <summary>
    /// The two-finger midpoint, angle and spread are snapshotted when the second finger lands, and
    /// the tilt, rotate and pinch dead zones are measured against them.
    /// </summary>
    private Vector2 doubleTouchStartAvgScreenPos;

    private float doubleTouchStartScreenAngle;

    private float doubleTouchStartScreenDist;

    /// <summary>
    /// False from the moment two fingers are down until the first single-finger release afterwards,
    /// or until no finger remains; that release is not reported as a click.
    /// </summary>
    private bool doubleTouchReleased = true;

    /// <summary>
    /// Whether the previous frame had exactly two touches, used to detect the frame a two-finger
    /// gesture begins.
    /// </summary>
    private bool previousDoubleTouch;

    /// <summary>
    /// Touch count of the previous frame; a change during a touch drag resets the drag anchors.
    /// </summary>
    private int previousTouchCount;

    private Vector3 singleTouchStartScreenPos;

    [SerializeField]
    private Camera cam;

    [SerializeField]
    private Transform camHolderTfm;

    [SerializeField]
    private Transform camSupportTfm;

    /// <summary>
    /// Box that the ground points under the screen-edge midpoints are kept inside; see
    /// GetMoveCorrection.
    /// </summary>
    [SerializeField]
    private BoxCollider camSupportBounds;

    [SerializeField]
    private bool canDrag;

    [SerializeField]
    private bool canRotate;

    [SerializeField]
    private bool canTilt;

    [SerializeField]
    private bool canZoom;

    [SerializeField]
    private bool debug;

    [SerializeField]
    private float maxCamDist;

    [SerializeField]
    private float maxCamOrthoSize;

    [SerializeField]
    private float maxTilt;

    [SerializeField]
    private float minCamDist;

    [SerializeField]
    private float minCamOrthoSize;

    [SerializeField]
    private float minTilt;

    [SerializeField]
    private float perspectiveCamZoomSpeed;

    /// <summary>
    /// The only collider hit by screen-to-world raycasts; positions that miss it yield no world
    /// point.
    /// </summary>
    [SerializeField]
    private Collider raycastCollider;

    [SerializeField]
    private Transform screenTopMarker;

    [SerializeField]
    private Transform screenBottomMarker;

    [SerializeField]
    private Transform screenLeftMarker;

    [SerializeField]
    private Transform screenRightMarker;

    /// <summary>
    /// World point under the cursor when the drag began; each frame's camera move is measured
    /// against it.
    /// </summary>
    private Vector3 dragStartMouseWorldPos;

    /// <summary>
    /// Set by CancelLeftClick and cleared at the end of the next LateUpdate, so a desktop release
    /// in that window is not a click.
    /// </summary>
    private bool ignoreLeftClickThisFrame;

    private bool leftClick;

    /// <summary>
    /// True when the press hit raycastCollider; drags start only from such presses.
    /// </summary>
    private bool worldTouchingLeftClick;

    private Vector3 previousMouseScreenPos;

    private bool rightClick;

    private Vector3 rotateStartCamSupportRotation;

    private float rotateStartScreenAngle;

    private Vector2 tiltStartAvgScreenPos;

    private Vector3 tiltStartCamSupportRotation;

    private float zoomStartCamDist;

    private float zoomStartCamOrthoSize;

    private float zoomStartScreenDist;

    [SerializeField]
    private string mouseWheelAxisName = "Mouse ScrollWheel";

    /// <summary>
    /// Dead zones are in screen pixels, except doubleTouchRotateMinAngleDelta, which is in degrees.
    /// </summary>
    [SerializeField]
    private float rightClickRotateMinScreenPosDelta = 10f;

    [SerializeField]
    private float rightClickTiltMinScreenPosDelta = 10f;

    [SerializeField]
    private float doubleTouchRotateMinAngleDelta = 10f;

    [SerializeField]
    private float doubleTouchTiltMinScreenDistDelta = 10f;

    [SerializeField]
    private float pinchZoomMinScreenDistDelta = 10f;

    [SerializeField]
    private float dragMinScreenPosDelta = 10f;

    [SerializeField]
    private float tiltSpeed = 1f;

    #endregion

    #region Constructors

    /// <summary>
    /// Instance is overwritten on every construction, so it returns the most recently constructed
    /// controller.
    /// </summary>
    public CameraController()
    {
        Instance = this;
    }

    #endregion

    #region Delegates and Events

    public delegate void OnMouseUpWithoutDragHandler();

    /// <summary>
    /// Raised on a left or single-touch release when no drag is in progress; on desktop the press
    /// must also not have been cancelled.
    /// </summary>
    public event OnMouseUpWithoutDragHandler OnMouseUpWithoutDrag;

    #endregion

    #region Public Properties

    public static CameraController Instance { get; private set; }

    public bool IsDragging { get; private set; }

    public bool IsRotating { get; private set; }

    public bool IsTilting { get; private set; }

    public bool IsZooming { get; private set; }

    /// <summary>
    /// Captured at the start of LateUpdate before input runs, so it tells whether a drag was active
    /// on the previous frame.
    /// </summary>
    public bool WasDraggingOnPreviousFrame { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Drops the current left press so it can neither drag nor become a click; the ignore flag also
    /// blocks a desktop release arriving in the same frame.
    /// </summary>
    public void CancelLeftClick()
    {
        this.leftClick = false;
        this.worldTouchingLeftClick = false;
        this.ignoreLeftClickThisFrame = true; //we pass to someone else info that the click has been stolen. Process it
    }

    public bool TryGetMouseWorldPosition(out Vector3 worldPos)
    {
        Vector3 currentMouseScreenPos = this.GetMainInputScreenPosition();
        return this.TryGetWorldPositionFromScreenPosition(currentMouseScreenPos, out worldPos);
    }

    /// <summary>
    /// Casts against raycastCollider only; on a miss it returns false with worldPos at zero.
    /// </summary>
    public bool TryGetWorldPositionFromScreenPosition(Vector3 screenPos, out Vector3 worldPos)
    {
        worldPos = Vector3.zero;
        var ray = this.cam.ScreenPointToRay(screenPos);
        RaycastHit hit;
        if (this.raycastCollider.Raycast(ray, out hit, float.MaxValue))
        {
            worldPos = hit.point;
            return true;
        }

        return false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handles one frame of mouse input in a fixed order: button state, then drag, then rotate and
    /// tilt, then wheel zoom.
    /// </summary>
    private void CheckDesktopInputs()
    {
        bool hasUIFocus = false;
        Vector3 currentMouseScreenPos = this.GetMainInputScreenPosition();

        //LEFT CLICK
        if (Input.GetMouseButtonDown(0) && !hasUIFocus)
        {
            this.leftClick = true;
            this.leftClickStartScreenPos = currentMouseScreenPos;
            Vector3 worldMousePos;
            this.worldTouchingLeftClick = this.TryGetMouseWorldPosition(out worldMousePos);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // The press counts as cancelled if CancelLeftClick cleared leftClick or set the ignore
            // flag.
            bool leftClickCancelled = !this.leftClick || this.ignoreLeftClickThisFrame;
            this.leftClick = false;
            this.worldTouchingLeftClick = false;
            // Release counts as a click only if the drag dead zone was never crossed and the
            // press was not cancelled.
            if (!this.IsDragging && !leftClickCancelled)
            {
                this.TriggerOnMouseUpWithoutDrag();
            }

            this.IsDragging = false;
        }

        //RIGHT CLICK
        if (Input.GetMouseButtonDown(1) && !hasUIFocus)
        {
            this.rightClick = true;
            this.rightClickStartScreenPos = currentMouseScreenPos;
        }
        else if (Input.GetMouseButtonUp(1))
        {
            this.rightClick = false;
            this.IsRotating = false;
            this.IsTilting = false;
        }

        //DRAG
        if (!this.IsTilting && !this.IsRotating && this.canDrag && this.leftClick && this.worldTouchingLeftClick)
        {
            // The enclosing check lets a drag run only for a left press that hit the collider, and
            // never during rotate or tilt. The dead zone is compared squared: with 10 pixels, a
            // move of 6 by 8 (distance 10) starts the drag.
            if (!this.IsDragging)
            {
                Vector3 worldPos;
                if (Vector3.SqrMagnitude(this.leftClickStartScreenPos - currentMouseScreenPos) >=
                    this.dragMinScreenPosDelta * this.dragMinScreenPosDelta && !hasUIFocus &&
                    this.TryGetMouseWorldPosition(out worldPos))
                {
                    if (this.debug)
                    {
                        Diagnostics.Log("Drag start");
                    }

                    this.dragStartMouseWorldPos = worldPos;
                    this.IsDragging = true;
                }
            }
            else
            {
                //while dragging
                Vector3 currentWorldMousePos;
                if (currentMouseScreenPos != this.previousMouseScreenPos &&
                    this.TryGetMouseWorldPosition(out currentWorldMousePos)) //get new world mouse pos
                {
                    // The support moves by the negative of the cursor's world offset from the
                    // grabbed point, so the ground appears to follow the cursor. The grabbed point
                    // stays fixed while dragging.
                    Vector3 moveDelta = currentWorldMousePos - this.dragStartMouseWorldPos;
                    this.MoveCamSupport(-moveDelta);
                }
            }
        }

        //ROTATE
        if (!this.IsDragging)
        {
            // Rotate and tilt both use the right button and can run together: horizontal travel
            // past its dead zone starts rotation, and vertical travel past its dead zone starts
            // tilt.
            if (this.canRotate && this.rightClick)
            {
                if (!this.IsRotating)
                {
                    //rotate not started yet
                    if (Mathf.Abs(currentMouseScreenPos.x - this.rightClickStartScreenPos.x) >=
                        this.rightClickRotateMinScreenPosDelta && !hasUIFocus)
                    {
                        if (this.debug)
                        {
                            Diagnostics.Log("Rotate start");
                        }

                        this.rightClickRotateStartMouseScreenPos = currentMouseScreenPos;
                        this.rotateStartCamSupportRotation = this.camSupportTfm.eulerAngles;
                        this.IsRotating = true;
                    }
                }
                else
                {
                    //while rotating
                    if (currentMouseScreenPos != this.previousMouseScreenPos)
                    {
                        // Yaw is the saved start yaw plus horizontal pixels times the speed; e.g.
                        // start 90, 50 pixels right and speed 0.5 give 115.
                        float newCamSupportRotationY = this.rotateStartCamSupportRotation.y;
                        newCamSupportRotationY +=
                            (currentMouseScreenPos.x - this.rightClickRotateStartMouseScreenPos.x) *
                            this.rightClickRotateSpeed;
                        this.camSupportTfm.eulerAngles = new Vector3(this.camSupportTfm.eulerAngles.x,
                            newCamSupportRotationY, this.camSupportTfm.eulerAngles.z);
                    }
                }
            }

            //TILT
            if (this.canTilt && this.rightClick)
            {
                if (!this.IsTilting)
                {
                    //tilt not started yet
                    if (Mathf.Abs(currentMouseScreenPos.y - this.rightClickStartScreenPos.y) >=
                        this.rightClickTiltMinScreenPosDelta && !hasUIFocus)
                    {
                        if (this.debug)
                        {
                            Diagnostics.Log("Tilt start");
                        }

                        this.rightClickTiltStartMouseScreenPos = currentMouseScreenPos;
                        this.tiltStartCamSupportRotation = this.camSupportTfm.eulerAngles;
                        this.IsTilting = true;
                    }
                }
                else
                {
                    //while tilting
                    if (currentMouseScreenPos != this.previousMouseScreenPos)
                    {
                        float newCamSupportRotationX = this.tiltStartCamSupportRotation.x;
                        newCamSupportRotationX +=
                            (currentMouseScreenPos.y - this.rightClickTiltStartMouseScreenPos.y) *
                            this.rightClickTiltSpeed;
                        //convert euler angle to negative value
                        newCamSupportRotationX %= 360f;
                        // Values above 180 after the modulo become negative so the clamp works on
                        // signed pitch; e.g. a start of 350 with -20 added gives 330, then -30,
                        // before clamping to minTilt..maxTilt.
                        if (newCamSupportRotationX > 180f)
                        {
                            newCamSupportRotationX -= 360f;
                        }

                        newCamSupportRotationX = Mathf.Clamp(newCamSupportRotationX, this.minTilt, this.maxTilt);
                        this.camSupportTfm.eulerAngles = new Vector3(newCamSupportRotationX,
                            this.camSupportTfm.eulerAngles.y, this.camSupportTfm.eulerAngles.z);
                    }
                }
            }
        }

        // Stored before zoom on every desktop frame; the drag, rotate and tilt branches compare
        // against it to skip frames where the cursor did not move.
        this.previousMouseScreenPos = currentMouseScreenPos;

        //ZOOM
        if (this.canZoom && !hasUIFocus)
        {
            float mouseWheelValue = Input.GetAxis(this.mouseWheelAxisName);
            if (mouseWheelValue != 0f)
            {
                // A positive wheel value grows the orthographic size or the holder's local Z, both
                // clamped; e.g. size 8, wheel 0.1 and speed 20 give 10 if the maximum allows.
                if (this.cam.orthographic)
                {
                    this.cam.orthographicSize =
                        Mathf.Clamp(this.cam.orthographicSize + (mouseWheelValue * this.mouseWheelZoomSpeed),
                            this.minCamOrthoSize, this.maxCamOrthoSize);
                }
                else
                {
                    float newCamDist = Mathf.Clamp(
                        this.camHolderTfm.localPosition.z + (mouseWheelValue * this.mouseWheelZoomSpeed), this.minCamDist,
                        this.maxCamDist);
                    this.camHolderTfm.localPosition =
                        new Vector3(this.camHolderTfm.localPosition.x, this.camHolderTfm.localPosition.y, newCamDist);
                }

                this.ConstrainCameraPosition();
            }
        }
    }

    /// <summary>
    /// Handles one frame of touch input: two-finger gestures first, then a single finger's press
    /// and release treated as the left button, then a drag that continues while any finger stays
    /// down.
    /// </summary>
    private void CheckTouchInputs()
    {
        bool hasUIFocus = false;
        bool doubleTouch = Input.touchCount == 2 && !hasUIFocus;
        Vector3 currentMouseScreenPos = this.GetMainInputScreenPosition();

        if (doubleTouch)
        {
            this.doubleTouchReleased = false;
            // On the frame two fingers land, all two-finger gestures reset so each is measured
            // from this pose.
            if (!this.previousDoubleTouch)
            {
                //just became double touch
                this.doubleTouchStartScreenDist = this.GetDoubleTouchScreenDistance();
                this.doubleTouchStartScreenAngle = this.GetDoubleTouchScreenAngle();
                this.doubleTouchStartAvgScreenPos = this.GetDoubleTouchAverageScreenPosition();
                this.previousDoubleTouch = true;
                this.IsZooming = false;
                this.IsRotating = false;
                this.IsTilting = false;
            }
            else
            {
                //double touch in progress
                //ZOOM
                if (!this.IsTilting) //we do not allow rotation and zoom when tilting
                {
                    // Zoom and rotate are skipped while tilting, and tilt is skipped while zooming
                    // or rotating, so a tilt never overlaps them.
                    if (this.canZoom)
                    {
                        float doubleTouchCurrentScreenDist = this.GetDoubleTouchScreenDistance();
                        if (!this.IsZooming)
                        {
                            //just started zooming
                            if (Mathf.Abs(doubleTouchCurrentScreenDist - this.doubleTouchStartScreenDist) >=
                                this.pinchZoomMinScreenDistDelta && !hasUIFocus)
                            {
                                this.IsZooming = true;
                                this.zoomStartScreenDist = doubleTouchCurrentScreenDist;
                                if (this.cam.orthographic)
                                {
                                    this.zoomStartCamOrthoSize = this.cam.orthographicSize;
                                }
                                else
                                {
                                    this.zoomStartCamDist = this.camHolderTfm.localPosition.z;
                                }
                            }
                        }
                        else
                        {
                            //already zooming
                            if (this.cam.orthographic)
                            {
                                // The size scales by the inverse spread ratio: start size 10,
                                // start spread 200 and current spread 400 give 5, so spreading the
                                // fingers zooms in, within the clamp.
                                this.cam.orthographicSize =
                                    Mathf.Clamp(
                                        this.zoomStartCamOrthoSize /
                                        (doubleTouchCurrentScreenDist / this.zoomStartScreenDist),
                                        this.minCamOrthoSize, this.maxCamOrthoSize);
                            }
                            else
                            {
                                // Perspective zoom shifts the holder's start Z linearly by the
                                // spread change times perspectiveCamZoomSpeed.
                                float newCamDist = Mathf.Clamp(
                                    this.zoomStartCamDist + (this.perspectiveCamZoomSpeed *
                                                             (doubleTouchCurrentScreenDist - this.zoomStartScreenDist)),
                                    this.minCamDist, this.maxCamDist);
                                this.camHolderTfm.localPosition = new Vector3(this.camHolderTfm.localPosition.x,
                                    this.camHolderTfm.localPosition.y, newCamDist);
                            }

                            this.ConstrainCameraPosition();
                        }
                    }

                    //ROTATE
                    if (this.canRotate)
                    {
                        // The angle is signed in (-180, 180], and DeltaAngle takes the shortest
                        // difference, so going from 170 to -170 counts as 20 degrees against the
                        // dead zone.
                        float doubleTouchCurrentScreenAngle = this.GetDoubleTouchScreenAngle();
                        if (!this.IsRotating)
                        {
                            //just started rotating
                            if (Mathf.Abs(Mathf.DeltaAngle(this.doubleTouchStartScreenAngle, doubleTouchCurrentScreenAngle)) >=
                                this.doubleTouchRotateMinAngleDelta && !hasUIFocus)
                            {
                                this.IsRotating = true;
                                this.rotateStartScreenAngle = doubleTouchCurrentScreenAngle;
                                this.rotateStartCamSupportRotation = this.camSupportTfm.eulerAngles;
                            }
                        }
                        else
                        {
                            //already rotating
                            float newCamSupportRotationY = this.rotateStartCamSupportRotation.y;
                            // Yaw follows the twist degree for degree from the yaw saved when
                            // rotation began.
                            newCamSupportRotationY += (doubleTouchCurrentScreenAngle - this.rotateStartScreenAngle);
                            this.camSupportTfm.eulerAngles = new Vector3(this.camSupportTfm.eulerAngles.x,
                                newCamSupportRotationY, this.camSupportTfm.eulerAngles.z);
                        }
                    }
                }

                //TILT
                if (this.canTilt && !this.IsZooming && !this.IsRotating)
                {
                    Vector2 doubleTouchCurrentAvgScreenPos = this.GetDoubleTouchAverageScreenPosition();
                    if (!this.IsTilting)
                    {
                        //just started tilting
                        if (Mathf.Abs(
                                doubleTouchCurrentAvgScreenPos.y - this.doubleTouchStartAvgScreenPos.y) >=
                            this.doubleTouchTiltMinScreenDistDelta && !hasUIFocus)
                        {
                            this.IsTilting = true;
                            this.tiltStartAvgScreenPos = this.GetDoubleTouchAverageScreenPosition();
                            this.tiltStartCamSupportRotation = this.camSupportTfm.eulerAngles;
                        }
                    }
                    else
                    {
                        //is already tilting
                        float newCamSupportRotationX = this.tiltStartCamSupportRotation.x;
                        // Pitch is the start pitch plus tiltSpeed times the midpoint's vertical
                        // travel since tilt began, then wrapped and clamped as on desktop.
                        newCamSupportRotationX +=
                            (this.tiltSpeed * (doubleTouchCurrentAvgScreenPos.y - this.tiltStartAvgScreenPos.y));
                        //convert euler angle to negative value
                        newCamSupportRotationX %= 360f;
                        if (newCamSupportRotationX > 180f)
                        {
                            newCamSupportRotationX -= 360f;
                        }

                        newCamSupportRotationX = Mathf.Clamp(newCamSupportRotationX, this.minTilt, this.maxTilt);
                        this.camSupportTfm.eulerAngles = new Vector3(newCamSupportRotationX,
                            this.camSupportTfm.eulerAngles.y, this.camSupportTfm.eulerAngles.z);
                    }
                }
            }
        }
        else
        {
            if (this.previousDoubleTouch)
            {
                //touch became single touch or ended
                this.previousDoubleTouch = false;
            }
        }

        // With no finger left, any drag ends and the double-touch state resets, so the next single
        // tap can count as a click.
        if (Input.touchCount < 1)
        {
            this.IsDragging = false;
            this.doubleTouchReleased = true;
        }

        //if only 1 touch -> this is considered to be a left click
        if (Input.touchCount == 1)
        {
            // One finger ends pinch zoom; its press and release are read through mouse button 0,
            // which Unity simulates from touch by default.
            this.IsZooming = false;
            if (Input.GetMouseButtonDown(0) && !hasUIFocus)
            {
                this.leftClick = true;
                this.singleTouchStartScreenPos = currentMouseScreenPos;
                Vector3 worldMousePos;
                this.worldTouchingLeftClick = this.TryGetMouseWorldPosition(out worldMousePos);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                this.leftClick = false;
                this.worldTouchingLeftClick = false;
                if (!this.doubleTouchReleased) //was double touch in progress and was just released
                {
                    this.doubleTouchReleased = true;
                }
                else if (!this.IsDragging)
                {
                    this.TriggerOnMouseUpWithoutDrag();
                }
            }
        }

        //DRAG
        if (this.canDrag && Input.touchCount >= 1 && this.worldTouchingLeftClick)
        {
            // A touch drag needs a finger down and a press that hit the collider, with the same
            // squared dead zone as the desktop drag.
            if (!this.IsDragging)
            {
                Vector3 worldPos;
                if (Vector3.SqrMagnitude(this.singleTouchStartScreenPos - currentMouseScreenPos) >=
                    this.dragMinScreenPosDelta * this.dragMinScreenPosDelta && !hasUIFocus &&
                    this.TryGetMouseWorldPosition(out worldPos))
                {
                    this.dragStartMouseWorldPos = worldPos;
                    this.IsDragging = true;
                }
            }
            else
            {
                //while dragging
                Vector3 currentWorldMousePos;

                // When a finger is added or lifted, touch 0 may be a different finger, so both
                // anchors are reset to the current position to avoid a jump.
                if (Input.touchCount != this.previousTouchCount)
                {
                    this.singleTouchStartScreenPos = currentMouseScreenPos;
                    if (this.TryGetMouseWorldPosition(out currentWorldMousePos))
                    {
                        this.dragStartMouseWorldPos = currentWorldMousePos;
                    }
                }

                if (currentMouseScreenPos != this.previousMouseScreenPos &&
                    this.TryGetMouseWorldPosition(out currentWorldMousePos)) //get new world mouse pos
                {
                    Vector3 moveDelta = currentWorldMousePos - this.dragStartMouseWorldPos;
                    this.MoveCamSupport(-moveDelta);
                }

                // Unlike on desktop, the previous position is updated here only while dragging.
                this.previousMouseScreenPos = currentMouseScreenPos;
            }
        }

        this.previousTouchCount = Input.touchCount;
    }

    /// <summary>
    /// Midpoint of the first two touches; callers need at least two touches.
    /// </summary>
    private Vector2 GetDoubleTouchAverageScreenPosition()
    {
        Vector2 touch0Pos = this.GetTouchScreenPosition(0);
        Vector2 touch1Pos = this.GetTouchScreenPosition(1);
        Vector2 avgScreenPos = (touch0Pos + touch1Pos) / 2f;
        return avgScreenPos;
    }

    /// <summary>
    /// Signed angle in degrees of the line from touch 0 to touch 1 against screen right, positive
    /// when touch 1 is higher; touch 1 straight below gives -90, and coincident touches give 0.
    /// </summary>
    private float GetDoubleTouchScreenAngle()
    {
        Vector2 touch0Pos = this.GetTouchScreenPosition(0);
        Vector2 touch1Pos = this.GetTouchScreenPosition(1);

        float delta = 0f;
        if (touch1Pos != touch0Pos)
        {
            delta = Vector2.Angle(Vector2.right, touch1Pos - touch0Pos);
            if (touch1Pos.y < touch0Pos.y)
            {
                delta *= -1f;
            }
        }

        return delta;
    }

    /// <summary>
    /// Pixel spread between the first two touches, the basis of pinch zoom.
    /// </summary>
    private float GetDoubleTouchScreenDistance()
    {
        Vector2 touch0Pos = this.GetTouchScreenPosition(0);
        Vector2 touch1Pos = this.GetTouchScreenPosition(1);
        float dist = Vector2.Distance(touch0Pos, touch1Pos);
        return dist;
    }

    /// <summary>
    ///     Returns the position of a touch
    /// </summary>
    private Vector2 GetTouchScreenPosition(int touchIndex)
    {
        Vector2 touchPos = Vector2.zero;
        touchPos = Input.GetTouch(touchIndex).position;

        return touchPos;
    }

    /// <summary>
    /// Uses touch 0 whenever a finger is down, otherwise the mouse, with z set to 0 for touches.
    /// </summary>
    private Vector3 GetMainInputScreenPosition()
    {
        if (Input.touchCount >= 1)
        {
            Vector2 touchPosition = Input.GetTouch(0).position;
            return new Vector3(touchPosition.x, touchPosition.y, 0);
        }

        return Input.mousePosition;
    }

    /// <summary>
    /// Runs after all Update calls, so a CancelLeftClick made during Update is seen here before the
    /// flag is cleared at the end.
    /// </summary>
    private void LateUpdate()
    {
        this.WasDraggingOnPreviousFrame = this.IsDragging;

        if (UnityEngine.Application.isMobilePlatform)
        {
            this.CheckTouchInputs();
        }
        else
        {
            this.CheckDesktopInputs();
        }

        if (this.ignoreLeftClickThisFrame)
        {
            this.ignoreLeftClickThisFrame = false; //one frame has passed. Release
        }
    }

    private void TriggerOnMouseUpWithoutDrag()
    {
        if (this.OnMouseUpWithoutDrag != null)
        {
            this.OnMouseUpWithoutDrag();
        }
    }

    /// <summary>
    /// Moves the support in world space, then immediately pulls it back inside the bounds.
    /// </summary>
    private void MoveCamSupport(Vector3 delta)
    {
        this.camSupportTfm.position = this.camSupportTfm.position + delta;
        this.ConstrainCameraPosition();
    }

    /// <summary>
    /// Raycasts the bottom and top screen midpoints and applies their summed correction, then casts
    /// the left and right midpoints from the moved rig. Rays that miss the collider add nothing,
    /// and the four markers are placed at the hit points.
    /// </summary>
    private void ConstrainCameraPosition()
    {
        Vector3 screenEdgeWorldPos;
        Vector3 correction = Vector3.zero;

        //vertical screen edges
        if (this.TryGetWorldPositionFromScreenPosition(new Vector3(this.cam.pixelWidth / 2f, 0f, 0f), out screenEdgeWorldPos))
        {
            this.screenBottomMarker.position = screenEdgeWorldPos;
            correction += this.GetMoveCorrection(screenEdgeWorldPos);
        }

        if (this.TryGetWorldPositionFromScreenPosition(new Vector3(this.cam.pixelWidth / 2f, this.cam.pixelHeight, 0f), out screenEdgeWorldPos))
        {
            this.screenTopMarker.position = screenEdgeWorldPos;
            correction += this.GetMoveCorrection(screenEdgeWorldPos);
        }

        this.camSupportTfm.position += correction;

        //horizontal screen edges
        correction = Vector3.zero;
        if (this.TryGetWorldPositionFromScreenPosition(new Vector3(0f, this.cam.pixelHeight / 2f, 0f), out screenEdgeWorldPos))
        {
            this.screenLeftMarker.position = screenEdgeWorldPos;
            correction += this.GetMoveCorrection(screenEdgeWorldPos);
        }

        if (this.TryGetWorldPositionFromScreenPosition(new Vector3(this.cam.pixelWidth, this.cam.pixelHeight / 2f, 0f), out screenEdgeWorldPos))
        {
            this.screenRightMarker.position = screenEdgeWorldPos;
            correction += this.GetMoveCorrection(screenEdgeWorldPos);
        }

        this.camSupportTfm.position += correction;
    }

    /// <summary>
    /// Zero inside the box, otherwise the offset to the nearest box point; e.g. x = 12 against a
    /// box ending at x = 10 gives -2 along x.
    /// </summary>
    private Vector3 GetMoveCorrection(Vector3 position)
    {
        Vector3 correction = Vector3.zero;
        if (!this.camSupportBounds.bounds.Contains(position))
        {
            correction = this.camSupportBounds.bounds.ClosestPoint(position) - position;
        }

        return correction;
    }

    #endregion
}

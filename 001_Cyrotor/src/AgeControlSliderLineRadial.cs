using UnityEngine;

/// <summary>
/// An extension of the AgeObject class for a continuous overview radial slider control. An AgeControlSlider_LineRadial GameObject displays a movable handle in a continuous slider
/// composed of a visual element that insulates the handle along the same path. It also provides
/// callback on mouse down/up and drag actions.
/// </summary>
[ExecuteInEditMode]
public class AgeControlSliderLineRadial : AgeControl
{
    /// <summary>
    /// Gets a value indicating whether [hovered].
    /// </summary>
    public bool Hovered { get; private set; }

    /// <summary>
    /// The min angle that the line slider should respond to mouse down events (in degrees from 0 to 360). Can wrap around 360 degrees. For example, min angle of 315 and a max angle of 45 degrees spans the full top half of the circle.
    /// </summary>
    [SerializeField]
    private float privateMinAngle = 45;

    /// <summary>
    /// Gets or sets the min angle.
    /// </summary>
    public float MinAngle
    {
        get
        {
            return this.privateMinAngle;
        }

        set
        {
            if (this.privateMinAngle != value)
            {
                this.privateMinAngle = value;
            }
        }
    }

    /// <summary>
    /// The max angle that the line slider should respond to mouse down events (in degrees from 0 to 360). Can wrap around 360 degrees. For example, min angle of 315 and a max angle of 45 degrees spans the full top half of the circle.
    /// </summary>
    [SerializeField]
    private float privateMaxAngle = 55;

    /// <summary>
    /// Gets or sets the max angle.
    /// </summary>
    public float MaxAngle
    {
        get
        {
            return this.privateMaxAngle;
        }

        set
        {
            if (this.privateMaxAngle != value)
            {
                this.privateMaxAngle = value;
            }
        }
    }

    /// <summary>
    /// The maximum percent radius that should respond to mouse down events (0 - 1). This, along with min radius forms a ring where the line slider can respond to mouse down events.
    /// </summary>
    [SerializeField]
    private float privateMaxRadius = 1;

    /// <summary>
    /// Gets or sets the max radius.
    /// </summary>
    public float MaxRadius
    {
        get
        {
            return this.privateMaxRadius;
        }

        set
        {
            if (this.privateMaxRadius != value)
            {
                this.privateMaxRadius = value;
            }
        }
    }

    /// <summary>
    /// The minimum percent radius that should respond to mouse down events (0 - 1). This, along with max radius forms a ring where the line slider can respond to mouse down events.
    /// </summary>
    [SerializeField]
    private float privateMinRadius = 0;

    /// <summary>
    /// Gets or sets the min radius.
    /// </summary>
    public float MinRadius
    {
        get
        {
            return this.privateMinRadius;
        }

        set
        {
            if (this.privateMinRadius != value)
            {
                this.privateMinRadius = value;
            }
        }
    }
    #region IgeInteraction Members

    /// <summary>
    /// IsInside-like function which also considers the data related to the radial control.
    /// </summary>
    /// <param name="localCursorPos">Cursor position to test, in the GameObject's local space.</param>
    /// <returns>true if localCursorPos is included into the GameObject, false otherwise.</returns>
    public override bool Contains(Vector2 localCursorPos)
    {
        if (base.Contains(localCursorPos))
        {
            // The cursor is made relative to the control's centre and divided by the half-size, so
            // the ellipse inscribed in the rect maps to radius 1.
            localCursorPos.x -= this.AgeTransform.X + (0.5f * this.AgeTransform.Width);
            localCursorPos.y -= this.AgeTransform.Y + (0.5f * this.AgeTransform.Height);
            localCursorPos.x /= (this.AgeTransform.Width * 0.5f);
            localCursorPos.y /= (this.AgeTransform.Height * 0.5f);

            float pointRadius = Mathf.Sqrt(localCursorPos.x * localCursorPos.x + localCursorPos.y * localCursorPos.y);
            // Points in the rect corners beyond radius 1 are rejected even when MaxRadius is
            // larger than 1.
            if (pointRadius >= this.MinRadius && pointRadius <= this.MaxRadius && pointRadius <= 1)
            {
                // Acos gives an angle in [0, 180] measured from the negative y axis. It is negated
                // on the negative x side, so the range becomes [-180, 180].
                float angle = Mathf.Acos(-localCursorPos.y / pointRadius);
                if (localCursorPos.x < 0)
                {
                    angle = -angle;
                }

                angle *= Mathf.Rad2Deg;

                if (this.IsInAngleRange(angle))
                {
                    return true;
                }

                // Negative angles are retried shifted into [0, 360], so a limit range above 180
                // still matches points on the negative x side.
                if (angle < 0)
                {
                    angle += 360;
                    if (this.IsInAngleRange(angle))
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Tests an angle (in degrees) against the min and max angles, wrapping through zero when min is larger than max.
    /// </summary>
    /// <param name="angle">Angle to test, in degrees.</param>
    /// <returns>true if the angle lies within the range, false otherwise.</returns>
    private bool IsInAngleRange(float angle)
    {
        if (this.MinAngle > this.MaxAngle)
        {
            if (angle < 0)
            {
                angle += 360;
            }

            return angle >= this.MinAngle || angle <= this.MaxAngle;
        }

        return angle >= this.MinAngle && angle <= this.MaxAngle;
    }

    /// <summary>
    /// Called when the mouse pointer enters the Collider of this GameObject.
    /// </summary>
    /// <param name="cursor">Mouse position in screen space (as in <see cref="Input.mousePosition"/>).</param>
    public override void MouseEnter(Vector2 cursor)
    {
        if (!this.Hovered)
        {
            this.Hovered = true;
        }

        base.MouseEnter(cursor);
    }

    /// <summary>
    /// Called when the mouse pointer leaves the Collider of this GameObject.
    /// </summary>
    /// <param name="cursor">Mouse position in screen space (as in <see cref="Input.mousePosition"/>).</param>
    public override void MouseLeave(Vector2 cursor)
    {
        if (this.Hovered)
        {
            this.Hovered = false;
        }

        base.MouseLeave(cursor);
    }

    /// <summary>
    /// Called when the node is clicked.
    /// </summary>
    /// <param name="mouseEventData">The mouse event data.</param>
    public override void MouseDown(AgeMouseEventData mouseEventData)
    {
        // Only process this if we are the top most item being hovered over. This isn't dependent on the object
        // in focus because we may not take focus for any number of reasons (media not loaded, etc...) but we still
        // dont' want to select another object if we are the top most item
        if (mouseEventData.MouseButtonIndex == 0 && this.Hovered)
        {
            Vector2 cursor = mouseEventData.Cursor;
            // The cursor in the event is global, so the global rect is used here where Contains
            // uses local coordinates.
            Rect rect = this.AgeTransform.GetGlobalPosition();

            cursor.x -= rect.x + (0.5f * this.AgeTransform.Width);
            cursor.y -= rect.y + (0.5f * this.AgeTransform.Height);
            cursor.x /= (this.AgeTransform.Width * 0.5f);
            cursor.y /= (this.AgeTransform.Height * 0.5f);

            float pointRadius = Mathf.Sqrt(cursor.x * cursor.x + cursor.y * cursor.y);
            if (pointRadius >= this.MinRadius && pointRadius <= this.MaxRadius && pointRadius <= 1)
            {
                // ClickedRadius is stored before the message is sent so the receiver can read it
                // from the sender object.
                this.ClickedRadius = pointRadius;
                if (this.OnLineClickObject && !string.IsNullOrEmpty(this.OnLineClickMethod))
                {
                    this.OnLineClickObject.SendMessage(this.OnLineClickMethod, this.gameObject, SendMessageOptions.RequireReceiver);
                }
            }
        }
    }

    #endregion
    /// <summary>
    /// The min radius from the center where the object responded to a mouse click.
    /// </summary>
    [SerializeField]
    private float clickedRadius;

    /// <summary>
    /// Gets or sets the clicked radius.
    /// </summary>
    public float ClickedRadius
    {
        get
        {
            return this.clickedRadius;
        }

        set
        {
            if (this.clickedRadius != value)
            {
                this.clickedRadius = value;
            }
        }
    }

    /// <summary>
    /// Object receiving the object.
    /// </summary>
    public GameObject OnLineClickObject;

    /// <summary>
    /// The method called.
    /// </summary>
    public string OnLineClickMethod = string.Empty;

    /// <summary>
    /// Additional data that can be passed in the OnLineClick function (1.03.6 version).
    /// </summary>
    public string OnLineClickData = string.Empty;

    /// <summary>
    /// Line click callback data object.
    /// </summary>
    public System.Object OnLineClickDataObject;
}

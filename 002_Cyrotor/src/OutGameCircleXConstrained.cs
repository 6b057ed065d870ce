/*
 * Keeps an element on the right half of a circle's edge. When its vertical position changes, it
 * solves for the matching horizontal position on the bound OutGameCircle and passes the
 * notification on to its children.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class OutGameCircleXConstrained : Cyrotor.Unity.Framework.Behaviour
{
    #region Unity Serialized Fields

    public bool CenteredX = true;
    public bool CenteredY = true;

    private AgeTransform ageTransform;

    #endregion Unity Serialized Fields

    #region Properties

    /// <summary>
    /// Gets or sets the circle.
    /// </summary>
    /// <value>
    /// The circle.
    /// </value>
    public OutGameCircle Circle { get; set; }

    #endregion

    #region UnityEngine Methods

    protected override void Awake()
    {
        base.Awake();
        ageTransform = GetComponent<AgeTransform>();
        Gui.AssertNotNull(ageTransform);
    }

    /// <summary>
    /// Received through SendMessage when Y changes. y is the distance from the circle center to the
    /// element's center or y position, divided by the radius; values outside -1..1 leave the
    /// element untouched. Since cos(asin(y)) is the square root of 1 − y², y = 0.6 with radius 100
    /// places it 80 right of the center. offsetX turns the global result back into the local
    /// coordinate.
    /// </summary>
    private void OnPositionYModified()
    {
        if (Circle == null)
        {
            Gui.LogWarning("The OutGameCircleXConstrained of {0} is not bound to a OutGameCircle", name);
            return;
        }
        float centerX = Circle.GetCenterX();
        float centerY = Circle.GetCenterY();
        float radius = Circle.GetRadius();
        Rect globalPosition = ageTransform.GetGlobalPosition();
        float y = (CenteredY) ? ((centerY - globalPosition.center.y) / radius) : ((centerY - globalPosition.y) / radius);
        if (y < -1f || y > 1f)
        {
            return;
        }
        float x = Mathf.Asin(y);
        float offsetX = globalPosition.x - ageTransform.X;
        if (CenteredX)
        {
            ageTransform.CenterX = Mathf.Cos(x) * radius + centerX - offsetX;
        }
        else
        {
            ageTransform.X = Mathf.Cos(x) * radius + centerX - offsetX;
        }
        
        // Children get the same message so nested elements can follow; children without a receiver
        // are ignored.
        for (int i = 0; i < ageTransform.Children.Count; i++)
        {
            ageTransform.Children[i].gameObject.SendMessage("OnPositionYModified", SendMessageOptions.DontRequireReceiver);
        }
    }

    #endregion UnityEngine Methods
}

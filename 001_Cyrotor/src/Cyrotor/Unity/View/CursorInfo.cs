/*
 * Holds the state of one mouse button's press: the button, the position and highlighted targets
 * captured at press, and whether a drag followed.
 */
using System.Collections.Generic;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

namespace Cyrotor.Unity.View
{
    public struct CursorInfo
    {
        public bool HasDrag;
        public List<CursorTarget> HighlightedTargetsOnDown;
        public MouseButton MouseButton;
        public Vector2 MousePositionOnDown;

        public CursorInfo(MouseButton mouseButton)
        {
            this.HasDrag = false;
            // Because this is a struct, every copy of a value shares this one list.
            this.HighlightedTargetsOnDown = new List<CursorTarget>();
            this.MouseButton = mouseButton;
            this.MousePositionOnDown = new Vector2();
        }
    }
}

/*
 * Converts a world position to a GUI point by flipping y against the screen height, since screen
 * space starts bottom-left; depth is dropped.
 */
#region StdUsing
using U = UnityEngine;
using Cyrotor.Extensions;
#endregion

namespace Cyrotor.Extensions
{
    public static class CameraExtensions
    {
        #region Public Methods
        public static U.Vector2 WorldToGuiPoint(this U.Camera camera, U.Vector3 position)
        {
            var ret = camera.WorldToScreenPoint(position);
            return new U.Vector2(ret.x, U.Screen.height - ret.y);
        }
        #endregion Public Methods
    }
}

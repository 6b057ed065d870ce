/*
 * Names the platform sub-directory; the method shown always returns an empty string.
 */
namespace Cyrotor.Wwise
{
    using UnityEngine;

    public static class PathHelpers
    {
        public static string GetPlatformSubDirectory()
        {
            string str = "Undefined platform sub-folder";
            str = string.Empty;
            return str;
        }
    }
}

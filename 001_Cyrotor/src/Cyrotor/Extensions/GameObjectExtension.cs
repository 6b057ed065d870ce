/*
 * Helpers over a transform hierarchy: a depth-first name search, layer assignment over a whole
 * subtree, and building a slash-separated path. The SendMessageNullable family calls named
 * non-public instance methods on every component of one GameObject by reflection, and uses GetPath
 * to name the object when it meets a null component.
 */
#region StdUsing
using U = UnityEngine;
using Cyrotor.Extensions;
#endregion

namespace Cyrotor.Extensions
{
    public static class GameObjectExtension
    {
        #region Public Methods
        /// <summary>
        /// Pre-order depth-first search: the instance itself is tested first, then each child
        /// subtree in index order, so the first match found is returned. Returns null when nothing
        /// in the subtree has that exact name.
        /// </summary>
        public static U.Transform Search(this U.Transform instance, string name)
        {
            if (instance.name == name) return instance;
            for (int i = 0; i < instance.childCount; i++)
            {
                var child = Search(instance.GetChild(i), name);
                if (child != null) return child;
            }
            return null;
        }
        public static void SetLayerRecursively(this U.GameObject instance, int layer)
        {
            // Passing true includes inactive descendants, and the instance's own transform is part
            // of the array, so the root gets the layer as well.
            var transforms = instance.GetComponentsInChildren<U.Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i].gameObject.layer = layer;
            }
        }
        public static void SetLayerRecursively(this U.GameObject instance, string layerName)
        {
            // NameToLayer returns -1 for an unknown name, so an unknown layer name leaves every
            // layer unchanged without any error.
            int layer = U.LayerMask.NameToLayer(layerName);
            if (0 <= layer) SetLayerRecursively(instance, layer);
        }
        // GameObject path from full path: "/GameObjectFullPath/GameObjectFullPath/GameObject"
        // startAfter allow to be called from any place in the hiearchy
        public static string GetPath(this U.GameObject instance, string startAfter = "")
        {
            // Recursion stops at the first ancestor named startAfter and contributes nothing. For
            // Root/A/B, B.GetPath("Root") gives "/A/B"; with no matching ancestor it climbs to the
            // scene root and gives "/Root/A/B". If the instance itself has that name the result is
            // empty.
            if (instance.name == startAfter) return string.Empty;
            if (instance.transform.parent == null) return "/" + instance.name;
            return GetPath(instance.transform.parent.gameObject, startAfter) + "/" + instance.name;
        }
        /// <summary>
        /// Each component gets at most one call: the first non-public instance method with this
        /// name and exactly one parameter of type T. Parameter types must equal T exactly, so a
        /// method taking a base class or interface of T is not matched, and public methods are not
        /// searched. The argument is passed as is, null included. Exceptions thrown by the target
        /// arrive wrapped by Invoke.
        /// </summary>
        public static void SendMessageNullable<T>(this U.GameObject instance, string methodName/* name, arg1, arg2, ...*/, T methodParameter)
        {
            var components = instance.GetComponents<U.Component>();
            for (int i = 0; i < components.Length; i++)
            {
                var select = components[i];
                // A component entry that compares equal to null is logged and skipped, so the
                // remaining components still receive the call.
                if (select == null)
                {
                    Diagnostics.LogError("Found a null component in GameObject '{0}'", instance.GetPath());
                    continue;
                }
                var type = select.GetType();
                var methods = type.GetMethods(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic);
                for (int m = 0; m < methods.Length; m++)
                {
                    if (methods[m].Name != methodName)
                        continue;
                    var parameters = methods[m].GetParameters();
                    if (parameters.Length != 1 || parameters[0].ParameterType != typeof(T))
                        continue;
                    methods[m].Invoke(select, new object[] { methodParameter });
                    // Stops after the first matching overload on this component; the outer loop
                    // still visits the other components.
                    break;
                }
            }
        }
        /// <summary>
        /// Same dispatch with two parameters whose types must equal T and U exactly. The type
        /// parameter U hides the UnityEngine alias inside this method, which is why UnityEngine
        /// types are spelled out in full.
        /// </summary>
        public static void SendMessageNullable<T, U>(this UnityEngine.GameObject instance, string methodName/* name, arg1, arg2, ...*/, T firstMethodParameter, U secondMethodParameter)
        {
            var components = instance.GetComponents<UnityEngine.Component>();
            for (int i = 0; i < components.Length; i++)
            {
                var select = components[i];
                if (select == null)
                {
                    Diagnostics.LogError("Found a null component in GameObject '{0}'", instance.GetPath());
                    continue;
                }
                var type = select.GetType();
                var methods = type.GetMethods(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic);
                for (int m = 0; m < methods.Length; m++)
                {
                    if (methods[m].Name != methodName)
                        continue;
                    var parameters = methods[m].GetParameters();
                    if (parameters.Length != 2 || parameters[0].ParameterType != typeof(T) || parameters[1].ParameterType != typeof(U))
                        continue;
                    methods[m].Invoke(select, new object[] { firstMethodParameter, secondMethodParameter });
                    break;
                }
            }
        }
        /// <summary>
        /// Same dispatch with three exact-type parameters T, U and V; UnityEngine is spelled out
        /// because U here is a type parameter.
        /// </summary>
        public static void SendMessageNullable<T, U, V>(this UnityEngine.GameObject instance, string methodName/* name, arg1, arg2, ...*/, T firstMethodParameter, U secondMethodParameter, V thirdMethodParameter)
        {
            var components = instance.GetComponents<UnityEngine.Component>();
            for (int i = 0; i < components.Length; i++)
            {
                var select = components[i];
                if (select == null)
                {
                    Diagnostics.LogError("Found a null component in GameObject '{0}'", instance.GetPath());
                    continue;
                }
                var type = select.GetType();
                var methods = type.GetMethods(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic);
                for (int m = 0; m < methods.Length; m++)
                {
                    if (methods[m].Name != methodName)
                        continue;
                    var parameters = methods[m].GetParameters();
                    if (parameters.Length != 3 || parameters[0].ParameterType != typeof(T) || parameters[1].ParameterType != typeof(U) || parameters[2].ParameterType != typeof(V))
                        continue;
                    methods[m].Invoke(select, new object[] { firstMethodParameter, secondMethodParameter, thirdMethodParameter });
                    break;
                }
            }
        }
        #endregion Public Methods
    }
}

/*
 * Reports whether a type can be built without arguments: value types always qualify, and other
 * types need a parameterless instance constructor, public only, or also non-public when nonPublic
 * is true.
 */
namespace Cyrotor
{
    using System;
    using System.Reflection;

    public static class TypeExtensions
    {
        public static bool HasDefaultConstructor(this Type type, bool nonPublic = false)
        {
            return type.IsValueType || type.GetConstructor(nonPublic ? BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public : BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null) != null;
        }
    }
}

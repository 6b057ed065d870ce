/*
 * Mutable two-field holder that serializes both values as attributes and writes no child elements.
 */
using Cyrotor.Serialization;
using System.Collections.Generic;

namespace Cyrotor.Collections
{
    public class Pair<T, U> : ISerializable
    {
        public Pair()
        {
            this.First = default(T);
            this.Second = default(U);
        }

        public Pair(T first, U second)
        {
            this.First = first;
            this.Second = second;
        }

        /// <summary>
        /// Copies the field values; when T or U are reference types, both pairs refer to the same
        /// objects.
        /// </summary>
        public Pair(Pair<T, U> other)
        {
            this.First = other.First;
            this.Second = other.Second;
        }

        public T First;
        public U Second;
        
        /// <summary>
        /// Clears result before filling it, so its earlier contents are lost; the new items follow
        /// the order of original.
        /// </summary>
        public static void FromKeyValuePairList(List<KeyValuePair<T, U>> original, List<Pair<T, U>> result)
        {
            result.Clear();
            for (int i = 0; i < original.Count; ++i)
            {
                KeyValuePair<T, U> item = original[i];
                result.Add(new Pair<T, U>(item.Key, item.Value));
            }
        }


        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            // Each call passes the current value under the key "First" or "Second" and stores
            // whatever the serializer returns back into the field.
            this.First = serializer.SerializeAttribute<T>("First", this.First);
            this.Second = serializer.SerializeAttribute<U>("Second", this.Second);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            return;
        }
    }
}

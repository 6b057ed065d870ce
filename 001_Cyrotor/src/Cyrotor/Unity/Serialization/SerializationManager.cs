/*
 * Hands out XmlSerializer instances and caches them, so each one is built only once. Serializers
 * for a plain type and those built with extra types are kept in separate caches. BindServices
 * registers this manager as the ISerializationService once the base binding has finished.
 */
namespace Cyrotor.Unity.Serialization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;

    public class SerializationManager : Manager, ISerializationService
    {
        private Dictionary<System.Type, XmlSerializer> cache = new Dictionary<System.Type, XmlSerializer>();
        private Dictionary<System.Type, XmlSerializer> cacheWithExtraTypes = new Dictionary<System.Type, XmlSerializer>();

        public override IEnumerator BindServices()
        {
            // The base coroutine is yielded first, so the service is registered only after the
            // base binding finishes.
            yield return base.BindServices();
            Services.AddService<ISerializationService>(this);
        }

        public XmlSerializer GetXmlSerializer<T>()
        {
            return this.GetXmlSerializerForType(typeof(T));
        }

        public XmlSerializer GetXmlSerializer<T>(Type[] extraTypes)
        {
            return this.GetXmlSerializerForType(typeof(T), extraTypes);
        }

        public XmlSerializer GetXmlSerializerForType(System.Type type)
        {
            XmlSerializer value = null;
            // A serializer is built once per type and reused for every later request.
            if (!this.cache.TryGetValue(type, out value))
            {
                value = new XmlSerializer(type);
                this.cache.Add(type, value);
            }

            return value;
        }

        public XmlSerializer GetXmlSerializerForType(Type type, Type[] extraTypes)
        {
            // With no extra types the plain cache is used, so null and an empty array behave the
            // same way.
            if (extraTypes == null || extraTypes.Length == 0)
            {
                return this.GetXmlSerializerForType(type);
            }

            XmlSerializer value = null;
            if (!this.cacheWithExtraTypes.TryGetValue(type, out value))
            {
                value = new XmlSerializer(type, extraTypes);
                this.cacheWithExtraTypes.Add(type, value);
            }

            return value;
        }
    }
}

/*
 * A static registry of graphics services keyed first by renderer context index and then by service
 * type. The registry is an array of ten dictionaries, and a context's dictionary is created the
 * first time a service is added to it. GetService looks up the requested type T, not the
 * instance's runtime type, and returns null for an empty context or a missing entry. AddService
 * throws on a duplicate type within a context, as Dictionary.Add does. Of the two RemoveService
 * overloads, one removes only when the registered instance is the same object as the one given.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
    public static class Services
    {
        #region Fields

        /// <summary>
        /// Used only when the array is rebuilt; it must agree with the size in the initializer
        /// below.
        /// </summary>
        static int maxRendererContextSize = 10;
        static Dictionary<Type, IGraphicsService>[] serviceDicoArray = new Dictionary<System.Type, IGraphicsService>[10];

        #endregion

        #region Methods

        public static T GetService<T>(int rendererContext = 0) where T : class, IGraphicsService
        {
            if (Services.serviceDicoArray == null)
            {
                // Could be removed since serviceDicoArray is now a systematic initialized variable.
                Services.serviceDicoArray = new Dictionary<System.Type, IGraphicsService>[maxRendererContextSize];
            }
            // rendererContext must be within 0-9; any other value throws IndexOutOfRangeException
            // from the array access.
            Dictionary<Type, IGraphicsService> serviceDico = Services.serviceDicoArray[rendererContext];

            if (serviceDico == null)
            {
                return null;
            }

            IGraphicsService graphicsService;
            if (serviceDico.TryGetValue(typeof(T), out graphicsService))
            {
                return graphicsService as T;
            }

            return null;
        }

        public static void AddService<T>(int rendererContext, T service)
            where T : class, IGraphicsService
        {
            
            // service.GetType() throws on a null service before anything is stored.
            Diagnostics.Log("Binding service [{0}] with context [{1}] with an instance of type [{2}]", typeof(T).ToString(), RendererContext.ToString(rendererContext), service.GetType().ToString());

            if (Services.serviceDicoArray == null)
            {
                Services.serviceDicoArray = new Dictionary<System.Type, IGraphicsService>[maxRendererContextSize];
            }
            Dictionary<Type, IGraphicsService> serviceDico = Services.serviceDicoArray[rendererContext];

            if (serviceDico == null)
            {
                serviceDico = new Dictionary<Type, IGraphicsService>();
                Services.serviceDicoArray[rendererContext] = serviceDico;
            }

            // Dictionary.Add throws ArgumentException if a service of type T is already bound in
            // this context, so the old one must be removed first to replace it.
            serviceDico.Add(typeof(T), service);
        }

        public static void RemoveService<T>(int rendererContext, IGraphicsService service)
            where T : class, IGraphicsService
        {
            Diagnostics.Log("Unbinding service [{0}] with context [{1}]", typeof(T).ToString(), RendererContext.ToString(rendererContext));

            // Reference comparison: nothing is removed when a different instance is bound, or when
            // none is bound and service is not null.
            T existingService = Services.GetService<T>(rendererContext);
            if (existingService != service)
            {
                return;
            }

            if (Services.serviceDicoArray == null)
            {
                Services.serviceDicoArray = new Dictionary<System.Type, IGraphicsService>[Services.maxRendererContextSize];
            }
            Dictionary<Type, IGraphicsService> serviceDico = Services.serviceDicoArray[rendererContext];

            if (serviceDico == null)
            {
                return;
            }

            serviceDico.Remove(typeof(T));
        }

        /// <summary>
        /// Removes whatever instance is bound for T. A missing entry or an empty context is a
        /// no-op.
        /// </summary>
        public static void RemoveService<T>(int rendererContext) where T : class, IGraphicsService
        {
            Diagnostics.Log("Unbinding service [{0}] with context [{1}]", typeof(T).ToString(), RendererContext.ToString(rendererContext));

            if (Services.serviceDicoArray == null)
            {
                Services.serviceDicoArray = new Dictionary<System.Type, IGraphicsService>[Services.maxRendererContextSize];
            }
            Dictionary<Type, IGraphicsService> serviceDico = Services.serviceDicoArray[rendererContext];

            if (serviceDico == null)
            {
                return;
            }

            serviceDico.Remove(typeof(T));
        }
        #endregion
    }
}

/*
 * Polls Services for a graphics service in one renderer context. While the service is missing, it
 * counts failed attempts and logs a warning every 100 misses with the running total. The counters
 * live in the struct, so a copy keeps its own counts.
 */
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
    public struct ServiceLoader<TService> where TService : class, IGraphicsService
    {
        #region Fields
        static readonly int WarnLoopWarning = 100;

        int totalWarnIndex;
        int modWarnIndex;
        #endregion

        #region Methods
        public bool TryGetService(out TService service, int rendererContextIndex, GameObject contextGameObject)
        {
            service = Services.GetService<TService>(rendererContextIndex);

            if (service == null)
            {
                this.modWarnIndex++;
                // Example: the 100th miss logs a total of 100 and the 200th logs 200, with
                // modWarnIndex reset to 0 each time. A successful lookup leaves both counters as
                // they are.
                if (this.modWarnIndex % ServiceLoader<TService>.WarnLoopWarning == 0)
                {
                    this.totalWarnIndex += this.modWarnIndex;
                    this.modWarnIndex = 0;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(TService).ToString(), RendererContext.ToString(rendererContextIndex), this.GetType().ToString(), contextGameObject.name, this.totalWarnIndex);
                }
                return false;
            }

            return true;
        }
        #endregion
    }
}

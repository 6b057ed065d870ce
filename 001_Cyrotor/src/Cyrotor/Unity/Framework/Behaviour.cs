using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Built-in bahaviours are only existing for valid unity domains. We use a special home-made own <see cref="Behaviour"/> class when the singleton itself must exist in several domains.
    /// </summary>
    public class Behaviour : MonoBehaviour
    {
        /// <summary>
        /// Empty virtual hooks so subclasses can override them and call the base safely.
        /// </summary>
        protected virtual void Awake()
        {
            // Do nothing
        }

        protected virtual IEnumerator Start()
        {
            yield return null;
        }

        protected virtual void OnDestroy()
        {
            // Do nothing
        }
    }
}

/*
 * Base ScriptableObject for the HxFx assets that carries a non-serialized loaded flag, set by
 * subclasses and exposed read-only through Loaded.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
    public class HxFxScriptableObject : ScriptableObject
    {
        #region NonSerializedFields
        [System.NonSerialized]
        protected bool loaded;
        #endregion

        #region NonSerializableProperties
        public bool Loaded
        {
            get { return this.loaded; }
        }
        #endregion
    }
}

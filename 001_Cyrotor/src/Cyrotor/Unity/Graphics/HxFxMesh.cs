/*
 * A ScriptableObject asset that exposes, read-only, a Unity Mesh, an int LOD type picked through
 * the LodContext attribute, and a reference to another HxFxMesh, so assets can be chained through
 * NextMesh.
 */
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
    public class HxFxMesh : HxFxScriptableObject
    {
        [SerializeField]
        Mesh mesh = null;
        #region SerializedFields
        [SerializeField]
        [LodContext.LodContextAttribute]
        int lodType;

        [SerializeField]
        HxFxMesh nextMesh;
        #endregion

        #region Properties
        public Mesh Mesh
        {
            get { return this.mesh; }
        }

        public int LodType
        {
            get { return this.lodType; }
        }

        public HxFxMesh NextMesh
        {
            get { return this.nextMesh; }
        }
        #endregion
    }
}

/*
 * Hangs background pieces on serialized anchor transforms. An Anchor holds one attached object,
 * and its Release destroys that object and frees the slot. The base controller fills only the
 * skybox anchor, instantiated through the mapping service with the orbit's resolved interpreter
 * context; subclasses extend both the init and the release steps.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GalaxyEncounterArenaBackgroundController : Cyrotor.Unity.Framework.Behaviour
{
    [Serializable]
    public class Anchor
    {
        [SerializeField]
        private Transform anchorTransform;

        private bool isUsed;

        private GameObject attachedGameObject;

        public bool IsUsed => isUsed;

        public void Attach(GameObject gameObject)
        {
            // A null object is ignored and the anchor keeps its previous state.
            if (gameObject != null)
            {
                attachedGameObject = gameObject;
                isUsed = true;
                Transform transform = attachedGameObject.transform;
                // Moves the object to the anchor origin with identity rotation and leaves its
                // local scale untouched.
                transform.parent = anchorTransform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
        }

        public void Release()
        {
            // Does nothing when no object is attached; otherwise it destroys the object
            // immediately and makes the slot reusable.
            if (attachedGameObject != null)
            {
                UnityEngine.Object.DestroyImmediate(attachedGameObject);
                attachedGameObject = null;
                isUsed = false;
            }
        }
    }

    [SerializeField]
    protected Anchor skyboxAnchor;

    public virtual void InitBackgroundFromOrbit(GameNode orbit)
    {
        IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        if (galaxyEntityMappingService != null && orbit != null)
        {
            if (skyboxAnchor != null)
            {
                // The boolean result of TryResolve is ignored, so Instantiate receives whatever
                // context it produced.
                orbit.TryResolve(out InterpreterContext context);
                GameObject gameObject = galaxyEntityMappingService.Instantiate("EncounterArenaBackground.Skybox", null, context);
                if (gameObject != null)
                {
                    skyboxAnchor.Attach(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// A null skybox anchor is tolerated; subclasses call this after releasing their own anchors.
    /// </summary>
    public virtual void Release()
    {
        if (skyboxAnchor != null)
        {
            skyboxAnchor.Release();
        }
    }
}

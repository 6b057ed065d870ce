/*
 * Builds the generation objects. Awake instantiates the shape and generator prefabs as children of
 * this object. A coroutine then waits for the generator's Context and assigns the shape as its
 * Galaxy, which GenerationManager waits for.
 */
using UnityEngine;
using System.Collections;
using Generator.Items;
using System.Collections.Generic;

namespace Generator
{
    [DisallowMultipleComponent]
	public class GeneratorObjectSetup : MonoBehaviour
    {

        public GameObject ShapePrefab;
        public GameObject GeneratorPrefab;

        protected GameObject shape;
        protected GameObject generator;

        /// <summary>
        /// Both prefabs must be set, or Awake throws before creating anything.
        /// </summary>
        protected virtual void Awake()
        {
            //check for prefab
            if (null == ShapePrefab || null == GeneratorPrefab)
                throw new MissingReferenceException("Generator Prefabs not set !");

            //create objects based on the prefabs
            shape = GameObject.Instantiate<GameObject>(ShapePrefab);
            shape.transform.SetParent(gameObject.transform);

            generator = GameObject.Instantiate<GameObject>(GeneratorPrefab);
            generator.transform.SetParent(gameObject.transform);

            // Places the generator after the shape and after any children that already exist.
            generator.transform.SetAsLastSibling();

            //put stuff in place

            StartCoroutine(WaitingForContext());

            
            
        }
        protected IEnumerator WaitingForContext()
        {
            while (null == generator.GetComponent<Context>())
                yield return null;

            generator.GetComponent<Context>().Galaxy = shape;
        }

    }
}

/*
 * Drives galaxy generation as a coroutine on a single scene-wide instance. Execute waits for the
 * configuration data, the Context and the galaxy, then seeds the random generator. Next it runs
 * the sibling managers in a fixed order: tweakers, merge plan, unused shapes, empires, size
 * factor, node grid and connectivity. It then runs each child Task through SequenceTask in
 * hierarchy order, followed by an optional PostGenAnalysis. IsRunning stays true until
 * TasksCompletePause after the last step.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Generator.Items;

using System.Diagnostics;

using System.Xml.Serialization;

namespace Generator
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Context))]
    [RequireComponent(typeof(EmpiresManager))]
    [RequireComponent(typeof(ConnectivityManager))]
    [RequireComponent(typeof(GridGeometryManager))]
    public class GenerationManager : MonoBehaviour
    {

        public static readonly string ManualHomeSystemTraitName = "FactionTraitManualHomeSystem";

        ////////////////////////////////////////////////
        // Singleton behaviour

        protected static GenerationManager instance;
        /// <summary>
        /// Set by Awake and cleared by OnDestroy while it still points to this object.
        /// </summary>
        public static GenerationManager Instance
        {
            get { return instance; }
        }

        ////////////////////////////////////////////////
        // Settings

        public bool AutoStart = true;
        public bool PauseBetweenTasks = false;
        public bool PauseBeforeEnding = true;

        public float InterTaskLapse = 0.02f;
        public float TasksCompletePause = 0.5f;


        ////////////////////////////////////////////////
        // Helpers

        public bool IsRunning { get; private set; }

        public Generator.Context Context
        {
            get { return GetComponent<Context>(); }
        }

        protected CuriosityViewer CuriosityViewer;

        /////////////////////////////////////////////////
        // API


        private bool readyToGo;
        /// <summary>
        /// Each call starts a new Execute coroutine.
        /// </summary>
        public void StartGeneration()
        {
            StartCoroutine(Execute());
        }

        /// <summary>
        /// Skips a null task or one whose GameObject is inactive in the hierarchy. The input is
        /// InputTask's OutputTarget as it stands at this moment; when that is not set, it is the
        /// galaxy Shape.
        /// </summary>
        public void SequenceTask(Task task)
        {
            if (task != null)
            {
                if (!task.gameObject.activeInHierarchy)
                    return;

                if (task.InputTask != null)
                    task.InputTarget = task.InputTask.OutputTarget;

                if (null == task.InputTarget)
                    task.InputTarget = GetComponent<Context>().Galaxy.GetComponent<Shape>();

                task.Execute();

            }
        }
  
        ////////////////////////////////////////////////
        // Unity entry points

        protected virtual void Awake() {

            IsRunning = false;

            // A second manager throws here, and the first one stays as Instance.
            if (null != Instance)
                throw new System.Exception("Trying to duplicate GenerationManager");

            instance = this;
            
        }

        protected virtual void Start() {
            // readyToGo gates the single galaxy-bounds check in Execute.
            readyToGo = false;
            if (AutoStart)
                StartGeneration();
        }

        protected virtual void OnDestroy() {

            // Another manager may be made once this one is gone.
            if (instance == this)
                instance = null;

            // Finds the viewer again with a scene search and destroys its whole GameObject.
            CuriosityViewer = GameObject.FindObjectOfType<CuriosityViewer>();
            if (null != CuriosityViewer)
                GameObject.Destroy(CuriosityViewer.gameObject);
        }


        // Coroutine that executes the generation process
        //
        IEnumerator Execute()
        {

            CuriosityViewer = GameObject.FindObjectOfType<CuriosityViewer>();
            // hide curiosity while generating
            if (null != CuriosityViewer)
            {
                // Hidden for the whole run; this coroutine does not re-enable it.
                CuriosityViewer.enabled = false;
            }


            IsRunning = true;
            
            // Measures from here to the final log, leaving out the closing TasksCompletePause.
            System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();


            // Each wait loop polls once per frame until its dependency appears. The order matters:
            // Data is read only after the component exists.
            while (null == GetComponent<ConfigurationManager>())
                yield return null;

            while (null == GetComponent<ConfigurationManager>().Data)
                yield return null;

            while (null == GetComponent<Context>())
                yield return null;

            Context ctx = GetComponent<Context>();

            // Initialized before any generation step, and its seed is logged next.
            ctx.InitRandom();

            DebugTrace.Log("Galaxy Generation launched, seed: " + ctx.Seed);

            yield return new WaitForSeconds(InterTaskLapse);

            // Galaxy is assigned from outside, for example by GeneratorObjectSetup once the
            // Context exists.
            while (null == GetComponent<Context>().Galaxy)
                yield return null;

            foreach (Tweaker tw in GetComponents<Tweaker>())
                tw.Initialize();

            yield return new WaitForSeconds(InterTaskLapse);

            GetComponent<ConnectivityManager>().DetermineApplicableMergePlan();

            yield return new WaitForSeconds(InterTaskLapse);

            GetComponent<GridGeometryManager>().NeutralizeUnusedShapes();

            yield return new WaitForSeconds(InterTaskLapse);

            GetComponent<EmpiresManager>().Execute();

            yield return new WaitForSeconds(InterTaskLapse);

            GetComponent<GridGeometryManager>().ApplyGalaxySizeFactor();

            // Checked only once: if the bounds are not yet computed, Execute waits one
            // InterTaskLapse and still goes on to the node grid.
            if (!readyToGo)
            {
                readyToGo = GetComponent<Context>().CheckGalaxyBoundsComputed();
                yield return new WaitForSeconds(InterTaskLapse);
            }

            GetComponent<GridGeometryManager>().CreateNodeGrid();

            // The connectivity result is yielded to Unity before any task runs.
            yield return GetComponent<ConnectivityManager>().Execute();

            // Children run in sibling order, so a task reads an InputTask that has already run
            // only when that input task is an earlier sibling.
            for (int i = 0; i < transform.childCount; i++)
            {

                Task task = transform.GetChild(i).GetComponent<Task>();


                SequenceTask(task);
                
                // With PauseBetweenTasks set, the wait is a single frame instead of
                // InterTaskLapse.
                if(PauseBetweenTasks)
                    yield return null;
                else
                    yield return new WaitForSeconds(InterTaskLapse);

            }

            if(null != GetComponent<PostGenAnalysis>())
                GetComponent<PostGenAnalysis>().Execute();

            DebugTrace.Log(string.Format( "Generation elapsed time {0}", timer.Elapsed));

            yield return new WaitForSeconds(TasksCompletePause);
            IsRunning = false;
        }
    }
}

/*
 * Runs a Cyrotor coroutine on Unity's scheduler by handing its EnumerableRun enumerator to a
 * MonoBehaviour and keeping the handle Unity returns.
 */
namespace Cyrotor.Unity
{
    using System;
    using System.Collections;
    using UnityEngine;

    public class UnityCoroutine : Cyrotor.Coroutine
    {
        public UnityCoroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null) : base(enumerator, exceptionHandler)
        {
        }

        public UnityEngine.Coroutine Coroutine { get; private set; }

        public static UnityCoroutine StartCoroutine(MonoBehaviour behaviour, IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
        {
            UnityCoroutine coroutine = new UnityCoroutine(enumerator, exceptionHandler);
            // The stored handle is the value Unity's StopCoroutine accepts to stop this run.
            coroutine.Coroutine = behaviour.StartCoroutine(coroutine.EnumerableRun());
            return coroutine;
        }
    }
}

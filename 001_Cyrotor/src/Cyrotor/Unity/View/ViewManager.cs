/*
 * Switches between the View components found under this manager, one at a time. Callers queue
 * requests with PostViewChange or PostViewChangeBack. Update handles at most one request per
 * frame, and only while no transition is running. It resolves the target by exact type, then
 * either plays a matching ViewTransition or activates the view directly. BackupView pushes the
 * current view's type and parameters onto a back stack that PostViewChangeBack pops. Requesting a
 * static view unwinds the stack to that view's earlier entry. BindServices must finish first,
 * because the view dictionary does not exist until it runs.
 */
namespace Cyrotor.Unity.View
{
    using Cyrotor;
    using Cyrotor.Unity.Framework;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class ViewManager : Manager, IViewService, IService
    {
        /// <summary>
        /// Checked in array order. The first transition whose From and To objects match the current
        /// and target views, and whose Duration is positive, is used.
        /// </summary>
        public ViewTransition[] Transitions;
        private ICameraService cameraService;
        /// <summary>
        /// Back stack of view snapshots; the top entry is the most recently backed-up view.
        /// </summary>
        private Stack<Operation> stack = new Stack<Operation>();
        /// <summary>
        /// Null until BindServices fills it, and Update reports an error while it is still null.
        /// </summary>
        private Dictionary<IView, GameObject> views;
        private Queue<Operation> pendingViewChanges = new Queue<Operation>();
        /// <summary>
        /// Stops EndTransitionAsync from being started again on the frames where the transition
        /// keeps reporting finished before it is cleared.
        /// </summary>
        private bool endingTransition;

        /// <summary>
        /// Does nothing when no view is current. PostViewChangeBack can later return to the
        /// snapshot taken here.
        /// </summary>
        public void BackupView()
        {
            if (this.CurrentView != null)
            {
                Operation item = new Operation {
                    ViewType = this.CurrentView.GetType(),
                    Parameters = this.CurrentView.Parameters
                };
                this.stack.Push(item);
                Diagnostics.Log("Backing up the view '{0}'. Stack Count = {1}.", new object[] { this.CurrentView.GetType().ToString(), this.stack.Count.ToString() });
            }
        }

        /// <summary>
        /// Waits for the base binding and the camera service, then registers as IViewService. It
        /// collects every View in its children, inactive ones included, and deactivates them one by
        /// one, waiting for each.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            base.SetLastError(0, "Waiting for service dependencies...");
            yield return this.BindService<ICameraService>(delegate (ICameraService service)
            {
                this.cameraService = service;
            });
            Services.AddService<IViewService>(this);
            View[] views = base.GetComponentsInChildren<View>(true);
            this.views = new Dictionary<IView, GameObject>();
            foreach (View view in views)
            {
                this.views.Add(view, view.gameObject);
                yield return view.ActivateAsync(false, new object[0]);
            }
        }

        /// <summary>
        /// Matches the exact runtime type only, so a subclass of the requested type is not
        /// returned; gives null when nothing matches.
        /// </summary>
        public IView FindByType(Type type)
        {
            foreach (KeyValuePair<IView, GameObject> pair in this.views)
            {
                if (pair.Key.GetType() == type)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears only the back stack; requests already queued still run.
        /// </summary>
        public void Flush()
        {
            this.stack.Clear();
        }

        /// <summary>
        /// A null type is ignored. The change takes effect on a later Update, not during this call.
        /// </summary>
        public void PostViewChange(Type viewType, params object[] parameters)
        {
            if (viewType != null)
            {
                Operation item = new Operation {
                    ViewType = viewType,
                    Parameters = parameters
                };
                this.pendingViewChanges.Enqueue(item);
            }
        }

        /// <summary>
        /// Returns false and queues nothing when the stack is empty. The view being left is not
        /// pushed, so going back cannot be undone from the stack.
        /// </summary>
        public bool PostViewChangeBack()
        {
            if (this.stack.Count == 0)
            {
                return false;
            }
            Operation item = this.stack.Pop();
            this.pendingViewChanges.Enqueue(item);
            Diagnostics.Log("Backing up to '{0}. Stack Count = {1}.", new object[] { item.ViewType, this.stack.Count.ToString() });
            return true;
        }

        /// <summary>
        /// Falls back to queuing the given view when the stack is empty. The result is then false
        /// even though a change was queued.
        /// </summary>
        public bool PostViewChangeBack(Type viewType, params object[] parameters)
        {
            if (this.stack.Count > 0)
            {
                Operation item = this.stack.Pop();
                this.pendingViewChanges.Enqueue(item);
                Diagnostics.Log("Backing up to '{0}. Stack Count = {1}.", new object[] { item.ViewType, this.stack.Count.ToString() });
                return true;
            }
            this.PostViewChange(viewType, parameters);
            return false;
        }

        /// <summary>
        /// For a new view, PendingView is set and the old view fully deactivates before the new one
        /// activates with the parameters. If the view is already current, it is reactivated
        /// instead. Either way, focus waits until the view has loaded.
        /// </summary>
        private IEnumerator ActivateViewAsync(IView view, object[] parameters)
        {
            if (this.CurrentView != view)
            {
                this.PendingView = view;
                this.LastView = this.CurrentView;
                if (this.LastView != null)
                {
                    yield return this.LastView.ActivateAsync(false, new object[0]);
                }
                this.CurrentView = view;
                yield return this.CurrentView.ActivateAsync(true, parameters);
                this.PendingView = null;
            }
            else
            {
                yield return this.CurrentView.ReactivateAsync(parameters);
            }
            yield return this.FocusViewAsync();
        }

        /// <summary>
        /// Setting CurrentViewTransition first makes Update drive the transition instead of
        /// dequeuing requests. The target is activated here with no parameters; the real parameters
        /// are applied in EndTransitionAsync.
        /// </summary>
        private IEnumerator BeginTransitionAsync(ViewTransition transition, IView target, object[] parameters)
        {
            this.CurrentViewTransition = transition;
            this.CurrentViewTransition.BeginTransition(target, parameters);
            this.CurrentView.Focus(false);
            yield return this.CurrentViewTransition.Target.ActivateAsync(true, new object[0]);
        }

        /// <summary>
        /// CurrentView is still the old view at this point, so ActivateViewAsync deactivates it and
        /// activates the target again with the stored parameters. Clearing the transition and the
        /// flag afterwards lets Update resume the queue.
        /// </summary>
        private IEnumerator EndTransitionAsync()
        {
            yield return this.ActivateViewAsync(this.CurrentViewTransition.Target, this.CurrentViewTransition.Parameters);
            this.CurrentViewTransition.EndTransition();
            this.CurrentViewTransition = null;
            this.endingTransition = false;
        }

        private IEnumerator FocusViewAsync()
        {
            while (!this.CurrentView.HasBeenLoaded)
            {
                yield return null;
            }
            this.CurrentView.Focus(true);
        }

        protected override void Awake()
        {
            base.Awake();
        }

        private void UpdateTransition()
        {
            // Advances by the raw frame delta, not the smoothed one.
            this.CurrentViewTransition.Update(UnityEngine.Time.deltaTime);
            if (this.CurrentViewTransition.IsFinished && !this.endingTransition)
            {
                this.endingTransition = true;
                UnityCoroutine.StartCoroutine(this, this.EndTransitionAsync(), null);
            }
        }

        protected virtual void Update()
        {
            if (this.CurrentViewTransition != null)
            {
                this.UpdateTransition();
            }
            else
            {
                if (this.pendingViewChanges.Count != 0)
                {
                    Operation operation = this.pendingViewChanges.Dequeue();
                    IView key = null;
                    // The dequeued request is dropped here and is not retried.
                    if (this.views == null)
                    {
                        Diagnostics.LogError("Attempting to switch to the view '{0}' but there is no view registered.", new object[] { operation.ViewType });
                        return;
                    }
                    foreach (KeyValuePair<IView, GameObject> pair in this.views)
                    {
                        if (pair.Key.GetType() == operation.ViewType)
                        {
                            key = pair.Key;
                            break;
                        }
                    }
                    if (key == null)
                    {
                        Diagnostics.LogError("Attempting to switch to the view '{0}' that was not found.", new object[] { operation.ViewType });
                        return;
                    }
                    // If the stack holds an entry of this type, the entries above it are discarded
                    // and the entry itself is re-queued, so the view returns with its stacked
                    // parameters. Example: stack top-down [C, B, A], static B requested: C is
                    // popped, B is re-queued, and [A] remains. With no entry, the normal switch
                    // follows.
                    if (key.Static)
                    {
                        int entriesAbove = 0;
                        // Enumerates from the top of the stack, so entriesAbove counts the entries above
                        // the match.
                        foreach (Operation stackedOperation in this.stack)
                        {
                            if (stackedOperation.ViewType == key.GetType())
                            {
                                for (int i = 0; i < entriesAbove; i++)
                                {
                                    this.stack.Pop();
                                }
                                Diagnostics.Log("Popping back to static view '{0}' (out of {1})...", new object[] { key.GetType().ToString(), this.stack.Count.ToString() });
                                this.PostViewChangeBack();
                                return;
                            }
                            entriesAbove++;
                        }
                    }
                    // A transition is only possible when a view is current. With no match, or with
                    // zero duration, the view is activated directly.
                    if (this.CurrentView != null)
                    {
                        GameObject objA = this.views[this.CurrentView];
                        GameObject objB = this.views[key];
                        foreach (ViewTransition transition in this.Transitions)
                        {
                            if (((transition.From == objA) && (transition.To == objB)) && (transition.Duration > 0f))
                            {
                                base.StartCoroutine(this.BeginTransitionAsync(transition, key, operation.Parameters));
                                return;
                            }
                        }
                    }
                    base.StartCoroutine(this.ActivateViewAsync(key, operation.Parameters));
                }
            }
        }

        /// <summary>
        /// Set only in ActivateViewAsync, between the old view's deactivation and the new view's
        /// activation.
        /// </summary>
        public IView CurrentView { get; private set; }

        public IView LastView { get; private set; }

        /// <summary>
        /// Non-null only while a switch to a different view is in progress.
        /// </summary>
        public IView PendingView { get; private set; }

        private ViewTransition CurrentViewTransition { get; set; }

        /// <summary>
        /// Snapshot of one request: the view type to find and the parameters to pass to it.
        /// </summary>
        private class Operation
        {
            public object[] Parameters;
            public Type ViewType;
        }
    }
}

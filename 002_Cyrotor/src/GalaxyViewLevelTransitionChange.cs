/*
 * Carries and dispatches notifications about a galaxy view level transition. The event args pair a
 * transition with whether it Started or Ended. A TransitionHandler binds a subscriber object to a
 * callback and an optional filter on the transition, so a dispatcher can hand each args object to
 * many handlers and let each one decide whether it applies.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
public class GalaxyViewLevelTransitionChangeEventArgs : EventArgs
{
    public enum GalaxyViewLevelTransitionChangeAction
    {
        Started,

        Ended
    }

    public GalaxyViewLevelTransitionChangeEventArgs.GalaxyViewLevelTransitionChangeAction Action { get; set; }

    public GalaxyViewLevelTransition Transition { get; set; }

    public GalaxyViewLevelTransitionChangeEventArgs(GalaxyViewLevelTransition transition, GalaxyViewLevelTransitionChangeEventArgs.GalaxyViewLevelTransitionChangeAction action)
    {
        this.Transition = transition;
        this.Action = action;
    }
}
public class TransitionHandler
{
    private readonly TransitionHandler.TransitionDelegate handler;

    private readonly Func<GalaxyViewLevelTransition, bool> predicate;

    public object Subscriber { get; private set; }

    public TransitionHandler(object subscriber, TransitionHandler.TransitionDelegate handler)
    {
        this.Subscriber = subscriber;
        this.handler = handler;
    }

    public TransitionHandler(object subscriber, TransitionHandler.TransitionDelegate handler, Func<GalaxyViewLevelTransition, bool> predicate) : this(subscriber, handler)
    {
        this.predicate = predicate;
    }

    /// <summary>
    /// Returns true exactly when the handler ran. With no predicate every event is accepted.
    /// Otherwise the predicate sees only e.Transition and not the Started/Ended action, so one
    /// handler receives both phases of any transition that matches.
    /// </summary>
    public bool TryInvoke(GalaxyViewLevelTransitionChangeEventArgs e)
    {
        bool accepted = this.predicate == null || this.predicate(e.Transition);
        if (accepted)
        {
            this.handler(e);
        }
        return accepted;
    }

    public delegate void TransitionDelegate(GalaxyViewLevelTransitionChangeEventArgs e);
}

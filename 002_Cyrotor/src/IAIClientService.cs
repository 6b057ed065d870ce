/*
 * AI client service contract that exposes the current AIClientState and raises an event carrying
 * AIClientStateChangedEventArgs.
 */
using System;
using Cyrotor.Unity.Framework;
public interface IAIClientService : IService
{
	event EventHandler<AIClientStateChangedEventArgs> CurrentClientStateChanged;

	AIClientState CurrentClientState { get; }
}

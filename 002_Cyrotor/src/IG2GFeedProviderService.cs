/*
 * Service contract where callers add or remove Action listeners that receive arrays of G2GNews
 * items.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IG2GFeedProviderService : IService
{
    void RegisterListener(Action<G2GNews[]> listener);

    void UnregisterListener(Action<G2GNews[]> listener);
}

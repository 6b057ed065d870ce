/*
 * Polls a news feed over HTTP while there are listeners, and hands each parsed list of news to
 * every listener. The first listener starts the polling coroutine, which requests the feed, waits
 * for the answer, parses it and then sleeps. Removing the last listener, or releasing the manager,
 * stops both coroutines and disposes the pending request. Each request races a timeout coroutine,
 * which abandons the request and restarts polling. The request and both coroutine handles are
 * shared fields, and each path nulls whatever it stops or disposes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;
using Newtonsoft.Json;
using UnityEngine;

public class G2GFeedManager : Manager, IG2GFeedProviderService, IService
{
    public static readonly string RequestUriStringPreProd = "https://api.feed-preprod.example/v2/studios/1/universes/5/feeds";
    public static readonly string RequestUriStringProd = "https://api.games2gether.com/v2/studios/1/universes/5/feeds";
    /// <summary>
    /// Appended after the language so the newest entries come first.
    /// </summary>
    public static readonly string RequestUriStringSort = "?sort=CreatedAt:desc";

    /// <summary>
    /// The delay in seconds between the end of one request and the start of the next.
    /// </summary>
    public float RefreshPeriod = 300f;
    /// <summary>
    /// The number of seconds a request may wait before it is abandoned and polling restarts.
    /// </summary>
    public float TimeOut = 10f;

    private Coroutine feedsCoroutine;
    private Coroutine timeOutCoroutine;
    private WWW lastRequest;
    /// <summary>
    /// Starts empty and keeps the previous results when a reception fails to parse.
    /// </summary>
    private G2GNews[] lastResults = new G2GNews[0];
    private List<Action<G2GNews[]>> listeners = new List<Action<G2GNews[]>>();

    public G2GFeedManager()
    {
    }

    private string RequestUri
    {
        get
        {
            var baseUrl = Cyrotor.Unity.Framework.Application.Preferences.ForceG2GFeedRequestToPreProdEnv
                ? RequestUriStringPreProd
                : RequestUriStringProd;

            var language = "english";
            var locService = Cyrotor.Unity.Framework.Services.GetService<ILocalizationService>();
            if (locService != null)
            {
                language = locService.CurrentLanguage;
            }

            // For example, with the language "french" the result is the chosen base followed by
            // "/french" and then the sort query. Without a localization service, "english" is
            // used.
            return baseUrl + '/' + language + RequestUriStringSort;
        }
    }

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        Services.AddService<IG2GFeedProviderService>(this);
    }

    public void RegisterListener(Action<G2GNews[]> listener)
    {
        this.listeners.Add(listener);

        // Only one polling coroutine runs at a time. A listener added while it runs receives
        // nothing until the next successful reception, because the stored results are not
        // replayed.
        if (this.feedsCoroutine == null)
        {
            this.feedsCoroutine = base.StartCoroutine(FeedCoroutine());
        }
    }

    public void UnregisterListener(Action<G2GNews[]> listener)
    {
        this.listeners.Remove(listener);

        // The count is checked even when the removed listener was never registered.
        if (this.listeners.Count == 0)
        {
            if (this.feedsCoroutine != null)
            {
                base.StopCoroutine(this.feedsCoroutine);
                this.feedsCoroutine = null;
            }

            if (this.timeOutCoroutine != null)
            {
                base.StopCoroutine(this.timeOutCoroutine);
                this.timeOutCoroutine = null;
            }

            if (this.lastRequest != null)
            {
                this.lastRequest.Dispose();
                this.lastRequest = null;
            }
        }
    }

    protected override void Releasing()
    {
        if (this.feedsCoroutine != null)
        {
            base.StopCoroutine(this.feedsCoroutine);
            this.feedsCoroutine = null;
        }

        if (this.timeOutCoroutine != null)
        {
            base.StopCoroutine(this.timeOutCoroutine);
            this.timeOutCoroutine = null;
        }

        if (this.lastRequest != null)
        {
            this.lastRequest.Dispose();
            this.lastRequest = null;
        }

        this.listeners.Clear();

        base.Releasing();
    }

    private void NotifyListeners()
    {
        for (int i = 0; i < this.listeners.Count; i++)
        {
            this.listeners[i](this.lastResults);
        }
    }

    private void OnReception(string data)
    {
        try
        {
            var results = JsonConvert.DeserializeObject<G2GNews[]>(data);
            this.lastResults = results;
            this.NotifyListeners();
        }
        catch (JsonException e)
        {
            Game.LogWarning("[G2GNews] JsonException: {0}\n  {1}", e.GetType(), e.Message);
        }
    }

    private IEnumerator FeedCoroutine()
    {
        while (this.listeners.Count > 0)
        {
            // The timeout is started before the request is created, so it covers the whole wait.
            this.timeOutCoroutine = base.StartCoroutine(TimeOutCoroutine());
            this.lastRequest = new WWW(this.RequestUri);
            yield return this.lastRequest;

            // Reaching this point means the answer arrived in time, so the pending timeout is
            // cancelled before it can restart polling.
            if (this.timeOutCoroutine != null)
            {
                base.StopCoroutine(this.timeOutCoroutine);
                this.timeOutCoroutine = null;
            }

            if (this.lastRequest != null)
            {
                // An empty error string marks success; on failure only a warning is logged and the
                // previous results stay.
                if (string.IsNullOrEmpty(this.lastRequest.error))
                {
                    this.OnReception(this.lastRequest.text);
                }
                else
                {
                    Cyrotor.Diagnostics.LogWarning("WWW error: {0}", this.lastRequest.error);
                }

                this.lastRequest.Dispose();
                this.lastRequest = null;
            }

            // The period is measured from the end of each request. The loop exits at its next
            // check once no listeners remain.
            yield return new WaitForSeconds(this.RefreshPeriod);
        }
    }

    private IEnumerator TimeOutCoroutine()
    {
        // After TimeOut seconds this stops the running poll and disposes the request, then starts
        // a new polling coroutine at once, without waiting RefreshPeriod.
        yield return new WaitForSeconds(this.TimeOut);

        if (this.feedsCoroutine != null)
        {
            base.StopCoroutine(this.feedsCoroutine);
        }

        if (this.lastRequest != null)
        {
            this.lastRequest.Dispose();
            this.lastRequest = null;
        }

        this.feedsCoroutine = base.StartCoroutine(FeedCoroutine());

        // RequestUri is evaluated again here, so the log shows the current language and
        // environment.
        Game.LogWarning("[G2GNews] Timeout while requesting G2G Feeds to '{0}'", RequestUri);
    }
}

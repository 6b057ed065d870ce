using UnityEngine;
using System;

/// <summary>
/// A base class for carousel content of the electoral system overview
/// </summary>
public abstract class ElectionCarouselContent : MonoBehaviour {

    /// <summary>
    /// The class that records animation between highlight levels.
    /// </summary>
    public class HighlightAnimation {
        public float FromValue;
        public float ToValue;
        public float Progress;
    }

    /// <summary>
    /// General scale of the carousel object.
    /// </summary>
    public float Scale = 1.0f;

    /// <summary>
    /// Reference to the elector overview window
    /// </summary>
    public ElectorOverviewSystemsView View { get; set; }

    /// <summary>
    /// Indicated if the carousel object represents the currently selected system
    /// </summary>
    private bool _isCurrentCarouselObject = false;
    /// <summary>
    /// Every assignment restarts the highlight fade, even when the value is unchanged.
    /// </summary>
    public virtual bool IsCurrentCarouselObject {
        get { return _isCurrentCarouselObject; }
        set {
            _isCurrentCarouselObject = value;
            AnimateIsCurrentSystem(_isCurrentCarouselObject);
        }
    }

	/// <summary>
    /// The visibility of highlight. It is animated by the content when the selection changes.
    /// </summary>
    public float HighlightVisibility { get; private set; }
    private HighlightAnimation _highlightAnimation = null;

    /// <summary>
    /// Initializes the carousel content
    /// </summary>
    public abstract void Init();

    /// <summary>
    /// Deinitializes the carousel content
    /// </summary>
    public abstract void Clean();

    /// <summary>
    /// Renders the carousel content
    /// </summary>
    public abstract void Render();

    /// <summary>
    /// Renders a highlight for this content, if required.
    /// </summary>
    public abstract void RenderHighlight();

    /// <summary>
    /// Subclasses that override Update must call base, or the highlight stops fading.
    /// </summary>
    public virtual void Update()
    {
        UpdateHighlightAnimation();
    }

    private void AnimateIsCurrentSystem(bool value)
    {
        if (_highlightAnimation == null)
        {
            _highlightAnimation = new HighlightAnimation();
        }
        // Starting from the current visibility lets a selection change mid-fade continue smoothly
        // instead of jumping.
        _highlightAnimation.FromValue = HighlightVisibility;
        _highlightAnimation.ToValue = _isCurrentCarouselObject ? 1.0f : 0.0f;
        _highlightAnimation.Progress = 0.0f;
    }

    private void UpdateHighlightAnimation()
    {
        if(_highlightAnimation==null)
        {
            return;
        }
        // Progress advances by Speed per second, so Speed 2 gives a half-second fade. View must be
        // set by now.
        float t = _highlightAnimation.Progress + this.View.HighlightParams.Speed * Time.deltaTime;
        _highlightAnimation.Progress = Mathf.Min(1.0f,t);

        float targetVal = _highlightAnimation.ToValue;
        float sourceVal = _highlightAnimation.FromValue;

        float curveVal = this.View.HighlightParams.FadeCurve.Evaluate(_highlightAnimation.Progress);
        // Interpolates along the curve: fading from 0 to 1 with a curve value of 0.25 gives 0.25.
        this.HighlightVisibility = ((targetVal - sourceVal) * curveVal) + sourceVal;

        if(_highlightAnimation.Progress >= 1.0f)
        {
            // Dropping the record ends the fade. Visibility keeps its last value until the
            // selection changes again.
            _highlightAnimation = null;
        }
    }
}

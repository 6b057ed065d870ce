/*
 * Shows one troop type's strength as a horizontal bar. The bar's x scale is value divided by
 * maxValue, and the container's x scale compares maxValue with the viewer's Scale times capacity,
 * so larger forces draw longer bars. A second, smoothed bar eases toward the main bar each frame
 * so recent losses stay visible briefly. Start sets the label and tints the images with the
 * opponent's color.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using UnityEngine.UI;

public class GroundBattleTroopTypeStatsUI : MonoBehaviour
{
    public bool IsLocalOpponent { get { return this.isLocalOpponent; } }

    public GroundBattleTroopType TroopType{ get { return this.unitType; } }

    [SerializeField]
    private RectTransform bar;

    [SerializeField]
    private RectTransform barContainer;

    [SerializeField]
    private int capacity;

    [SerializeField]
    private bool isLocalOpponent;

    [SerializeField]
    private Image[] playerRenderers;

    [SerializeField]
    private RectTransform smoothedBar;

    [SerializeField]
    private float smoothedBarSpeed;

    [SerializeField]
    private GroundBattleTroopType unitType;

    [SerializeField]
    private Text unitTypeLabel;

    /// <summary>
    /// With setValue true, the current value is also reset to the new maximum.
    /// </summary>
    public void AddMaxValue(int maxValueInc, bool setValue = true)
    {
        SetMaxValue(this.maxValue + maxValueInc, setValue);
    }

    public void AddValue(int valueInc)
    {
        SetValue(this.value + valueInc);
    }

    public void ResetSmoothedBar()
    {
        float x = this.bar.localScale.x;
        this.smoothedBar.localScale = new Vector3(x, 1f, 1f);
    }
    
    public void ResumeSmoothedBarAnim()
    {
        playSmoothedBarAnim = true;
    }
    
    /// <summary>
    /// With Scale 2 and capacity 50, size is 100, so a maxValue of 40 gives a container scale of
    /// 0.4. The smoothed bar is then snapped to the new ratio so no catch-up animation plays.
    /// </summary>
    public void SetMaxValue(int maxValue, bool setValue = true)
    {
        this.maxValue = maxValue;

        if (setValue)
            this.value = this.maxValue;

        float size = GroundBattleViewer.Instance.Scale * capacity;

        float scaleX = this.maxValue / size;
        this.barContainer.localScale = new Vector3(scaleX, 1f, 1f);

        UpdateRatio();
        ResetSmoothedBar();
    }

    public void SetRatio(float ratio)
    {
        this.bar.localScale = new Vector3(ratio, 1f, 1f);
    }

    public void SetValue(int value)
    {
        this.value = value;

        UpdateRatio();
    }
    
    public void StopSmoothedBarAnim()
    {
        playSmoothedBarAnim = false;
    }
    private void Start()
    {
        this.unitTypeLabel.text = unitType.ToString();

        for (int i = 0; i < this.playerRenderers.Length; i++)
        {
            Image image = this.playerRenderers[i];
            image.color = GroundBattleViewer.Instance.GetOpponentColor(isLocalOpponent);
        }
    }

    /// <summary>
    /// Each frame closes deltaTime * speed of the remaining gap: with speed 2 at 0.016 s, about 3%
    /// of it.
    /// </summary>
    private void Update()
    {
        if (this.playSmoothedBarAnim)
        {
            float ratio = this.bar.localScale.x;

            float smoothedBarRatio = this.smoothedBar.localScale.x;
            smoothedBarRatio = Mathf.Lerp(smoothedBarRatio, ratio, Time.deltaTime * this.smoothedBarSpeed);
            this.smoothedBar.localScale = new Vector3(smoothedBarRatio, 1f, 1f);
        }
    }

    /// <summary>
    /// A maxValue of zero or less shows an empty bar instead of dividing by zero. The ratio is not
    /// clamped, so a value above maxValue gives a scale above 1.
    /// </summary>
    private void UpdateRatio()
    {
        if (this.maxValue > 0)
        {
            float ratio = this.value / (float)this.maxValue;
            SetRatio(ratio);
        }
        else
        {
            SetRatio(0f);
        }
    }

    /// <summary>
    /// Starts true; StopSmoothedBarAnim and ResumeSmoothedBarAnim toggle the easing in Update.
    /// </summary>
    private bool playSmoothedBarAnim = true;

    private int maxValue;

    private int value;
}

/*
 * Plays a ground-battle explosion aimed at one unit. Init stores the target and passes its
 * Opponent to the base initializer. When the effect plays, it hits the target, may shake the
 * screen and registers with the terrain renderer. It unregisters again when disabled.
 */
using System;
using Cyrotor;
using UnityEngine;

public class BombardmentExplosion : GroundBattleVFX
{
    #region Fields

    [Range(0f, 1f)]
    public float FXIntensity;

    public float FXRadius;

    public float FXWidth;

    [SerializeField]
    private float screenShakeAmount;

    [SerializeField]
    private float screenShakeDuration;

    private GroundBattleUnit targetUnit;

    #endregion

    #region Methods

    public void Init(GroundBattleTerrainRenderer groundBattleRenderer, GroundBattleUnit targetUnit, float delay = 0f)
    {
        this.targetUnit = targetUnit;
        base.Init(groundBattleRenderer, targetUnit.Opponent, delay);
    }

    protected override void DoPlay()
    {
        base.DoPlay();
        if (this.targetUnit != null)
        {
            this.targetUnit.Hit(0f);
        }

        // A zero or negative amount skips the shake entirely, and then screenShakeDuration is not
        // used.
        if (screenShakeAmount > 0f)
        {
            ScreenShake.Instance.Shake(screenShakeAmount, screenShakeDuration);
        }

        if (this.GroundBattleRenderer != null)
        {
            this.GroundBattleRenderer.RegisterExplosion(this);
        }
    }

    private void OnDisable()
    {
        if (this.GroundBattleRenderer != null)
        {
            this.GroundBattleRenderer.UnregisterExplosion(this);
        }
    }

    #endregion
}

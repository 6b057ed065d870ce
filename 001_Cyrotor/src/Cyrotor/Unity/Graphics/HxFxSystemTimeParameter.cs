/*
 * Supplies a scaled, pausable clock: each tick adds the raw frame delta times TimeFactor to the
 * running time, or adds nothing while Freezed. When AllowDebug is set, Update lets keys speed up,
 * slow down, reset or freeze that clock.
 */
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
    public class HxFxSystemTimeParameter : HxFxSystemAbstractTimeParameter
    {
        public float TimeFactor = 1.0f;
        public bool Freezed = false;
        
        public bool AllowDebug = false;

        public HxFxSystemTimeParameter()
        {
        }

        public void Update()
        {
            if (this.AllowDebug)
            {
                // Factors compound: two plus presses give 1.1 × 1.1 = 1.21, and plus then minus
                // gives 0.99 rather than 1, so only the multiply key restores exactly 1.
                if (UnityEngine.Input.GetKeyDown(KeyCode.Plus) || UnityEngine.Input.GetKeyDown(KeyCode.KeypadPlus))
                {
                    this.TimeFactor *= 1.1f;
                    Diagnostics.Log("TimeFactor is now {0}", this.TimeFactor);
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.KeypadMinus) || UnityEngine.Input.GetKeyDown(KeyCode.Minus))
                {
                    this.TimeFactor *= 0.9f;
                    Diagnostics.Log("TimeFactor is now {0}", this.TimeFactor);
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.KeypadMultiply))
                {
                    this.TimeFactor = 1.0f;
                    Diagnostics.Log("TimeFactor is now {0}", this.TimeFactor);
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.Pause))
                {
                    this.Freezed = !this.Freezed;
                    
                    if (this.Freezed)
                    {
                        Diagnostics.Log("HxFx is Freezed");
                    }
                    else
                    {
                        Diagnostics.Log("HxFx is Resumed");
                    }
                }
            }
        }

        protected override void FillCurrentTimeAndDeltaTime(ref double currentTime, ref float deltaTime)
        {
            var rawDeltaTime = Time.SmoothDeltaTimeOrFixedFramerate;

            // Frozen ticks report a zero delta, so currentTime stays unchanged. With TimeFactor 2
            // and a raw delta of 0.016, deltaTime is 0.032 and currentTime grows by that amount.
            deltaTime = this.Freezed ? 0.0f : this.TimeFactor * rawDeltaTime;

            currentTime = currentTime + deltaTime;
        }
    }
}

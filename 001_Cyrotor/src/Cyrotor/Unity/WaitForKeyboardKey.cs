/*
 * Yield instruction that lets a coroutine resume only on a new press of one key. A key already
 * held at creation does not count.
 */
using UnityEngine;

namespace Cyrotor.Unity
{
    public class WaitForKeyboardKey : CustomYieldInstruction
    {
        private bool keyboardKeyWasDown;
        private KeyCode keycode;

        public WaitForKeyboardKey(KeyCode keycode)
        {
            Diagnostics.Log("Waiting for {0}", new object[] { keycode });
            this.keycode = keycode;
            this.keyboardKeyWasDown = UnityEngine.Input.GetKey(keycode);
        }

        public override bool keepWaiting
        {
            get
            {
                bool keyDown = UnityEngine.Input.GetKeyDown(this.keycode);
                // Held at creation: the first poll clears the flag, and later polls wait for
                // GetKeyDown, which only a new press gives.
                if (!this.keyboardKeyWasDown)
                {
                    return !keyDown;
                }
                this.keyboardKeyWasDown = keyDown;
                return true;
            }
        }
    }
}

/*
 * Binds one input action to a primary and a secondary key combination, and converts the binding to
 * and from a registry string of the form action:primary,secondary, where each combination joins
 * its keys with "+".
 */
namespace Cyrotor.Unity.Input
{
    using System;

    public class InputBinding
    {
        public StaticString InputAction;

        public KeyCombination PrimaryKeyCombination;

        public KeyCombination SecondaryKeyCombination;

        public InputBinding(StaticString inputAction, KeyCombination primaryKeyCombination, KeyCombination secondaryKeyCombination)
        {
            this.InputAction = inputAction;
            this.PrimaryKeyCombination = primaryKeyCombination;
            this.SecondaryKeyCombination = secondaryKeyCombination;
        }

        public InputBinding(string registryString)
        {
            string[] chunks = registryString.Split(new char[] { ':' });
            Cyrotor.Unity.Input.Input.Assert(chunks.Length >= 1);
            this.InputAction = (StaticString)chunks[0];
            // Both combinations start as None, so any part missing from the registry string stays
            // None.
            this.PrimaryKeyCombination = KeyCombination.None;
            this.SecondaryKeyCombination = KeyCombination.None;
            if (chunks.Length >= 2)
            {
                // For example "Jump:Space,Ctrl+J" gives primary "Space" and secondary "Ctrl+J";
                // chunks after the second comma, and text after a second colon, are ignored.
                string[] keyCombinationsChunks = chunks[1].Split(new char[] { ',' });
                if (keyCombinationsChunks.Length >= 1)
                {
                    this.PrimaryKeyCombination = KeyCombination.FromString(keyCombinationsChunks[0],"+");
                }
                if (keyCombinationsChunks.Length >= 2)
                {
                    this.SecondaryKeyCombination = KeyCombination.FromString(keyCombinationsChunks[1],"+");
                }
            }
        }

        public override string ToString()
        {
            return this.InputAction.ToString() + ": " + this.PrimaryKeyCombination.ToString() + ", " + this.SecondaryKeyCombination.ToString();
        }

        public string ToRegistryString()
        {
            // Uses the same ":", "," and "+" separators that the string constructor parses.
            return (string)InputAction + ":" + this.PrimaryKeyCombination.ToString("+") + "," + this.SecondaryKeyCombination.ToString("+");
        }
    }
}

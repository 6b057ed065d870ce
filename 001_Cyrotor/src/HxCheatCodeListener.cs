/*
 * Watches keyboard input for configured cheat strings and, when one appears in the recently typed
 * text, sends that cheat's message name and parameter through SendMessage.
 */
using System;
using UnityEngine;

public class HxCheatCodeListener : Cyrotor.Unity.Graphics.HxFxBehaviour
{
    [Serializable]
    public struct Cheat
    {
        public string CheatCode;
        public string MessageName;
        public string MessageParam;
    }

    [SerializeField]
    private Cheat[] cheats;

    [SerializeField]
    private bool verbose = false;

    private string currentTypedCode;

    protected virtual void Update()
    {
        string inputString = Input.anyKeyDown ? Input.inputString : string.Empty;
        if(inputString.Length > 0)
        {
            currentTypedCode += inputString;

            // Ends up as the longest cheat code length, computed in the same loop that tests each
            // cheat.
            int rm_length = 0;
            for(int i = 0 ; i < cheats.Length ; ++i)
            {
                rm_length = Math.Max(rm_length, cheats[i].CheatCode.Length);
                if(currentTypedCode.Contains(cheats[i].CheatCode))
                {
                    if(verbose) Cyrotor.Unity.Graphics.Diagnostics.Log("[{0}]/[{1}] send message [{2}] with param [{3}]", GetType(), gameObject.name, cheats[i].MessageName, cheats[i].MessageParam);

                    // purge the typed text and send action to all those GameObject who wants to receive it.
                    currentTypedCode = string.Empty;
                    // SendMessage reaches only components on this GameObject.
                    SendMessage(cheats[i].MessageName, cheats[i].MessageParam);
                }
            }

            // Keeps only the last rm_length characters, enough for any code to still complete; for
            // example, a longest code of 6 with 8 typed characters keeps the last 6.
            if(currentTypedCode.Length > rm_length)
            {
                currentTypedCode = currentTypedCode.Substring(currentTypedCode.Length - rm_length);
            }
        }
    }
}

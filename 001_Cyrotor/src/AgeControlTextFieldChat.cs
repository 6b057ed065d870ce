/*
 * Single-line text field that returns true for IsKeyExclusive and false for StandardCancel.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlTextFieldChat : AgeControlTextField {
    public override bool IsKeyExclusive {
        get {
            return true;
        }
    }

    public override bool StandardCancel {
        get {
            return false;
        }
    }
}

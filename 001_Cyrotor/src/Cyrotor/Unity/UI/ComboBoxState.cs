using UnityEngine;

namespace Cyrotor.Unity.UI
{
    /// <summary>
    /// What a debug combo box (GUILayout.ComboBox) keeps between frames: the selected item, whether
    /// the list is open, its scroll and, when the caller keeps them here, the item names.
    /// </summary>
    public struct ComboBoxState
    {
        public int SelectedIdx;

        public bool Expanded;

        public Vector2 ScrollPos;

        public string[] Values;
    }
}

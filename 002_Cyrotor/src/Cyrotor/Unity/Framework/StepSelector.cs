/*
 * A step indicator with one radio-group mark per step, centered horizontally in its parent. Setup
 * rebuilds the marks when there is more than one step, selects the starting mark and raises
 * OnStepSwitched. Next and Previous move the radio selection by one within the bounds and raise
 * the event again. IsSetUp stays false until such a Setup completes, and StepNb reports zero while
 * it is false.
 */
#pragma warning disable 108
namespace Cyrotor.Unity.Framework
{
    using System;
    using Cyrotor.Unity.Gui;
    using UnityEngine;

    public class StepSelector : GuiBehaviour
    {
        public AgeTransform MarksTable;

        public GameObject MarkPrefab;

        public GuiRadioGroup RadioGroup;

        public bool IsSetUp { get; private set; }

        /// <summary>
        /// True while the selection is before the last mark; with 4 marks that means selections 0
        /// to 2.
        /// </summary>
        public bool HasNext { get { return this.CurrentSelection < (this.MarksTable.Children.Count - 1); } }

        public bool HasPrevious { get { return 0 < this.CurrentSelection; } }

        public int CurrentSelection { get { return this.RadioGroup.CurrentSelection; } }

        public int StepNb { get { return IsSetUp ? this.MarksTable.Children.Count : 0; } }

        public event Action<int> OnStepSwitched;

        public void Setup(int markNb, int currentMark = 0)
        {
            // Cleared first, so a count of 0 or 1 leaves the selector not set up and the existing
            // marks untouched.
            IsSetUp = false;
            if (markNb > 1)
            {
                RadioGroup.Unload();
                MarksTable.DestroyAllChildren();
                MarksTable.transform.DetachChildren();
                MarksTable.ReserveChildren(markNb, MarkPrefab.transform, "Item");
                RadioGroup.Load(); // need mark children instantiated !
                RadioGroup.CurrentSelection = currentMark;
                // Subscribers are told about the initial selection as soon as the marks exist.
                this.OnStepPickedCb(this.CurrentSelection);

                AgeTransform item = MarksTable.Children[0];
                // Width covers every mark plus the gaps between them: 3 marks 20 wide with spacing
                // 10 give 3 × 20 + 2 × 10 = 80.
                MarksTable.Width = MarksTable.HorizontalSpacing * (markNb - 1) + item.Width * markNb;
                MarksTable.ArrangeChildren();
                MarksTable.PercentLeft = 50.0f;
                // Left edge at the parent's middle, pulled back by half the width, so the marks
                // are centered.
                MarksTable.PixelOffsetLeft = -0.5f * MarksTable.Width;
                IsSetUp = true;
            }
        }

        public void Next()
        {
            if (HasNext)
            {
                RadioGroup.CurrentSelection = RadioGroup.CurrentSelection + 1;
                this.OnStepPickedCb(this.CurrentSelection);
            }
        }

        public void Previous()
        {
            if (HasPrevious)
            {
                RadioGroup.CurrentSelection = RadioGroup.CurrentSelection - 1;
                this.OnStepPickedCb(this.CurrentSelection);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            IsSetUp = false;
        }

        /// <summary>
        /// Subscribers receive the radio group's current selection, read at the time of the call.
        /// </summary>
        private void OnStepPickedCb(int currentSelection)
        {
            if (this.OnStepSwitched != null)
                this.OnStepSwitched.Invoke(this.CurrentSelection);
        }
    }
}

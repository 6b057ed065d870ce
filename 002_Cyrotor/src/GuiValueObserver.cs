/*
 * Base for components that react to a GuiValueController. Bind subscribes OnValueChanged to
 * ValueChanged, Unbind removes it, and Awake caches the AgeTransform that subclasses modify.
 * Unbind needs a prior Bind, since it uses the stored controller.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiValueObserver : GuiBehaviour
{
    public AgeTransform TargetAgeTransform { get; private set; }

    public GuiValueController ValueController { get; private set; }

    public void Bind(GuiValueController valueController)
    {
        this.ValueController = valueController;
        this.ValueController.ValueChanged += this.OnValueChanged;
    }

    public void Unbind()
    {
        this.ValueController.ValueChanged -= this.OnValueChanged;
        this.ValueController = null;
    }

    protected override void Awake()
    {
        base.Awake();
        this.TargetAgeTransform = base.GetComponent<AgeTransform>();
    }

    /// <summary>
    /// Called with each value the controller raises. The base does nothing.
    /// </summary>
    protected virtual void OnValueChanged(float value)
    {

    }
}

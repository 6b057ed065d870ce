/*
 * Base type for one effect of a law: Apply and Cancel run the subclass hook first and only then
 * update IsActive, so if the hook throws, the flag keeps its old value.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Serialization;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation;


using Cyrotor.Unity.Framework;


using Diagnostics = Cyrotor.Diagnostics;

public abstract class LawEffect
{
	protected LawEffect()
	{
	}

	[XmlIgnore]
    public bool IsActive { get; private set; }

    public void Apply(Senate senate, ActiveLaw activeLaw)
    {
        this.OnApply(senate, activeLaw);
        this.IsActive = true;
    }

    public void Cancel(Senate senate, ActiveLaw activeLaw)
    {
        this.OnCancel(senate, activeLaw);
        this.IsActive = false;
    }

    protected abstract void OnApply(Senate senate, ActiveLaw activeLaw);

    protected abstract void OnCancel(Senate senate, ActiveLaw activeLaw);
}

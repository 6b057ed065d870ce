/*
 * Abstract base for sub effects that take a parameter. Subclasses supply the parameter check, the
 * possible parameters, the description, the title and the parameterized ApplyEffect. When used as
 * an ordinary term effect, the plain overrides look up the parameter stored on the exchange under
 * this effect's Name. They pass that parameter on, or null when there is none.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class ContextualDiplomaticTermSubDynamicEffect : ContextualDiplomaticTermEffect
{
	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

	/// <summary>
	/// XML form of Name; setting it converts the string to a StaticString.
	/// </summary>
	[XmlAttribute(AttributeName = "Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	public abstract bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter);

	public abstract void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters);

	public abstract void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions);

	public abstract void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter);

	/// <summary>
	/// By default the parameter is ignored and the parameterless IsValid decides.
	/// </summary>
	public virtual bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos, object parameter)
	{
		return this.IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos);
	}

	public abstract string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context);

	/// <summary>
	/// Used as a plain effect, a sub effect takes the parameter the exchange chose under its name,
	/// or none.
	/// </summary>
	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		// With no exchange, the choosing empire also stands in as the first empire, and the
		// parameter is null.
		this.ApplyEffect((exchange != null) ? exchange.FirstEmpire : empireWithChoice, empireWithChoice, otherEmpire, context, this.GetExchangeParameter(exchange));
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		this.FillEffectDescriptions(empireWithChoice, otherEmpire, context, this.GetExchangeParameter(exchange), effectDescriptions);
	}

	/// <summary>
	/// Returns null when the exchange is null or holds no dynamic effect context under this Name.
	/// </summary>
	private object GetExchangeParameter(ContextualDiplomaticExchange exchange)
	{
		ContextualDiplomaticTermDynamicEffectContext dynamicEffectContext;
		if (exchange != null && exchange.TryGetDynamicEffectContext(this.Name, out dynamicEffectContext))
		{
			return dynamicEffectContext.Parameter;
		}
		return null;
	}
}

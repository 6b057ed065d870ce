/*
 * Tracks one aspiration of a population and keeps exactly one of its two effect sets, fulfilled or
 * unfulfilled, applied as descriptors on that population. RefreshAspirationFulfillment evaluates
 * the fulfillment conditions, and SetAspirationFulfilled swaps the effect sets, refreshes the
 * population and raises StatusChanged only when the state actually changes. Only the flag and the
 * definition are serialized, so after loading, Load must reattach the population before effects
 * are initialised or removed.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Runtime.CompilerServices;

public class PopulationActiveAspiration : IDisposable, ISerializable
{
	private bool disposed;

	public Population Population { get; private set; }

	public PopulationAspirationDefinition AspirationDefinition { get; private set; }

	public bool IsAspirationFulfilled { get; private set; }

	public event EventHandler<PopulationActiveAspirationStatusChangedEventArgs> StatusChanged;

	public PopulationActiveAspiration(Population population, PopulationAspirationDefinition aspiration)
	{
		AspirationDefinition = aspiration;
		Population = population;
		IsAspirationFulfilled = false;
	}

	protected PopulationActiveAspiration()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The population is not saved and must be supplied through Load.
		IsAspirationFulfilled = serializer.SerializeAttribute<bool>("IsAspirationFulfilled", IsAspirationFulfilled);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition goes through a serializer backed by the aspiration database, and the
		// returned element replaces AspirationDefinition when loading.
		DatabaseElementSerializer<PopulationAspirationDefinition> element = new DatabaseElementSerializer<PopulationAspirationDefinition>(AspirationDefinition, Databases.GetDatabase<PopulationAspirationDefinition>(false));
		AspirationDefinition = (PopulationAspirationDefinition)serializer.SerializeElement("Aspiration", element);
	}

	public void Dispose()
	{
		Dispose(disposing: true);
	}

	public void Load(Population population)
	{
		if (population == null)
		{
			// Refuses a null population, because every effect method dereferences Population.
			throw new NullReferenceException("population");
		}
		Population = population;
	}

	/// <summary>
	/// Applies the set that matches the current state.
	/// </summary>
	public void InitAspirationEffects(bool autoRefresh = false)
	{
		ApplyAspirationEffects(IsAspirationFulfilled ? AspirationDefinition.FulfilledEffects : AspirationDefinition.UnfulfilledEffects);
		if (autoRefresh)
		{
			Population.Refresh(false);
		}
	}

	/// <summary>
	/// Removes the set that matches the current flag, mirroring InitAspirationEffects, and leaves
	/// the flag unchanged.
	/// </summary>
	public void RemoveAspirationEffects(bool autoRefresh = false)
	{
		if (!IsAspirationFulfilled)
		{
			UnapplyAspirationEffects(AspirationDefinition.UnfulfilledEffects);
		}
		else
		{
			UnapplyAspirationEffects(AspirationDefinition.FulfilledEffects);
		}
		if (autoRefresh)
		{
			Population.Refresh(false);
		}
	}

	public void RefreshAspirationFulfillment(PrerequisiteContext context)
	{
		// The conditions are checked on every call, but effects and events change only when the
		// result differs from the stored flag.
		if (AspirationDefinition.CheckFulfillmentConditions(context))
		{
			SetAspirationFulfilled(fulfilled: true);
		}
		else
		{
			SetAspirationFulfilled(fulfilled: false);
		}
	}

	private void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			Population = null;
			AspirationDefinition = null;
		}
	}

	/// <summary>
	/// The old set is removed using the old flag before the flag is updated, then the new set is
	/// applied; for example, going from false to true removes UnfulfilledEffects and adds
	/// FulfilledEffects, followed by one refresh and one event.
	/// </summary>
	private void SetAspirationFulfilled(bool fulfilled)
	{
		if (IsAspirationFulfilled != fulfilled)
		{
			if (!IsAspirationFulfilled)
			{
				UnapplyAspirationEffects(AspirationDefinition.UnfulfilledEffects);
			}
			else
			{
				UnapplyAspirationEffects(AspirationDefinition.FulfilledEffects);
			}
			IsAspirationFulfilled = fulfilled;
			if (!IsAspirationFulfilled)
			{
				ApplyAspirationEffects(AspirationDefinition.UnfulfilledEffects);
			}
			else
			{
				ApplyAspirationEffects(AspirationDefinition.FulfilledEffects);
			}
			Population.Refresh(false);
			OnStatusChanged();
		}
	}

	private void ApplyAspirationEffects(PopulationAspirationEffectDefinition[] aspirationEffects)
	{
		// A null effect array means no effects; descriptors are added without a refresh, so
		// callers must refresh.
		if (aspirationEffects == null)
		{
			return;
		}
		for (int i = 0; i < aspirationEffects.Length; i++)
		{
			foreach (SimulationDescriptor descriptor in aspirationEffects[i].GetDescriptors())
			{
				Population.AddDescriptor(descriptor, false);
			}
		}
	}

	private void UnapplyAspirationEffects(PopulationAspirationEffectDefinition[] aspirationEffects)
	{
		if (aspirationEffects == null)
		{
			return;
		}
		for (int i = 0; i < aspirationEffects.Length; i++)
		{
			foreach (SimulationDescriptor descriptor in aspirationEffects[i].GetDescriptors())
			{
				Population.RemoveDescriptor(descriptor);
			}
		}
	}

	private void OnStatusChanged()
	{
		PopulationActiveAspirationStatusChangedEventArgs.StatusType status = PopulationActiveAspirationStatusChangedEventArgs.StatusType.Unfulfilled;
		if (IsAspirationFulfilled)
		{
			status = PopulationActiveAspirationStatusChangedEventArgs.StatusType.Fulfilled;
		}
		if (this.StatusChanged != null)
		{
			this.StatusChanged(this, new PopulationActiveAspirationStatusChangedEventArgs(this, status));
		}
	}
}

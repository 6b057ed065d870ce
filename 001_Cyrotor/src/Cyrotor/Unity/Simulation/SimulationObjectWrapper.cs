using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// Base of the game's simulated entities (empires, fleets, planets...): it owns one
	/// SimulationObject and hands on to it, and its children are wrappers whose objects are children
	/// of its object.
	/// </summary>
	public class SimulationObjectWrapper : ISerializable, IXmlSerializable, IDisposable
	{
		protected bool disposed;

		/// <summary>
		/// For serialization: the object is read by SerializeAttributes.
		/// </summary>
		protected SimulationObjectWrapper()
		{
		}

		public SimulationObjectWrapper(StaticString name)
			: this(name, ModifierForwardType.Both)
		{
		}

		public SimulationObjectWrapper(StaticString name, ModifierForwardType modifierForward)
		{
			this.SimulationObject = new SimulationObject(name);
			this.SimulationObject.ModifierForward = modifierForward;
		}

		public delegate void PropertiesRefreshedEventHandler(object sender);

		/// <summary>
		/// Raised when a descriptor is added or removed, with the descriptor as element.
		/// </summary>
		public event CollectionChangeEventHandler DescriptorCollectionChanged;

		/// <summary>
		/// Raised by Refresh unless it is silent.
		/// </summary>
		public event PropertiesRefreshedEventHandler Refreshed;

		public virtual StaticString Name
		{
			get { return this.SimulationObject != null ? this.SimulationObject.Name : StaticString.Empty; }
		}

		public SimulationObject SimulationObject { get; protected set; }

		/// <summary>
		/// A wrapper stands for its object wherever an object is expected.
		/// </summary>
		public static implicit operator SimulationObject(SimulationObjectWrapper wrapper)
		{
			return wrapper != null ? wrapper.SimulationObject : null;
		}

		public void AddChild(SimulationObjectWrapper child)
		{
			this.SimulationObject.AddChild(child.SimulationObject);
		}

		/// <summary>
		/// A silent add raises no DescriptorCollectionChanged; neither refreshes the object.
		/// </summary>
		public virtual void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
		{
			this.SimulationObject.AddDescriptor(descriptor);
			if (!silent)
			{
				this.OnDescriptorCollectionChanged(CollectionChangeAction.Add, descriptor);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void FillDescriptorListFromType(StaticString type, ref List<SimulationDescriptor> descriptors)
		{
			this.SimulationObject.FillDescriptorListFromType(type, ref descriptors);
		}

		public void FillDescriptorNameListFromType(StaticString type, ref List<StaticString> descriptorNames)
		{
			this.SimulationObject.FillDescriptorNameListFromType(type, ref descriptorNames);
		}

		public SimulationDescriptor GetDescriptorFromType(StaticString type)
		{
			return this.SimulationObject.GetDescriptorFromType(type);
		}

		public StaticString GetDescriptorNameFromType(StaticString type)
		{
			return this.SimulationObject.GetDescriptorNameFromType(type);
		}

		public float GetPropertyBaseValue(StaticString propertyName)
		{
			return this.SimulationObject.GetPropertyBaseValue(propertyName);
		}

		public float GetPropertyValue(StaticString propertyName)
		{
			return this.SimulationObject.GetPropertyValue(propertyName);
		}

		/// <summary>
		/// The value converted to T (a number type).
		/// </summary>
		public T GetPropertyValue<T>(StaticString propertyName)
		{
			return (T)Convert.ChangeType(this.GetPropertyValue(propertyName), typeof(T));
		}

		public SimulationDescriptor[] GetSimulationDescriptors()
		{
			List<SimulationDescriptorHolder> descriptorHolders = this.SimulationObject.DescriptorHolders;
			SimulationDescriptor[] descriptors = new SimulationDescriptor[descriptorHolders.Count];
			for (int i = 0; i < descriptors.Length; i++)
			{
				descriptors[i] = descriptorHolders[i].Descriptor;
			}
			return descriptors;
		}

		public Tags GetTags()
		{
			return this.SimulationObject.Tags;
		}

		public bool HasProperty(StaticString propertyName)
		{
			return this.SimulationObject.ContainsProperty(propertyName);
		}

		public virtual void ReadXml(XmlReader reader)
		{
			this.SimulationObject = new SimulationObject(StaticString.Empty);
			this.SimulationObject.ReadXml(reader);
		}

		public virtual void Refresh(bool silent = false)
		{
			this.SimulationObject.Refresh();
			if (!silent)
			{
				this.OnRefreshed();
			}
		}

		public void RemoveChild(SimulationObjectWrapper child)
		{
			this.SimulationObject.RemoveChild(child.SimulationObject);
		}

		public virtual void RemoveDescriptor(SimulationDescriptor descriptor)
		{
			if (this.SimulationObject.RemoveDescriptor(descriptor))
			{
				this.OnDescriptorCollectionChanged(CollectionChangeAction.Remove, descriptor);
			}
		}

		public virtual void RemoveDescriptorByName(StaticString descriptorName)
		{
			SimulationDescriptor descriptor = this.SimulationObject.RemoveDescriptorByName(descriptorName);
			if (descriptor != null)
			{
				this.OnDescriptorCollectionChanged(CollectionChangeAction.Remove, descriptor);
			}
		}

		public void RemoveDescriptorByType(StaticString descriptorType)
		{
			if (this.SimulationObject.RemoveDescriptorsByType(descriptorType))
			{
				this.OnDescriptorCollectionChanged(CollectionChangeAction.Refresh, null);
			}
		}

		/// <summary>
		/// The object must not have a parent yet (see SimulationObject.Rename).
		/// </summary>
		public void Rename(StaticString newName)
		{
			this.SimulationObject.Rename(newName);
		}

		/// <summary>
		/// The attributes are the wrapper's own (a planet's name...): the simulation object is an element of its own.
		/// </summary>
		public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.SimulationObject = serializer.SerializeElement<SimulationObject>("SimulationObject", this.SimulationObject);
		}

		public virtual void SetPropertyBaseValue(StaticString propertyName, float value)
		{
			this.SimulationObject.SetPropertyBaseValue(propertyName, value);
		}

		/// <summary>
		/// Sets a base value given in another number type.
		/// </summary>
		public void SetPropertyBaseValue<T>(StaticString propertyName, T value)
		{
			this.SetPropertyBaseValue(propertyName, Convert.ToSingle(value));
		}

		/// <summary>
		/// Replaces the descriptors of the same type by this one.
		/// </summary>
		public virtual void SwapDescriptor(SimulationDescriptor descriptor)
		{
			this.RemoveDescriptorByType(descriptor.Type);
			this.AddDescriptor(descriptor);
		}

		public override string ToString()
		{
			return this.Name.ToString();
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			this.SimulationObject.WriteXml(writer);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && this.SimulationObject != null)
			{
				this.SimulationObject.Dispose();
				this.SimulationObject = null;
			}
			this.disposed = true;
		}

		protected void OnDescriptorCollectionChanged(CollectionChangeAction action, SimulationDescriptor descriptor)
		{
			CollectionChangeEventHandler descriptorCollectionChanged = this.DescriptorCollectionChanged;
			if (descriptorCollectionChanged != null)
			{
				descriptorCollectionChanged(this, new CollectionChangeEventArgs(action, descriptor));
			}
		}

		protected virtual void OnRefreshed()
		{
			PropertiesRefreshedEventHandler refreshed = this.Refreshed;
			if (refreshed != null)
			{
				refreshed(this);
			}
		}
	}
}

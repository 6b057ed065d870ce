/*
 * Holds one simulated numeric property of an object: its descriptor, the settings copied from that
 * descriptor, the modifier providers that act on it, and two reference-counted lists of dependency
 * edges to properties on other SimulationObject instances. Subclasses supply the base and computed
 * values through the abstract BaseValue, Value and CloneProperty members. When
 * SimulationPropertyRefreshContext recomputes the value, it reads the cached composition, sealing
 * and rounding fields and walks InternalModifierProviders. The two Update methods keep one entry
 * per (object, name handle) pair and count repeated adds, so each add must be matched by a remove
 * before the edge disappears. Dispose drops the descriptor and empties and nulls all four lists.
 */
using System.Collections.Generic;
using System;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Collections;

namespace Cyrotor.Unity.Simulation
{
	public abstract class SimulationProperty : System.IEquatable<SimulationProperty>, System.IComparable<StaticString>
	{
		/// <summary>
		/// Interned name handle copied from the descriptor. CompareTo orders properties by this
		/// number, not by the text of the name.
		/// </summary>
		internal int InternalPropertyNameHandle;
        internal System.Collections.Generic.List<PropertyDependency> PropertyWhichDependOnMe;
        internal List<PropertyDependency> PropertyFromWhichIDepend;

        /// <summary>
        /// Modifier providers that SimulationPropertyRefreshContext.Process applies in list order.
        /// Null means the property has no modifiers, and the modifier loop is skipped.
        /// </summary>
        internal FastList_Provider InternalModifierProviders;
        /// <summary>
        /// Runs parallel to InternalModifierProviders: the delta-reporting Process reads entry i
        /// together with provider i, so both lists must keep the same order and length.
        /// </summary>
        internal FastList<int> InternalModifierProviderPathIndex;        

        internal SimulationPropertyDescriptor InternalPropertyDescriptor;
        /// <summary>
        /// If this property has been refresh by a Modifier which has a filter on tag
        /// </summary>
        internal int ModifierWithTagRefreshCount = 0;
        
        
        //Descriptor parirings
        internal SimulationPropertyComposition InternalComposition;
        internal SimulationPropertyRoundingFunction InternalRoundingFunction;
        internal bool InternalIsSealed;
        
        protected internal float ComputedValue = 0f;
        public abstract float BaseValue
        {
            get;
            internal set;
        }

        public abstract float Value
        {
            get;
            set;
        }

        public abstract void CloneProperty(SimulationProperty propertyToClone);
		
        internal int OrderedIndex = -1;

		public SimulationProperty(SimulationPropertyDescriptor propertyDescriptor)
		{
			this.InternalPropertyDescriptor = propertyDescriptor;
			this.InternalPropertyNameHandle = propertyDescriptor.InternalNameHandle;
            // Composition, rounding and sealing are copied once here. The returning Process
            // overload reads these copies, so it does not see later changes on the descriptor; the
            // delta-reporting overload reads sealing and rounding from the descriptor itself.
            this.InternalComposition = propertyDescriptor.Composition;
            this.InternalRoundingFunction = propertyDescriptor.RoundingFunction;
            this.InternalIsSealed = propertyDescriptor.IsSealed;
		}

        ~SimulationProperty()
        {
        }

        public virtual bool IsSerializable
		{
			get
			{
				return false;
			}
		}

        public FastList_Provider ModifierProviders
        {
            get
            {
                return this.InternalModifierProviders;
            }
        }

		public StaticString Name
		{
			get
			{
				// Reads through the descriptor, so after Dispose has set the descriptor to null
				// this getter throws NullReferenceException.
				return this.PropertyDescriptor.InternalName;
			}
		}

        public SimulationPropertyDescriptor PropertyDescriptor
        {
            get
            {
                return this.InternalPropertyDescriptor;
            }
        }

		/// <summary>
		/// Compares interned handles, not text. For example, a property with handle 3 against a
		/// name with handle 7 returns -1, and equal handles return 0.
		/// </summary>
		public int CompareTo(StaticString otherName)
		{
			if (this.InternalPropertyNameHandle > otherName.Handle)
				return 1;
			else if (this.InternalPropertyNameHandle < otherName.Handle)
				return -1;
			return 0;
		}

        /// <summary>
        /// Each list is cleared before it is dropped, so any caller still holding the same
        /// instance, such as the one returned by ModifierProviders, sees it empty. Null lists are
        /// skipped, so a second Dispose does not throw.
        /// </summary>
        public virtual void Dispose()
        {
            this.InternalPropertyDescriptor = null;
            if (this.InternalModifierProviders != null)
            {
                this.InternalModifierProviders.Clear();
                this.InternalModifierProviders = null;
            }
            if (this.InternalModifierProviderPathIndex != null)
            {
                this.InternalModifierProviderPathIndex.Clear();
                this.InternalModifierProviderPathIndex = null;
            }
            if (this.PropertyWhichDependOnMe != null)
            {
                this.PropertyWhichDependOnMe.Clear();
                this.PropertyWhichDependOnMe = null;
            }
            if (this.PropertyFromWhichIDepend != null)
            {
                this.PropertyFromWhichIDepend.Clear();
                this.PropertyFromWhichIDepend = null;
            }
        }

        #region IEquatable<SimulationProperty> Members

        public bool Equals(SimulationProperty other)
        {
            // Compares references only: two distinct property objects with the same name and
            // values are not equal.
            return (this == other);
        }

        #endregion


        /// <summary>
        /// Serialization stores BaseValue, not the computed Value, so a saved value excludes
        /// composition and modifiers.
        /// </summary>
        internal virtual float GetSerializedValue()
        {
            return this.BaseValue;
        }

        internal virtual void SetSerializedBaseValue(float value)
        {
            this.BaseValue = value;
        }

        /// <summary>
        /// This method is to abstract PropertyWhichDependOnMe of SimulationObject 
        /// been a dictionnary of extra property
        /// </summary>
        /// <param name="dependency"></param>
        /// <param name="propertyToRefreshHandle"></param>
        /// <param name="add"></param>
        internal void UpdatePropertyWhichDependOnMe(SimulationObject dependency, int propertyToRefreshHandle, bool add)
        {
            // An edge is identified by the object reference together with the name handle. Adding
            // a known pair raises its Reference instead of adding a second entry. For example,
            // adding (A, 5) twice leaves one entry with Reference 2; one remove lowers it to 1 and
            // a second remove deletes it.
            if (add)
            {
                if (PropertyWhichDependOnMe == null)
                {
                    PropertyWhichDependOnMe = new List<PropertyDependency>();
                }
                //reference counting
                for (int i = 0, count = PropertyWhichDependOnMe.Count; i < count; ++i)
                {
                    var kvp = PropertyWhichDependOnMe[i];
                    if (kvp.OtherObject == dependency && kvp.PropertyNameHandle == propertyToRefreshHandle)
                    {
                        // The entry is rebuilt and written back at index i rather than edited in
                        // place, and the method returns at once so the loop stops at the first
                        // match.
                        PropertyWhichDependOnMe[i] = new PropertyDependency() { OtherObject = dependency, PropertyNameHandle = propertyToRefreshHandle, Reference = kvp.Reference + 1 };
                        return;
                    }
                }
                PropertyWhichDependOnMe.Add(new PropertyDependency() { OtherObject = dependency, PropertyNameHandle = propertyToRefreshHandle, Reference = 1 });
                return;
            }
            else
            { //remove
                // If no edge was ever added, the list is still null and a remove does nothing.
                if (PropertyWhichDependOnMe != null)
                {
                    for (int i = 0, count = PropertyWhichDependOnMe.Count; i < count; ++i)
                    {
                        PropertyDependency kvp = PropertyWhichDependOnMe[i];
                        if (kvp.OtherObject == dependency && kvp.PropertyNameHandle == propertyToRefreshHandle)
                        {
                            // Removal drops the entry once its count would fall below 1. An
                            // edge added once (Reference 1) goes away on its first remove.
                            // Removing an unknown pair does nothing.
                            if (kvp.Reference <= 1)
                            {
                                // RemoveAt inside the loop is safe only because the method returns
                                // right after it.
                                PropertyWhichDependOnMe.RemoveAt(i);
                            }
                            else
                            {
                                PropertyWhichDependOnMe[i] = new PropertyDependency() { OtherObject = dependency, PropertyNameHandle = propertyToRefreshHandle, Reference = kvp.Reference - 1 };
                            }
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// This method is to abstract PropertyFromWhichIDepend of SimulationObject 
        /// been a dictionnary of extra property
        /// </summary>
        /// <param name="dependency"></param>
        /// <param name="propertyToRefreshHandle"></param>
        /// <param name="add"></param>
        internal void UpdatePropertyFromWhichIDepend(SimulationObject dependency, int propertyToRefreshHandle, bool add)
        {
            // Mirrors UpdatePropertyWhichDependOnMe for edges pointing the other way, with the
            // same lazy creation of the list on the first add and the same reference counting.
            if (add)
            {
                if (PropertyFromWhichIDepend == null)
                {
                    PropertyFromWhichIDepend = new List<PropertyDependency>();
                }
                //reference counting
                for (int i = 0, count = PropertyFromWhichIDepend.Count; i < count; ++i)
                {
                    var kvp = PropertyFromWhichIDepend[i];
                    if (kvp.OtherObject == dependency && kvp.PropertyNameHandle == propertyToRefreshHandle)
                    {
                        PropertyFromWhichIDepend[i] = new PropertyDependency() { OtherObject = dependency, PropertyNameHandle = propertyToRefreshHandle, Reference = kvp.Reference + 1 };
                        return;
                    }
                }
                PropertyFromWhichIDepend.Add(new PropertyDependency() { OtherObject = dependency, PropertyNameHandle = propertyToRefreshHandle, Reference = 1 });
                return;
            }
            else
            { //remove
                if (PropertyFromWhichIDepend != null)
                {
                    for (int i = 0, count = PropertyFromWhichIDepend.Count; i < count; ++i)
                    {
                        PropertyDependency kvp = PropertyFromWhichIDepend[i];
                        if (kvp.OtherObject == dependency && kvp.PropertyNameHandle == propertyToRefreshHandle)
                        {
                            // Same rule as the other list: an entry with Reference 1 is
                            // deleted on its first remove.
                            if (kvp.Reference <= 1)
                            {
                                PropertyFromWhichIDepend.RemoveAt(i);
                            }
                            else
                            {
                                PropertyFromWhichIDepend[i] = new PropertyDependency() { OtherObject = dependency, PropertyNameHandle = propertyToRefreshHandle, Reference = kvp.Reference - 1 };
                            }
                            return;
                        }
                    }
                }
            }
        }




	}
}

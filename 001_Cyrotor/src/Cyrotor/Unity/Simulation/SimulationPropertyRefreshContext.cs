/*
 * Computes a property's value for one SimulationObject: it starts from BaseValue, folds in the
 * same property of the children under the composition rule, applies the modifier providers by
 * priority, then rounds. Contexts are pooled in static state guarded by a lock on the per-request
 * array. Each request id owns a stack of contexts, firstEmpty tracks the lowest free id, and freed
 * contexts return to contextPool with InternalRequestId set to -1. A caller takes a context from
 * GetContext and then calls one Process overload, which releases the context at the end. If
 * GetContext finds the top context still computing, it pushes a fresh one for the nested refresh.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation.Advanced;
using SimulationModifierOperation = Cyrotor.Unity.Simulation.SimulationModifierDescriptor.ModifierOperation;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyRefreshContext
	{
		/// <summary>
		/// Index into propertyContextStackByRequest for the request this context serves. The value
		/// -1 marks a pooled context, which is what the slot scan in GetContext tests.
		/// </summary>
		internal int InternalRequestId = 0xFF;
		internal float InternalCurrentValue = 0f;
		
		//Write only, used for some Modifier like Proportional Delta
		internal float InternalPercentBaseValue = 0f;
		
		/// <summary>
		/// Use to detect cyclic computing
		/// </summary>
		private bool isComputing = false;
		
		static private System.Collections.Generic.Stack<SimulationPropertyRefreshContext> contextPool = new System.Collections.Generic.Stack<SimulationPropertyRefreshContext>();
		/// <summary>
		/// One stack of contexts per request id, grown by doubling. A slot counts as free when its
		/// stack is null, empty or topped by a pooled context.
		/// </summary>
		static private System.Collections.Generic.Stack<SimulationPropertyRefreshContext>[] propertyContextStackByRequest = new System.Collections.Generic.Stack<SimulationPropertyRefreshContext>[8];
		/// <summary>
		/// The lowest request id that GetContext with -1 hands out next. Process lowers it when it
		/// frees a lower id.
		/// </summary>
		static private int firstEmpty = 0;
		public SimulationPropertyRefreshContext(int requestId)
		{
            InternalRequestId = requestId;
		}
		
		/// <summary>
		/// Refreshcontext are pooled, so, a call to GetContext is matched with a call to Process, which gives the context back to the pool
		/// </summary>
		/// <returns>RefreshContext</returns>
		static public SimulationPropertyRefreshContext GetContext(int requestId = -1)
		{
			lock (propertyContextStackByRequest)
			{
				// With -1, a new request id is allocated. For example, with 8 slots all in use
				// firstEmpty is 8, so the array grows to 16, the caller gets id 8 and the scan
				// leaves firstEmpty at 9. Any other id must already be below the array length, or
				// indexing throws IndexOutOfRangeException.
				if (requestId == -1)
				{
					if (firstEmpty >= propertyContextStackByRequest.Length)
					{
						int newSize = System.Math.Max(propertyContextStackByRequest.Length * 2, 1);
						Array.Resize(ref propertyContextStackByRequest, newSize);
					}
					requestId = firstEmpty++;
					// Moves firstEmpty past slots whose top context still holds a request id,
					// stopping at the first free slot or at the end of the array.
					while(firstEmpty < propertyContextStackByRequest.Length)
					{
						var stack = propertyContextStackByRequest[firstEmpty];
						if (stack != null && stack.Count > 0 && stack.Peek().InternalRequestId >= 0)
						{
							firstEmpty++;
						}
						else
						{
							break;
						}
					}
				}
				var contextStack = propertyContextStackByRequest[requestId];
				if (contextStack == null)
				{
					contextStack = new System.Collections.Generic.Stack<SimulationPropertyRefreshContext>();
					propertyContextStackByRequest[requestId] = contextStack;
				}
				
				SimulationPropertyRefreshContext result = null;
				// An idle top context is reused for another refresh under the same request. If it
				// is still computing, this call is nested inside it and needs a context of its
				// own.
				if (contextStack.Count > 0)
				{
					var top = contextStack.Peek();
					if (!top.isComputing)
					{
						result = top;
					}
				}

				if (result == null)
				{
					if (contextPool.Count == 0)
					{
						result = new SimulationPropertyRefreshContext(0);
					}
					else
					{
						result = contextPool.Pop();
					}
					result.InternalRequestId = requestId;
					contextStack.Push(result);
				}

				// The check runs after the push, so the 21st context stacked for one request
				// throws.
				if (contextStack.Count > 20)
				{
					throw new StackOverflowException("The simulation has a compute which use more than 20 properties. Cyclic computing or really complex one?");
				}
				return result;
			}
		}


		public float Process(SimulationProperty property, SimulationObject context)
		{
			// Marks the context busy, so a nested GetContext for the same request stacks a new
			// context instead of returning this one.
			this.isComputing = true;

			this.InternalCurrentValue = 0.0f;
			this.InternalCurrentValue = property.BaseValue;

			//Compute formal Composition
			SimulationPropertyComposition composition = property.InternalComposition;
			// Composition is skipped when the mode is None or the object forwards to its parent
			// only. Sum adds the children onto the base value, while for Minimum and Maximum the
			// first matching child replaces the base. Example with base 2 and children 3 and 4:
			// Sum gives 9, Minimum gives 3 and Maximum gives 4. If no child has the property, the
			// base value stays.
			if (composition != SimulationPropertyComposition.None && context.ModifierForward != Cyrotor.Path.ModifierForwardType.ParentOnly)
			{
				bool isFirstElementFound = composition != SimulationPropertyComposition.Sum;
				var propertyNameHandle = property.InternalPropertyNameHandle;

				var children = context.children;
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					var child = children[i];

					// Children marked ChildrenOnly, and children that lack the property, take no
					// part.
					if (!(child.ModifierForward == Cyrotor.Path.ModifierForwardType.ChildrenOnly))
					{
						var properties = child.properties;
						var index = properties.BinarySearch(propertyNameHandle);
						if (index >= 0)
						{
							// The child's property is refreshed under this same request id before
							// its Value is read.
							child.Unsafe_PropertyRefresh(index, InternalRequestId);

							var childValue = properties.Data[index].Value;
							if (isFirstElementFound)
							{
								isFirstElementFound = false;
								this.InternalCurrentValue = childValue;
							}
							else if (composition == SimulationPropertyComposition.Sum)
							{
								this.InternalCurrentValue += childValue;
							}
							else if (composition == SimulationPropertyComposition.Minimum)
							{
								this.InternalCurrentValue = System.Math.Min(this.InternalCurrentValue, childValue);
							}
							else if (composition == SimulationPropertyComposition.Maximum)
							{
								this.InternalCurrentValue = System.Math.Max(this.InternalCurrentValue, childValue);
							}
						}
					}
				}
			}


			// The percent base starts as the composed value. A sealed property skips both
			// modifiers and rounding and returns that value.
			this.InternalPercentBaseValue = InternalCurrentValue;
			if (!property.InternalIsSealed)
			{
				if (property.InternalModifierProviders != null)
				{
					// Providers are visited in list order, and one whose priority is below the
					// last processed priority is skipped. Each new priority resets the percent
					// base to the running value, so percentage modifiers at that level act on the
					// result of the lower levels.
					var lastPriority = float.MinValue;
					//Iterate by hand to prevent non-necessary indexation
					var providersData = property.InternalModifierProviders.Data;
					var count = property.InternalModifierProviders.Count;
					for (int i = 0; i < count; ++i)
					{
						var modifierProvider = providersData[i];
						var modifierDescriptor = modifierProvider.InternalModifierDescriptor;
						if (modifierDescriptor == null)
						{
							continue;
						}

						var priority = modifierDescriptor.InternalPriority;
						if (priority < lastPriority)
						{
							continue;
						}
						if (lastPriority != priority)
						{
							lastPriority = priority;
							this.InternalPercentBaseValue = this.InternalCurrentValue;
						}

						modifierDescriptor.Process(this, modifierProvider, context);
						
						// After a Flat modifier, lastPriority goes up by one, so later providers
						// at that same priority are skipped. For example, after a Flat at priority
						// 2, a following provider at 2 or 2.5 is ignored while one at 3 still
						// runs.
						if(modifierDescriptor.InternalOperation == SimulationModifierOperation.Flat)
						{
							lastPriority++;
						}
					}
				}

				switch (property.InternalRoundingFunction)
				{
					case SimulationPropertyRoundingFunction.None:
						break;
						
					case SimulationPropertyRoundingFunction.Ceil:
						this.InternalCurrentValue = UnityEngine.Mathf.Ceil(this.InternalCurrentValue);
						break;
						
					case SimulationPropertyRoundingFunction.Floor:
						this.InternalCurrentValue = UnityEngine.Mathf.Floor(this.InternalCurrentValue);
						break;
						
					// Mathf.Round sends halves to the even number, so 2.5 becomes 2 and 3.5
					// becomes 4.
					case SimulationPropertyRoundingFunction.Round:
						this.InternalCurrentValue = UnityEngine.Mathf.Round(this.InternalCurrentValue);
						break;
						
					default:
						break;
				}
			}
			// The result is read before release because, once the context is back in contextPool,
			// another GetContext caller can take it and overwrite InternalCurrentValue.
			var result = InternalCurrentValue;
			this.isComputing = false;
			
			lock (propertyContextStackByRequest)
			{
				var stack = propertyContextStackByRequest[InternalRequestId];
				int stackcount = stack.Count;
				// A context left above this one is pooled first: a nested context that finished
				// earlier stays on the stack for reuse. Example: root R computes, a child refresh
				// pushes N and finishes with N still on top, and a second child reuses N. When R
				// ends it pops N, finds one entry left and pools R too.
				if (stackcount > 0 && stack.Peek() != this)
				{
					var removeme = stack.Pop();
					removeme.InternalRequestId = -1;
					contextPool.Push(removeme);
					stackcount--;
				}
				// Only the last context of a request frees its id, and firstEmpty drops back to
				// that id if it is lower, so the slot can be handed out again.
				if (stackcount == 1)
				{
					if (InternalRequestId < firstEmpty)
					{
						firstEmpty = InternalRequestId;
					}
					var removeme = stack.Pop();
					removeme.InternalRequestId = -1;
					contextPool.Push(removeme);
				}
			}
			return result;
		}

		/// <summary>
		/// Compute property delta of simulation object. This method pass a forEachModifierProvider that is call everytime processing a modifier provider, passing the SimulationModifierProvider and the computed value (with formal composition, no modifier)
		/// </summary>
		/// <param name="property"></param>
		/// <param name="context"></param>
		/// <param name="forEachModifierProvider"></param>
		public void Process(SimulationProperty property, SimulationObject context, System.Action<SimulationModifierProvider, int, float> forEachModifierProvider)
		{
			// Follows the same flow as the returning overload, but reports each applied provider
			// to forEachModifierProvider, along with its entry from
			// InternalModifierProviderPathIndex and the value the modifier's Process returned; the
			// callback is invoked without a null check. Sealing, rounding, priority and operation
			// are read from the descriptors' public members instead of the cached fields. Nothing
			// is returned.
			this.isComputing = true;
			
			this.InternalCurrentValue = 0.0f;
            this.InternalCurrentValue = property.BaseValue;
			
            //Compute formal Composition
			SimulationPropertyComposition composition = property.InternalComposition;
			if (composition != SimulationPropertyComposition.None && context.ModifierForward != Cyrotor.Path.ModifierForwardType.ParentOnly)
			{
				bool isFirstElementFound = (composition != SimulationPropertyComposition.Sum);
				var propertyNameHandle = property.InternalPropertyNameHandle;
				
				for (int i = 0, count = context.Children.Count; i < count; ++i)
				{
					var child = context.Children[i];
					
					if (!(child.ModifierForward == Cyrotor.Path.ModifierForwardType.ChildrenOnly))
					{
						var propertyIndex = child.properties.BinarySearch(propertyNameHandle);
						if (propertyIndex >= 0)
						{
							child.Unsafe_PropertyRefresh(propertyIndex, InternalRequestId);
							
							var childValue = child.properties.Data[propertyIndex].Value;
							if (isFirstElementFound)
							{
								isFirstElementFound = false;
								this.InternalCurrentValue = childValue;
							}
							else if (composition == SimulationPropertyComposition.Minimum)
							{
								this.InternalCurrentValue = System.Math.Min(this.InternalCurrentValue, childValue);
							}
							else if (composition == SimulationPropertyComposition.Maximum)
							{
								this.InternalCurrentValue = System.Math.Max(this.InternalCurrentValue, childValue);
							}
							else
							{
								this.InternalCurrentValue += childValue;
							}
						}
					}
				}
			}

            this.InternalPercentBaseValue = InternalCurrentValue;
			if (!property.InternalPropertyDescriptor.IsSealed)
			{
				if (property.InternalModifierProviders != null)
				{
					float lastPriority = float.MinValue;
					//Iterate by hand to prevent non-necessary indexation
					var providersData = property.InternalModifierProviders.Data;
					int count = 0;
					count = property.InternalModifierProviders.Count;
					for(int i = 0; i < count; i++)
					{
						var modifierProvider = providersData[i];
						var modifierDescriptor = modifierProvider.InternalModifierDescriptor;
						if (modifierDescriptor == null)
						{
							continue;
						}

						var priority = modifierDescriptor.Priority;
						if (priority < lastPriority)
						{
							continue;
						}
						if (lastPriority != priority)
						{
							lastPriority = priority;
							this.InternalPercentBaseValue = this.InternalCurrentValue;
						}

						var delta = modifierDescriptor.Process(this, modifierProvider, context);
						forEachModifierProvider(modifierProvider, property.InternalModifierProviderPathIndex.Data[i], delta);
						if (modifierDescriptor.Operation == SimulationModifierOperation.Flat)
						{
							lastPriority++;
						}
					}
				}

				switch (property.InternalPropertyDescriptor.RoundingFunction)
				{
					case SimulationPropertyRoundingFunction.None:
						break;
						
					case SimulationPropertyRoundingFunction.Ceil:
						this.InternalCurrentValue = UnityEngine.Mathf.Ceil(this.InternalCurrentValue);
						break;
						
					case SimulationPropertyRoundingFunction.Floor:
						this.InternalCurrentValue = UnityEngine.Mathf.Floor(this.InternalCurrentValue);
						break;
						
					case SimulationPropertyRoundingFunction.Round:
						this.InternalCurrentValue = UnityEngine.Mathf.Round(this.InternalCurrentValue);
						break;
						
					default:
						break;
				}
			}

            this.isComputing = false;
            // Releases the context exactly as the returning overload does.
            lock (propertyContextStackByRequest)
            {
                var stack = propertyContextStackByRequest[InternalRequestId];
                int stackcount = stack.Count;
                if (stackcount > 0 && stack.Peek() != this)
                {
                    var removeme = stack.Pop();
                    removeme.InternalRequestId = -1;
                    contextPool.Push(removeme);
                    stackcount--;
                }
                if (stackcount == 1)
                {
                    if (InternalRequestId < firstEmpty)
                    {
                        firstEmpty = InternalRequestId;
                    }
                    var removeme = stack.Pop();
                    removeme.InternalRequestId = -1;
                    contextPool.Push(removeme);
                }
            }
		}

		/// <summary>
		/// Compute the formal composition of the property over the children of the simulation object. This method pass a forEachComposition that is call for every child taking part in the composition, passing the child and its value
		/// </summary>
		/// <param name="property"></param>
		/// <param name="context"></param>
		/// <param name="forEachComposition"></param>
		public void CompositionProcess(SimulationProperty property, SimulationObject context, System.Action<SimulationObject, float> forEachComposition)
		{

			//Compute formal Composition
			SimulationPropertyComposition composition = property.InternalComposition;
			// Folds the children's values with the same rules as Process and calls
			// forEachComposition, when it is not null, with each taking child and its raw value.
			// It starts from whatever InternalCurrentValue already holds, and it neither sets
			// isComputing nor touches the request stacks.
			if (composition != SimulationPropertyComposition.None && context.ModifierForward != Cyrotor.Path.ModifierForwardType.ParentOnly)
			{
				bool isFirstElementFound = (composition != SimulationPropertyComposition.Sum);
				var propertyNameHandle = property.InternalPropertyNameHandle;
				
				for (int i = 0, count = context.Children.Count; i < count; ++i)
				{
					var child = context.Children[i];
					
					if (!(child.ModifierForward == Cyrotor.Path.ModifierForwardType.ChildrenOnly))
					{
						var propertyIndex = child.properties.BinarySearch(propertyNameHandle);
						if (propertyIndex >= 0)
						{
							child.Unsafe_PropertyRefresh(propertyIndex, InternalRequestId);
							
							var childValue = child.properties.Data[propertyIndex].Value;
							if (isFirstElementFound)
							{
								isFirstElementFound = false;
								this.InternalCurrentValue = childValue;
							}
							else if (composition == SimulationPropertyComposition.Minimum)
							{
								this.InternalCurrentValue = System.Math.Min(this.InternalCurrentValue, childValue);
							}
							else if (composition == SimulationPropertyComposition.Maximum)
							{
								this.InternalCurrentValue = System.Math.Max(this.InternalCurrentValue, childValue);
							}
							else
							{
								this.InternalCurrentValue += childValue;
							}
							if (forEachComposition != null)
								forEachComposition(child, childValue);
						}
					}
				}
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace Generator
{
	/// <summary>
	/// A step of the generation, on a child of the generation manager's object; the adjuncts on
	/// the same object (validators, quantifiers, conditions, evaluators, providers) tune it.
	/// </summary>
	public abstract class Task : MonoBehaviour
	{
		/// <summary>
		/// When set, this task works on that task's output.
		/// </summary>
		public Task InputTask;

		public Item InputTarget { get; set; }

		public Item OutputTarget { get; protected set; }

		/// <summary>
		/// The items held by the input target, gathered at the start of Execute.
		/// </summary>
		public List<Item> TargetList { get; private set; }

		public Context Context
		{
			get { return this.GetComponentInParent<Context>(); }
		}

		/// <summary>
		/// Runs the task unless a validator refuses it; its output defaults to its input.
		/// </summary>
		public void Execute()
		{
			foreach (ExecutionValidator validator in this.GetComponents<ExecutionValidator>())
			{
				if (!validator.Validate())
				{
					DebugTrace.Log(string.Format("Task {0} skipped", this.name));
					return;
				}
			}

			this.TargetList = new List<Item>();
			this.InputTarget.CollectAllChildItems(this.TargetList);
			this.OutputTarget = this.InputTarget;

			foreach (Adjunct adjunct in this.GetComponents<Adjunct>())
			{
				adjunct.Initialize();
			}

			this.CoreExecution();
		}

		protected abstract void CoreExecution();
	}
}

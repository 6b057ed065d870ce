/*
 * Holds the latest AI term feedback one empire has toward another, split into general terms,
 * resources, star systems and technologies. Process replaces all four arrays from an order and
 * then raises Changed.
 */
using Cyrotor.AI.Common.DataStructure;
using System;

public class AITermFeedbackCollection
{
	public AITermFeedbackCollection() { }

	public event EventHandler Changed;

	public int MyEmpireIndex { get; set; }

	public int OtherEmpireIndex { get; set; }

	public TermFeedback[] Terms { get; set; }

	public TermFeedback[] Resources { get; set; }

	public TermFeedback[] StarSystems { get; set; }

	public TermFeedback[] Technologies { get; set; }

	public void Process(OrderUpdateAIDiplomacyTermFeedback order)
	{
		this.Terms = order.TermFeedbacks;
		this.Resources = order.ResourceFeedbacks;
		this.StarSystems = order.StarSystemFeedbacks;
		this.Technologies = order.TechnologyFeedbacks;
		// Raised only after all four arrays are replaced, so handlers see a matching set.
		if (this.Changed != null)
			this.Changed(this, EventArgs.Empty);
	}
}

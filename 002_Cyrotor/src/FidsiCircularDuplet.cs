using Cyrotor.Unity.Gui;

// Token: 0x02003FF1 RID: 16369
public class FidsiCircularDuplet : ValueDuplet
{
	// Token: 0x04008BDF RID: 35807
	public AgePrimitiveArc Arc;

	// Token: 0x04008BE0 RID: 35808
	public AgePrimitiveLineRadial Line;

	// Token: 0x04008BE1 RID: 35809
	public AgeTransform DupletGroup;
}

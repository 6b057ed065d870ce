/*
 * Carries a request to change an empire's government by definition name, and can also name the
 * government that comes next.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSwapGovernment : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderSwapGovernment";

	[Order.Flow(Order.Control.Server)]
	public StaticString DefinitionName { get; private set; }

	[Order.Flow(Order.Control.Server, IsOptional = true)]
	public StaticString NextGovernmentDefinitionName { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSwapGovernment(int empireIndex, StaticString definitionName)
		: base(empireIndex)
	{
		DefinitionName = definitionName;
	}

	/// <summary>
	/// Chains to the two-argument constructor, so the base empire index and DefinitionName are set
	/// before the next name.
	/// </summary>
	public OrderSwapGovernment(int empireIndex, StaticString definitionName, StaticString nextGovernmentDefinitionName)
		: this(empireIndex, definitionName)
	{
		NextGovernmentDefinitionName = nextGovernmentDefinitionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Both names are cast to string and written with a length prefix. Unpack reads them back
		// in the same order: the definition name first, then the next one.
		writer.Write((string)DefinitionName);
		writer.Write((string)NextGovernmentDefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		DefinitionName = reader.ReadString();
		NextGovernmentDefinitionName = reader.ReadString();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, DefinitionName: {DefinitionName}, NextGovernmentDefinitionName: {NextGovernmentDefinitionName}";
	}
}

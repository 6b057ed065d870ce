/*
 * Describes where a resource is stored, as a simulation path, and which property names hold its
 * stock, bounds, net value, count and accumulator. When Name is set, any property name still empty
 * gets a default derived from Name. Explicit XML values are accepted only when non-empty, so an
 * empty element never clears a name.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
public class ResourceLocationDefinition
{
	private StaticString name;

	public ResourceLocationDefinition()
	{
	}

	[XmlIgnore]
	public StaticString AccumulatorPropertyName { get; set; }

	[XmlIgnore]
	public SimulationPath LocationPath { get; set; }

	[XmlIgnore]
	public StaticString MaximumResourceStockPropertyName { get; set; }

	[XmlIgnore]
	public StaticString MinimumResourceStockPropertyName { get; set; }

	[XmlIgnore]
	public StaticString Name
	{
		get
		{
			return this.name;
		}
	}

	[XmlIgnore]
	public StaticString NetResourcePropertyName { get; set; }

	[XmlIgnore]
	public StaticString ResourceCountPropertyName { get; set; }

	[XmlIgnore]
	public StaticString ResourceStockPropertyName { get; set; }

	[XmlElement("AccumulatorPropertyName")]
	public string XmlSerializableAccumulatorPropertyName
	{
		get
		{
			return this.AccumulatorPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.AccumulatorPropertyName = value;
			}
		}
	}

	/// <summary>
	/// The setter always builds a new SimulationPath, even from an empty value; the getter needs
	/// LocationPath to be set.
	/// </summary>
	[XmlAttribute("LocationPath")]
	public string XmlSerializableLocationPath
	{
		get
		{
			return this.LocationPath.ToString();
		}
		set
		{
			this.LocationPath = new SimulationPath(value);
		}
	}

	[XmlElement("MaximumStockPropertyName")]
	public string XmlSerializableMaximumResourceStockPropertyName
	{
		get
		{
			return this.MaximumResourceStockPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.MaximumResourceStockPropertyName = value;
			}
		}
	}

	[XmlElement("MinimumStockPropertyName")]
	public string XmlSerializableMinimumResourceStockPropertyName
	{
		get
		{
			return this.MinimumResourceStockPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.MinimumResourceStockPropertyName = value;
			}
		}
	}

	[XmlElement("CountPropertyName")]
	public string XmlSerializableResourceCountPropertyName
	{
		get
		{
			return this.ResourceCountPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.ResourceCountPropertyName = value;
			}
		}
	}

	[XmlElement("NetPropertyName")]
	public string XmlSerializableResourceNetPropertyName
	{
		get
		{
			return this.NetResourcePropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.NetResourcePropertyName = value;
			}
		}
	}

	[XmlElement("StockPropertyName")]
	public string XmlSerializableResourceStockPropertyNamePropertyName
	{
		get
		{
			return this.ResourceStockPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.ResourceStockPropertyName = value;
			}
		}
	}

	/// <summary>
	/// Setting the name from XML also fills in default property names for any that are still unset.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.name;
		}
		set
		{
			this.name = value;
			this.InititializeResourceLocationDefinition();
		}
	}

	/// <summary>
	/// Defaults are written only where a property is still empty, so a value set before Name is
	/// kept. A non-empty element set after Name replaces the default through its own setter.
	/// </summary>
	private void InititializeResourceLocationDefinition()
	{
		if (!StaticString.IsNullOrEmpty(this.Name))
		{
			if (StaticString.IsNullOrEmpty(this.MaximumResourceStockPropertyName))
			{
				// For the name "Dust", this gives MaximumDustStock, MinimumDustStock, NetDust,
				// DustStock and DustCount.
				this.MaximumResourceStockPropertyName = "Maximum" + this.Name + "Stock";
			}
			if (StaticString.IsNullOrEmpty(this.MinimumResourceStockPropertyName))
			{
				this.MinimumResourceStockPropertyName = "Minimum" + this.Name + "Stock";
			}
			if (StaticString.IsNullOrEmpty(this.NetResourcePropertyName))
			{
				this.NetResourcePropertyName = "Net" + this.Name;
			}
			if (StaticString.IsNullOrEmpty(this.ResourceStockPropertyName))
			{
				this.ResourceStockPropertyName = this.Name + "Stock";
			}
			if (StaticString.IsNullOrEmpty(this.ResourceCountPropertyName))
			{
				this.ResourceCountPropertyName = this.Name + "Count";
			}
		}
	}
}

using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base cell. Its width comes from the column width, and its value is read by reflection from the
/// row object's property named by the column. That value becomes Comparable for sorting.
/// </summary>
public class GuiTableCell : GuiBehaviour
{
	public AgeTooltip Tooltip;

	protected PropertyInfo property;

	protected PropertyInfo descriptionProperty;

	protected IComparable comparable;

	protected object data;

	public TableGuiElement.ColumnInfo ColumnInfo { get; private set; }

	public virtual int SortInversion
	{
		get
		{
			return -1;
		}
		protected set
		{
		}
	}

	public virtual bool ReflectionBased
	{
		get
		{
			return true;
		}
	}

	public IComparable Comparable { get; set; }

	public GameObject Client { get; set; }

	public GameObject MotherClient { get; set; }

	public bool Shown { get; private set; }

	public virtual void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		// Floored so that fractional upscale factors still give whole-pixel widths.
		base.AgeTransform.Width = Mathf.Floor(columnInfo.Width * AgeUtils.CurrentUpscaleFactor());
		ColumnInfo = columnInfo;
		this.data = data;
		if (ReflectionBased)
		{
			Type type = data.GetType();
			property = type.GetProperty(ColumnInfo.Name);
			Gui.Assert(property != null, "Cannot GuiTableCell property : " + ColumnInfo.Name);
			if (!string.IsNullOrEmpty(ColumnInfo.Description))
			{
				descriptionProperty = type.GetProperty(ColumnInfo.Description);
				Gui.Assert(property != null, "Cannot GuiTableCell property : " + ColumnInfo.Name);
			}
		}
		SetComparable(data);
	}

	public virtual void Refresh()
	{
	}

	public virtual void Unbind()
	{
		data = null;
		property = null;
		descriptionProperty = null;
	}

	/// <summary>
	/// The property value must implement IComparable, otherwise the cast throws. A null value
	/// leaves Comparable null.
	/// </summary>
	public virtual void SetComparable(object data)
	{
		if (property != null)
		{
			Comparable = (IComparable)property.GetValue(data, null);
		}
		else
		{
			Comparable = null;
		}
	}

	public virtual void BeginShow()
	{
		Shown = true;
	}

	public virtual void BeginHide()
	{
		Shown = false;
	}

	private void OnClickCb(GameObject obj)
	{
		Client.SendMessage("OnCellClick", this);
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Table widget that builds one header per column and one line per row object. Lines are sorted by
/// a multi-key comparer and, when FilterMenu is set, filtered before binding.
/// </summary>
public class GuiTable : GuiBehaviour
{
	/// <summary>
	/// Wraps a row object with its enabled state. Subclasses can override OnBind to adjust the line
	/// after it has been bound.
	/// </summary>
	public class GuiTableEntry
	{
		public object Data { get; private set; }

		public bool Enabled { get; protected set; }

		public GuiTableEntry(object data, bool enabled)
		{
			Data = data;
			Enabled = enabled;
		}

		public virtual void OnBind(GuiTableLine line)
		{
			line.AgeTransform.Enable = Enabled;
		}
	}

	/// <summary>
	/// Multi-key comparer. fields[0] is the primary key and later fields break ties. orders holds
	/// +1 or -1 for the field at the same index.
	/// </summary>
	private class GuiTableLineComparer : IComparer<AgeTransform>
	{
		private List<string> fields;

		private List<int> orders;

		public GuiTableLineComparer()
		{
			fields = new List<string>();
			orders = new List<int>();
		}

		public int Compare(AgeTransform left, AgeTransform right)
		{
			GuiTableLine leftLine = left.GetComponent<GuiTableLine>();
			Gui.AssertNotNull(leftLine);
			GuiTableLine rightLine = right.GetComponent<GuiTableLine>();
			Gui.AssertNotNull(rightLine);
			return leftLine.CompareTo(rightLine, fields, orders);
		}

		/// <summary>
		/// A field that is not a sort key reports ascending (1), so every header still gets a
		/// direction.
		/// </summary>
		public int GetOrder(string field)
		{
			if (!fields.Contains(field))
			{
				return 1;
			}
			return orders[fields.IndexOf(field)];
		}

		/// <summary>
		/// Choosing the current primary field only flips its direction. Any other field moves to
		/// the front as ascending, and the earlier keys stay behind it as tie-breakers. Example:
		/// fields [A,B] with orders [-1,1], then SetSort("B"), gives [B,A] with [1,-1].
		/// </summary>
		public void SetSort(string field)
		{
			if (fields.Count > 0 && fields[0] == field)
			{
				orders[0] = -orders[0];
				return;
			}
			List<string> previousFields = fields;
			List<int> previousOrders = orders;
			// previousFields and previousOrders alias the old lists, so removing here also drops the field from what
			// is appended below. Without this the field would appear twice.
			if (fields.Contains(field))
			{
				orders.RemoveAt(fields.IndexOf(field));
				fields.Remove(field);
			}
			fields = new List<string>();
			orders = new List<int>();
			fields.Add(field);
			fields.AddRange(previousFields);
			orders.Add(1);
			orders.AddRange(previousOrders);
		}
	}

	public Transform HeaderPrefab;

	public Transform LinePrefab;

	public AgeTransform HeadersTable;

	public AgeTransform LinesTable;

	public AgeControlScrollView LinesScrollView;

	public GuiTableFilterMenu FilterMenu;

	private GuiTableLineComparer guiTableLineComparer;

	private GuiTableLine selectedLine;

	private bool interactiveCells;

	private bool autoResizeLineHeight;

	private bool canToggle;

	public event EventHandler FilterChange;

	public GameObject SelectionClient { get; private set; }

	public GuiTableLine SelectedLine
	{
		get
		{
			return selectedLine;
		}
		set
		{
			selectedLine = value;
			EnforceRadio();
		}
	}

	public TableGuiElement TableGuiElement { get; private set; }

	public string CurrentSortPropertyName { get; private set; }

	/// <summary>
	/// Total width is the sum of column widths times the upscale factor. The table is centred by
	/// anchoring its left edge at 50% and shifting it left by half the width. Example: columns 200
	/// and 300 at factor 1 give width 500 and offset -250.
	/// </summary>
	public void Bind(GameObject selectionClient, TableGuiElement tableGuiElement, bool canSelect = true, bool canToggle = true, bool interactiveCells = false, bool autoResizeLineHeight = false)
	{
		TableGuiElement = tableGuiElement;
		SelectionClient = selectionClient;
		this.interactiveCells = interactiveCells;
		this.autoResizeLineHeight = autoResizeLineHeight;
		LinesTable.Enable = canSelect;
		this.canToggle = canToggle;
		// Set through the field, not the property, so EnforceRadio does not run over lines left
		// from an earlier bind.
		selectedLine = null;
		float totalWidth = 0f;
		for (int i = 0; i < TableGuiElement.Columns.Length; i++)
		{
			totalWidth += TableGuiElement.Columns[i].Width * AgeUtils.CurrentUpscaleFactor();
		}
		base.AgeTransform.AttachLeft = true;
		base.AgeTransform.PercentLeft = 50f;
		base.AgeTransform.AttachRight = false;
		base.AgeTransform.PixelOffsetLeft = -0.5f * totalWidth;
		base.AgeTransform.Width = totalWidth;
		if (FilterMenu != null)
		{
			FilterMenu.Initialize(tableGuiElement);
		}
	}

	public void Unbind()
	{
		TableGuiElement = null;
		SelectionClient = null;
		for (int i = 0; i < LinesTable.Children.Count; i++)
		{
			GuiTableLine component = LinesTable.Children[i].GetComponent<GuiTableLine>();
			component.Unbind();
		}
		if (FilterMenu != null)
		{
			FilterMenu.Release();
		}
	}

	public void SetFirstSort(string propertyName)
	{
		CurrentSortPropertyName = propertyName;
		guiTableLineComparer.SetSort(CurrentSortPropertyName);
	}

	/// <summary>
	/// Headers are redrawn so their direction reflects the new order. Existing lines are then
	/// re-sorted without being rebound.
	/// </summary>
	public void SetSort(string propertyName)
	{
		CurrentSortPropertyName = propertyName;
		guiTableLineComparer.SetSort(propertyName);
		HeadersTable.RefreshChildrenArray(TableGuiElement.Columns, RefreshHeader);
		LinesTable.Sort();
	}

	/// <summary>
	/// Opening one column's filter switches off the toggles on all other headers, so only one
	/// filter is open at a time. The menu is anchored to the matching header.
	/// </summary>
	public void ToggleFilter(TableGuiElement.ColumnInfo columnInfo, bool state)
	{
		if (state)
		{
			FilterMenu.Unbind();
			AgeTransform ageTransform = null;
			foreach (GuiTableHeader child in HeadersTable.GetChildren<GuiTableHeader>())
			{
				if (child.PropertyName == columnInfo.Name)
				{
					ageTransform = child.AgeTransform;
				}
				else if (child.FilterToggle != null)
				{
					child.FilterToggle.State = false;
				}
			}
			FilterMenu.Bind(base.gameObject, TableGuiElement, columnInfo, ageTransform);
		}
		else
		{
			FilterMenu.Unbind(false);
		}
	}

	public void BeginShow()
	{
		SelectedLine = null;
		for (int i = 0; i < LinesTable.Children.Count; i++)
		{
			GuiTableLine component = LinesTable.Children[i].GetComponent<GuiTableLine>();
			component.BeginShow();
		}
		if (FilterMenu != null)
		{
			FilterMenu.Unbind();
		}
	}

	public void BeginHide()
	{
		for (int i = 0; i < LinesTable.Children.Count; i++)
		{
			GuiTableLine component = LinesTable.Children[i].GetComponent<GuiTableLine>();
			component.BeginHide();
		}
	}

	public void EndHide()
	{
		for (int i = 0; i < LinesTable.Children.Count; i++)
		{
			GuiTableLine component = LinesTable.Children[i].GetComponent<GuiTableLine>();
			component.Unbind();
		}
		foreach (GuiTableHeader child in HeadersTable.GetChildren<GuiTableHeader>(true))
		{
			if (child.FilterToggle != null)
			{
				child.FilterToggle.State = false;
			}
		}
		if (FilterMenu != null)
		{
			FilterMenu.Unbind();
		}
	}

	/// <summary>
	/// The caller's objects list is changed in place: rows rejected by the filter are removed from
	/// it.
	/// </summary>
	public void Refresh(List<object> objects, List<object> disabledObjects, object selectedObject = null)
	{
		PreRefresh();
		if (FilterMenu != null)
		{
			for (int objectIndex = objects.Count - 1; objectIndex >= 0; objectIndex--)
			{
				if (!FilterData(objects[objectIndex]))
				{
					objects.RemoveAt(objectIndex);
				}
			}
		}
		LinesTable.ReserveChildren(objects.Count, LinePrefab, "Line");
		LinesTable.RefreshChildrenIList(objects, RefreshLine);
		// Child index is paired with the objects index, so this must run before PostRefresh sorts
		// the lines. When disabledObjects is null, Enable is left as it was.
		if (disabledObjects != null)
		{
			for (int i = 0; i < objects.Count; i++)
			{
				if (i >= LinesTable.Children.Count)
				{
					continue;
				}
				object currentObj = objects[i];
				// Matching is by reference, not Equals.
				object disabledObj = disabledObjects.Find((object obj) => obj == currentObj);
				if (disabledObj != null)
				{
					LinesTable.Children[i].Enable = false;
				}
				else
				{
					LinesTable.Children[i].Enable = true;
				}
			}
		}
		// Selection is rebuilt from selectedObject on every refresh, compared by reference.
		foreach (GuiTableLine child in LinesTable.GetChildren<GuiTableLine>(true))
		{
			child.SelectionToggle.State = child.Data == selectedObject;
		}
		PostRefresh();
	}

	/// <summary>
	/// Filters on entry.Data and removes rejected entries from the caller's list. Each entry
	/// applies its own enabled state through OnBind.
	/// </summary>
	public void Refresh(List<GuiTableEntry> entries)
	{
		PreRefresh();
		if (FilterMenu != null)
		{
			for (int entryIndex = entries.Count - 1; entryIndex >= 0; entryIndex--)
			{
				if (!FilterData(entries[entryIndex].Data))
				{
					entries.RemoveAt(entryIndex);
				}
			}
		}
		LinesTable.ReserveChildren(entries.Count, LinePrefab, "Line");
		LinesTable.RefreshChildrenIList(entries, RefreshLineEntry);
		PostRefresh();
	}

	/// <summary>
	/// The comparer exists only after this coroutine has finished waiting. SetFirstSort, SetSort
	/// and Refresh all depend on it.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return base.Start();
		while (!HeadersTable.Initialized && !LinesTable.Initialized)
		{
			yield return null;
		}
		guiTableLineComparer = new GuiTableLineComparer();
		LinesTable.ChildrenComparer = guiTableLineComparer;
	}

	/// <summary>
	/// Radio behaviour: only the line equal to SelectedLine keeps its toggle on.
	/// </summary>
	private void EnforceRadio()
	{
		IEnumerable<GuiTableLine> children = LinesTable.GetChildren<GuiTableLine>();
		foreach (GuiTableLine item in children)
		{
			item.SelectionToggle.State = item == SelectedLine;
		}
	}

	private void RefreshHeader(AgeTransform tableItem, TableGuiElement.ColumnInfo columnInfo, int index)
	{
		GuiTableHeader component = tableItem.GetComponent<GuiTableHeader>();
		if (component != null)
		{
			int order = guiTableLineComparer.GetOrder(columnInfo.Name);
			component.Refresh(columnInfo, TableGuiElement, this, order);
		}
	}

	/// <summary>
	/// Unbinds all current lines before they are rebound. The first column becomes the sort key
	/// when none has been chosen yet.
	/// </summary>
	private void PreRefresh()
	{
		for (int i = 0; i < LinesTable.Children.Count; i++)
		{
			GuiTableLine component = LinesTable.Children[i].GetComponent<GuiTableLine>();
			component.Unbind();
		}
		if (TableGuiElement.Columns.Length != 0)
		{
			if (string.IsNullOrEmpty(CurrentSortPropertyName))
			{
				SetFirstSort(TableGuiElement.Columns[0].Name);
			}
			HeadersTable.ReserveChildren(TableGuiElement.Columns.Length, HeaderPrefab, "Header");
			HeadersTable.RefreshChildrenArray(TableGuiElement.Columns, RefreshHeader);
			HeadersTable.ArrangeChildren();
		}
	}

	/// <summary>
	/// Sorting comes after binding because the comparer compares the bound GuiTableLine components.
	/// </summary>
	private void PostRefresh()
	{
		LinesTable.Sort();
		base.AgeTransform.ArrangeChildren();
		if (LinesScrollView != null)
		{
			LinesScrollView.OnPositionRecomputed();
		}
	}

	/// <summary>
	/// A row passes only if every column that has filters accepts it. Columns whose property is
	/// missing on the row type are skipped. Non-string values reach CheckFilter as null because of
	/// the "as string" cast.
	/// </summary>
	private bool FilterData(object data)
	{
		if (FilterMenu == null)
		{
			return true;
		}
		Type type = data.GetType();
		for (int i = 0; i < TableGuiElement.Columns.Length; i++)
		{
			TableGuiElement.ColumnInfo columnInfo = TableGuiElement.Columns[i];
			if (columnInfo.Filters == null || columnInfo.Filters.Length <= 0)
			{
				continue;
			}
			string propertyName = (!string.IsNullOrEmpty(columnInfo.FilterPropertyName)) ? columnInfo.FilterPropertyName : columnInfo.Name;
			PropertyInfo property = type.GetProperty(propertyName);
			if (property != null)
			{
				string cellText = property.GetValue(data, null) as string;
				if (!FilterMenu.CheckFilter(columnInfo.Name, cellText))
				{
					return false;
				}
			}
		}
		return true;
	}

	private void RefreshLine<T>(AgeTransform tableItem, T data, int index)
	{
		tableItem.Height = TableGuiElement.Height * AgeUtils.CurrentUpscaleFactor();
		GuiTableLine component = tableItem.GetComponent<GuiTableLine>();
		if (component != null)
		{
			component.Bind(data, TableGuiElement, base.gameObject, SelectionClient, interactiveCells, autoResizeLineHeight);
		}
	}

	private void RefreshLineEntry(AgeTransform tableItem, GuiTableEntry entry, int index)
	{
		tableItem.Height = TableGuiElement.Height * AgeUtils.CurrentUpscaleFactor();
		GuiTableLine component = tableItem.GetComponent<GuiTableLine>();
		if (component != null)
		{
			component.Bind(entry.Data, TableGuiElement, base.gameObject, SelectionClient, interactiveCells, autoResizeLineHeight);
			entry.OnBind(component);
		}
	}

	private bool AreAllPropertiesPresent(object data)
	{
		for (int i = 0; i < TableGuiElement.Columns.Length; i++)
		{
			PropertyInfo property = data.GetType().GetProperty(TableGuiElement.Columns[i].Name);
			if (property == null)
			{
				Gui.LogError("The type '{0}' does not contain any property named '{1}'", data.GetType().Name, TableGuiElement.Columns[i].Name);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The selected line's toggle stays on only when canToggle is set. The client is then notified
	/// through SendMessage.
	/// </summary>
	private void OnLineSelection(GuiTableLine line)
	{
		SelectedLine = line;
		line.SelectionToggle.State = (line.SelectionToggle.State && canToggle);
		SelectionClient.SendMessage("OnLineSelection", line);
	}

	private void OnLineDoubleClick(GuiTableLine line)
	{
		SelectionClient.SendMessage("OnLineDoubleClick", line);
	}

	private void OnFilterChanged()
	{
		if (this.FilterChange != null)
		{
			this.FilterChange(this, new EventArgs());
		}
	}
}

/*
 * A numbered toggle in a navigation bar. It shows its one-based index in digits or Roman numerals
 * and, on click, turns itself on and sends its zero-based index to the client.
 */
using System;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NavigationBarItem : GuiBehaviour
{
	public int Index { get; private set; }

	private GameObject Client { get; set; }

	public void Bind(GameObject client, int index, bool roman = false)
	{
		this.Client = client;
		this.Index = index;
		if (this.IndexLabel != null)
		{
			this.IndexLabel.Text = ((!roman) ? (this.Index + 1).ToString() : AgeUtils.ToRoman(this.Index + 1));
		}
	}

	private void OnClickCb(GameObject obj = null)
	{
		this.Toggle.State = true;
		if (this.Client != null)
		{
			this.Client.SendMessage("OnClickNavigationBarItem", this.Index);
		}
	}

	public AgeControlToggle Toggle;

	public AgePrimitiveLabel IndexLabel;
}

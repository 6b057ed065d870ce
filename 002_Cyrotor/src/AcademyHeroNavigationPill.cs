/*
 * Keeps a hero and a list position for one navigation pill, and hands the pill to the selection
 * delegate given at bind time when its callback fires.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AcademyHeroNavigationPill : GuiBehaviour
{
	public int PillIndex { get; private set; }

	public Hero Hero { get; private set; }

	public void Unbind()
	{
		this.selectionDelegate = null;
		this.Hero = null;
	}

	public void Bind(Hero hero, AcademyHeroNavigationPill.SelectionDelegate selectionDelegate, int index)
	{
		this.PillIndex = index;
		this.selectionDelegate = selectionDelegate;
		this.Bind(hero);
	}

	public void Bind(Hero hero)
	{
		this.Hero = hero;
	}

	/// <summary>
	/// Once Unbind has cleared the delegate, the callback is ignored.
	/// </summary>
	private void OnCb(GameObject obj = null)
	{
		if (this.selectionDelegate != null)
		{
			this.selectionDelegate(this);
		}
	}

	public AgeControlToggle Toggle;

	private AcademyHeroNavigationPill.SelectionDelegate selectionDelegate;

	public delegate void SelectionDelegate(AcademyHeroNavigationPill pill);
}

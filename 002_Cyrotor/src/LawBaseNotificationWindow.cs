/*
 * Shows a law notification as one law card, created in LawCardSlot on the first show and reused
 * afterwards.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class LawBaseNotificationWindow : NotificationWindow
{
	public AgeTransform LawCardSlot;

	public GameObject LawCardPrefab;

	private LawCard lawCard;

	public NotificationSimpleLaw NotificationSimpleLaw
	{
		get
		{
			return this.GuiNotification as NotificationSimpleLaw;
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		if (this.lawCard == null)
		{
			AgeTransform ageTransform = this.LawCardSlot.InstantiateChild(this.LawCardPrefab.transform, "Child");
			Gui.AssertNotNull(ageTransform);
			this.lawCard = ageTransform.GetComponent<LawCard>();
			Gui.AssertNotNull(this.lawCard);
		}
		// Rebinds on every show to the current notification's law and senate.
		this.lawCard.Bind(this.NotificationSimpleLaw.Law, this.NotificationSimpleLaw.Senate, false, false);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Releases the law binding when hidden, but keeps the card object for the next show.
		this.lawCard.Unbind();
	}
}

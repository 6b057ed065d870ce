/*
 * Fleet action button whose click runs the base handling and then plays a sound.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class FleetActionButtonTeleportToPreviousNode : FleetActionButton
{
	protected override void OnClickCb(global::UnityEngine.GameObject obj = null)
	{
		base.OnClickCb(obj);
		Gui.PlaySound(2883801391u);
	}
}

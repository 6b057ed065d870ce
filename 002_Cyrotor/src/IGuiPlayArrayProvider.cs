/*
 * Supplies the array of battle play cards that are unlocked.
 */
using Cyrotor.Unity.Framework;

public interface IGuiPlayArrayProvider
{
	GuiBattlePlayCard[] UnlockedPlays { get; }
}

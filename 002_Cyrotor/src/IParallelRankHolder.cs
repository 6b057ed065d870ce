/*
 * Rank and level holder paired with another half. It gains experience, receives experience from
 * that half, and can take in experience it holds as unreceived.
 */
using Cyrotor;

public interface IParallelRankHolder : IRankHolder, ILevelHolder
{
	IParallelRankHolder OtherHalf { get; }

	float Experience { get; }

	float UnreceivedExperience { get; }

	StaticString ExperiencePropertyName { get; }

	void OnExperienceGained(float value);

	void ReceiveExperienceFromOtherHalf(float value);

	void ReceiveUnreceivedExperience();
}

/*
 * Links an origin agent to a destination agent: Initialize takes both agents and a definition and
 * returns a bool, the backpropagation intensity and trend are read for an ICriticity, and Release
 * and Reset are separate calls.
 */
namespace Cyrotor.Unity.AI.Amas
{
	public interface IInfluence
	{
		InfluenceDefinition Definition { get; set; }
		Agent Origin { get; set; }
		bool IsEnable();
		float GetValueInit();
		float GetBackpropagationTrend(ICriticity criticity);
		float GetBackpropagationIntensity(ICriticity criticity);
		bool Initialize(Agent agentOrigin, Agent agentDestination, InfluenceDefinition influenceDescription);
		void Release();
		void Reset();
	}
}

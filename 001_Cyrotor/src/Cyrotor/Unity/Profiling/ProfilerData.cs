/*
 * Scene component holding two inspector-editable sizes, 1024 frame counters and 32768 samples by
 * default, plus a static instance field.
 */
using UnityEngine;

namespace Cyrotor.Unity.Profiling
{
	#region Internal

	internal class ProfilerData : MonoBehaviour
    {
		[SerializeField]
		int frameCountersCapacity = 1024;

        [SerializeField]
        int samplesCapacity = 32768;

        static ProfilerData instance = null;
    }

	#endregion Internal
} // namespace Cyrotor.Unity.Profiling

/*
 * Scans a single-channel AudioClip for runs of near-silent samples at least silenceMinDuration
 * long. It returns them as a flat array of start and end times in seconds, and hands back the raw
 * samples through the out parameter.
 */
using System.Collections.Generic;
using UnityEngine;

public class SilenceDetector : MonoBehaviour
{
    public AudioClip clip;
    public float silenceMaxValue;
    public float silenceMinDuration;

    public static float[] DetectSilence(AudioClip clip, float silenceMaxValue, float silenceMinDuration, out float[] samples, float startTime = 0f)
    {
        if (clip.channels != 1)
        {
            Debug.LogError(string.Format("Audioclip '{0}' must have only one channel", clip.name));
            samples = null;
            // Multichannel clips are rejected with a log, and both the return value and the
            // samples are null.
            return null;
        }
        samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);

        var result = new List<float>();
        // Converts the minimum duration into a sample count, e.g. 0.1 s in a 2 s clip of 2000
        // samples gives 100 samples.
        var silenceMinSamples = silenceMinDuration / clip.length * samples.Length;
        var sampleIndexStart = -1;
        var silentSamples = 0;
        for (int i = 0; i < samples.Length; i++)
        {
            var sample = samples[i];
            var silence = Mathf.Abs(sample) <= silenceMaxValue;
            if (silence)
            {
                silentSamples++;

                if (silentSamples == 1)
                {
                    sampleIndexStart = i;
                }
            }

            // A run closes at the first loud sample, whose index becomes its end, or at the last
            // sample of the clip.
            if (!silence || i == (samples.Length - 1))
            {
                if (silentSamples >= silenceMinSamples)
                {
                    result.Add(sampleIndexStart);
                    result.Add(i);
                }

                sampleIndexStart = 0;
                silentSamples = 0;
            }
        }

        for (int i = 0; i < result.Count; i++)
        {
            // Maps a sample index to seconds, e.g. index 500 of 2000 samples in a 2 s clip gives
            // 0.5 s.
            var j = result[i] / samples.Length * clip.length;
            result[i] = j;
        }

        return result.ToArray();
    }
}

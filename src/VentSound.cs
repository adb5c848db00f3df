/*
 * Produces the vent's sound and how loud it plays. Samples makes three seconds of band-limited
 * noise from a fixed seed, crossfades its ends so the loop has no seam, and scales its peak to
 * 0.9; Clip builds this once and keeps it. Loudness is called every frame with two values the
 * caller keeps between frames: the highest flow still remembered, and the current puff. From these
 * it returns a quiet level that follows the flow, plus a puff that rises with the flow and fades
 * away.
 */
using UnityEngine;

namespace VikingBalloon
{
    // The vent's sound: a looped band of noise whose loudness follows the flow
    // through the vent, with a puff whenever the flow rises.
    internal static class VentSound
    {
        private const int Rate = 44100;
        /// <summary>
        /// At 44100 samples per second the loop is 132300 samples long, and the crossfade takes
        /// half a second, 22050 samples.
        /// </summary>
        private const int Length = 3 * Rate;
        private const int Overlap = Rate / 2;
        private const float LowLimit = 120f;
        private const float HighLimit = 900f;
        private const float Rest = 0.05f;
        private const float ShortPuff = 0.3f;
        private const float LongPuff = 0.75f;
        private const float ForgetOpen = 0.1f;
        private const float ForgetClosed = 0.8f;

        private static AudioClip _clip;
        /// <summary>
        /// Built the first time it is read and reused after that. Unity's overloaded null check
        /// also rebuilds it if the clip has been destroyed.
        /// </summary>
        internal static AudioClip Clip => _clip != null ? _clip : (_clip = EngineSound.Loop("VB_Vent", Samples()));

        // One call per frame with the flow (0 closed, 1 fully open): the
        // loudness for the source. A rise in flow adds a puff that fades out,
        // faster when the flow is low and quickly once the vent is closed.
        internal static float Loudness(ref float seen, ref float puff, float flow, float dt)
        {
            // Only the rise above the remembered flow feeds the puff, capped at the flow itself.
            // Example: seen 0.2, puff 0.1, flow 0.6 gives min(0.6, 0.1 + 0.4) = 0.5, and seen
            // becomes 0.6.
            if (flow > seen)
            {
                puff = Mathf.Min(flow, puff + flow - seen);
                seen = flow;
            }
            else
            {
                // When the flow falls, the remembered flow sinks at 0.1 per second while the vent
                // is open and 0.8 per second once it is closed (below 0.01). A later reopening
                // therefore only puffs by the amount it rises above that memory.
                seen = Mathf.Max(flow, seen - (flow < 0.01f ? ForgetClosed : ForgetOpen) * dt);
            }
            // Exponential fade with a time constant between 0.3 s at zero flow and 0.75 s at full
            // flow. At flow 1, one second leaves about exp(-1.33), roughly 26 percent.
            puff = puff * Mathf.Exp(-dt / Mathf.Lerp(ShortPuff, LongPuff, flow));
            if (flow < 0.01f)
            {
                // With the vent closed, the puff also falls by a further 4 per second, so it ends
                // within a fraction of a second instead of fading on.
                puff = Mathf.MoveTowards(puff, 0f, 4f * dt);
            }
            return puff + Rest * flow;
        }

        private static float[] Samples()
        {
            // A fixed seed, so every run produces the same clip.
            var rng = new System.Random(11);

            // Noise band-passed between LowLimit and HighLimit, with extra
            // samples to crossfade the loop over.
            var band = new float[Length + Overlap];
            // One-pole filter coefficients, 1 - exp(-2π f / Rate), for the upper cutoff at 900 Hz
            // and the lower one at 120 Hz.
            float high = 1f - Mathf.Exp(-2f * Mathf.PI * HighLimit / Rate);
            float low = 1f - Mathf.Exp(-2f * Mathf.PI * LowLimit / Rate);
            float first = 0f, second = 0f, slow = 0f;
            for (int i = 0; i < band.Length; i++)
            {
                float white = (float)rng.NextDouble() * 2f - 1f;
                // Two low-pass stages at 900 Hz, then a slow low-pass at 120 Hz subtracted from
                // the result, which leaves the band between the two limits.
                first += high * (white - first);
                second += high * (first - second);
                slow += low * (second - slow);
                band[i] = second - slow;
            }

            var data = new float[Length];
            float peak = 0f;
            for (int i = 0; i < Length; i++)
            {
                float v = band[i];
                // Over the first half second, the start fades in along a sine while the extra
                // samples past Length fade out along a cosine. Sample 0 therefore equals
                // band[Length], which directly follows band[Length - 1], so the end of the loop
                // runs smoothly into its start.
                if (i < Overlap)
                {
                    float t = i / (float)Overlap * Mathf.PI * 0.5f;
                    v = v * Mathf.Sin(t) + band[Length + i] * Mathf.Cos(t);
                }
                data[i] = v;
                peak = Mathf.Max(peak, Mathf.Abs(v));
            }
            for (int i = 0; i < Length; i++)
            {
                // Scales the loudest sample to 0.9 so the clip stays inside -1 to 1.
                data[i] *= 0.9f / peak;
            }
            return data;
        }
    }
}

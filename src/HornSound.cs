/*
 * Synthesizes a 1.5-second note at 147 Hz sample by sample from a fixed seed, then scales it so
 * its peak is 0.9. Each sample accumulates phase from the scooped frequency, sums harmonics in
 * Tone, and adds tremolo and smoothed noise. It then applies an attack and release envelope and
 * tanh saturation.
 */
using UnityEngine;

namespace VikingBalloon;

// The horn as a clip generated once: a sum of harmonics with a short pitch scoop at the start, a slight tremolo, a little filtered noise and soft saturation.
static class HornSound
{
  internal const float Seconds = 1.5f;

  const int Rate = 44100;

  const float Frequency = 147f;

  const float Attack = 0.12f;
  const float Release = 0.35f;

  // The start is a semitone flat and glides up to the note.
  const float Scoop = 1f;
  const float ScoopTime = 0.08f;

  const float Slope = 1.4f;
  const float Top = 2500f;

  const float Tremolo = 5f;
  const float TremoloDepth = 0.03f;

  const float Breath = 0.02f;

  const float Drive = 1.3f;

  static AudioClip _clip;
  internal static AudioClip Clip => _clip != null ? _clip : _clip = EngineSound.Loop("VB_Horn", Samples());

  static float[] Samples()
  {
    int count = (int)(Seconds * Rate);
    float[] data = new float[count];
    double phase = 0;
    var random = new System.Random(7);
    var history = new float[30];
    float smoothed = 0f;
    float peak = 0f;
    for (int i = 0; i < count; ++i)
    {
      float time = i / (float)Rate;

      // At time 0 the rate is 2^(-1/12), about 0.944; after a few ScoopTime the exponent falls
      // toward zero and the rate toward 1.
      float rate = Mathf.Pow(2f, -Scoop / 12f * Mathf.Exp(-time / ScoopTime));
      phase += 2 * System.Math.PI * Frequency * rate / Rate;

      float tone = Tone(phase) * (1f + TremoloDepth * Mathf.Sin(2 * Mathf.PI * Tremolo * time));

      // Noise smoothed by a running mean over thirty samples.
      float white = (float)(random.NextDouble() * 2 - 1) * 1.73f;
      // Subtracting the value that leaves the ring keeps the sum of the last thirty samples
      // without adding them all again.
      smoothed += white - history[i % history.Length];
      history[i % history.Length] = white;
      tone += Breath * smoothed / history.Length;

      // The envelope rises linearly over Attack and falls over the last Release seconds; at 0.06 s
      // it is 0.5.
      float amplitude = Mathf.Clamp01(Mathf.Min(time / Attack, (Seconds - time) / Release));
      data[i] = (float)System.Math.Tanh(Drive * tone) * amplitude;

      peak = Mathf.Max(peak, Mathf.Abs(data[i]));
    }
    for (int i = 0; i < count; ++i) data[i] *= 0.9f / peak;
    return data;
  }

  // Harmonics up to the top frequency, falling off with their number; the second and third are raised.
  static float Tone(double phase)
  {
    float tone = 0;
    // With 147 Hz and a top of 2500 Hz, harmonics 1 to 17 are summed.
    for (int n = 1; n * Frequency < Top; ++n)
    {
      float amplitude = Mathf.Pow(n, -Slope) * (n == 2 || n == 3 ? 1.3f : 1f);
      tone += amplitude * (float)System.Math.Sin(n * phase);
    }
    return 0.25f * tone;
  }
}

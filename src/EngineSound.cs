/*
 * Builds a two-second mono loop at 44.1 kHz by laying one stroke seventeen times around a buffer,
 * adding a hum and scaling the result. The clip is made on first access and cached. Loop, which
 * the horn also uses, wraps a sample array in a clip whose reader callback walks the array in a
 * circle. A fixed seed makes every run produce the same samples.
 */
using UnityEngine;

namespace VikingBalloon;

// The engine as a looping clip generated once: decaying tonal strokes over filtered noise, spread evenly over the loop with slight random jitter.
static class EngineSound
{
  const int Rate = 44100;

  const int Length = 88200;
  const int Strokes = 17;
  const int StrokeLength = 11025;

  const float Tone = 95f;

  const float BeatFade = 0.025f;
  const float HissFade = 0.02f;

  const float HissLimit = 2200f;
  const float HissShare = 0.7f;

  static AudioClip _clip;
  internal static AudioClip Clip => _clip != null ? _clip : _clip = Loop("VB_Engine", Samples());

  internal static AudioClip Loop(string name, float[] data)
  {
    int read = 0;
    return AudioClip.Create(name, data.Length, 1, Rate, false, delegate (float[] buffer)
    {
      // Each clip has its own read counter, and indices wrap modulo the array length, so a request
      // that runs past the end continues from the start.
      for (int i = 0; i < buffer.Length; ++i) buffer[i] = data[(read + i) % data.Length];
      read += buffer.Length;
    });
  }

  static float[] Samples()
  {
    var random = new System.Random(7);
    float[] stroke = Stroke(random);
    var data = new float[Length];
    // Rate / 8.5 gives about 5188 samples, and 17 such gaps make up the full 88200, so the strokes
    // are spaced evenly around the loop.
    float gap = (float)(Rate / 8.5);
    for (int n = 0; n < Strokes; ++n)
    {
      // Alternate strokes are quieter, and every stroke but the first is shifted a little.
      float level = (n % 2 == 0 ? 1f : 0.75f) * Between(random, 0.85f, 1.0f);
      int start = (int)(n * gap + (n == 0 ? 0f : Between(random, -0.03f, 0.03f) * gap));
      // Writing modulo Length lets a stroke near the end spill over into the start, so the loop
      // has no seam.
      for (int i = 0; i < stroke.Length; ++i) data[(start + i) % Length] += level * stroke[i];
    }

    // A quiet low hum under the strokes, then normalised to the loudest sample.
    float peak = 0f;
    for (int i = 0; i < Length; ++i)
    {
      data[i] += 0.05f * Mathf.Sin(2f * Mathf.PI * Tone * i / Rate);
      peak = Mathf.Max(peak, Mathf.Abs(data[i]));
    }
    for (int i = 0; i < Length; ++i) data[i] = data[i] * 0.9f / peak;
    return data;
  }

  // One stroke: a sine whose pitch starts higher and settles, decaying quickly, plus low-passed noise decaying as well, with a short fade-in.
  static float[] Stroke(System.Random random)
  {
    var noise = new float[StrokeLength];
    // rho is the coefficient of a one-pole low-pass with its corner at HissLimit, and each step
    // keeps rho of the previous value.
    float rho = Mathf.Exp(-2f * Mathf.PI * HissLimit / Rate);
    float low = 0f;
    float peak = 0f;
    for (int i = 0; i < StrokeLength; ++i)
    {
      low = (1f - rho) * Normal(random) + rho * low;
      noise[i] = low;
      peak = Mathf.Max(peak, Mathf.Abs(low));
    }

    var stroke = new float[StrokeLength];
    float phase = 0f;
    for (int i = 0; i < StrokeLength; ++i)
    {
      float time = i / (float)Rate;
      // The frequency starts at 1.6 times Tone and falls toward Tone with a 15 ms time constant.
      // Accumulating phase keeps the glide continuous.
      phase += 2f * Mathf.PI * Tone * (1f + 0.6f * Mathf.Exp(-time / 0.015f)) / Rate;
      float beat = Mathf.Sin(phase) * Mathf.Exp(-time / BeatFade);

      // The noise is normalised to its own peak and mixed in at HissShare.
      float hiss = noise[i] / peak * Mathf.Exp(-time / HissFade);
      stroke[i] = (beat + HissShare * hiss) * Mathf.Min(1f, time / 0.002f);
    }
    return stroke;
  }

  static float Between(System.Random random, float from, float to) => from + (float)random.NextDouble() * (to - from);

  // A standard normal sample (Box-Muller).
  static float Normal(System.Random random)
  {
    // Using 1 minus NextDouble keeps u in (0, 1], so the logarithm never receives zero.
    double u = 1.0 - random.NextDouble();
    double v = random.NextDouble();
    return (float)(System.Math.Sqrt(-2.0 * System.Math.Log(u)) * System.Math.Cos(2.0 * System.Math.PI * v));
  }
}

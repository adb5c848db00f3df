/*
 * Ships put their transforms in a shared static list, and a point counts as cleared when it lies
 * within 30 units of any listed ship plus a radius the caller gives. FadeMist reads the game's
 * mist particle system through a private field and shortens particle lifetimes near ships. The two
 * postfixes feed the same test into the game's own demister queries.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace VikingBalloon;

// Registered ships clear the mist around them: particles inside the radius get a short remaining lifetime, and the game's demister checks count the ships as demisters too.
[HarmonyPatch]
static class FogBreaker
{
  const float Radius = 30f;
  static readonly List<Transform> Active = [];
  static readonly AccessTools.FieldRef<ParticleMist, ParticleSystem> MistParticles = AccessTools.FieldRefAccess<ParticleMist, ParticleSystem>("m_ps");
  static ParticleSystem.Particle[] _buffer;
  static float _nextFade;

  internal static void Add(Transform ship)
  {
    // Duplicates are ignored, so one Remove call is enough to take a ship off the list.
    if (!Active.Contains(ship)) Active.Add(ship);
  }

  internal static void Remove(Transform ship) => Active.Remove(ship);

  internal static bool Clear(Vector3 point, float radius)
  {
    if (Active.Count == 0) return false;
    float range = Radius + radius;
    foreach (Transform ship in Active)
    {
      // A destroyed ship compares equal to null in Unity and is skipped, but it stays in the list.
      if (ship == null) continue;
      // Squared distances avoid a square root: with radius 10 the range is 40, so a point counts
      // when its squared distance is under 1600.
      if ((ship.position - point).sqrMagnitude < range * range) return true;
    }
    return false;
  }

  // A few times a second the mist particles are read back and any one near a ship gets its remaining lifetime cut to 0.4 seconds.
  internal static void FadeMist()
  {
    if (Active.Count == 0 || Time.time < _nextFade || ParticleMist.instance == null) return;
    // Runs at most once every 0.25 seconds of game time.
    _nextFade = Time.time + 0.25f;
    ParticleSystem system = MistParticles(ParticleMist.instance);
    if (system == null) return;
    int capacity = system.main.maxParticles;
    // The buffer only grows and is reused across calls.
    if (_buffer == null || _buffer.Length < capacity) _buffer = new ParticleSystem.Particle[capacity];
    int count = system.GetParticles(_buffer);
    bool local = system.main.simulationSpace == ParticleSystemSimulationSpace.Local;
    bool changed = false;
    for (int i = 0; i < count; ++i)
    {
      Vector3 point = local ? system.transform.TransformPoint(_buffer[i].position) : _buffer[i].position;
      // Particles already at or under 0.4 seconds are skipped, so the cut never lengthens a life
      // and does not mark a change.
      if (_buffer[i].remainingLifetime <= 0.4f || !Clear(point, 0f)) continue;
      _buffer[i].remainingLifetime = 0.4f;
      changed = true;
    }
    if (changed) system.SetParticles(_buffer, count);
  }

  // Only a false answer is overridden, never a yes.
  [HarmonyPatch(typeof(ParticleMist), "IsInsideOtherDemister")]
  [HarmonyPostfix]
  static void IsInsideOtherDemister(ref bool __result, Vector3 p, float radius)
  {
    if (!__result && Clear(p, radius)) __result = true;
  }

  [HarmonyPatch(typeof(ParticleMist), "InsideDemister")]
  [HarmonyPostfix]
  static void InsideDemister(ref bool __result, Vector3 p)
  {
    if (!__result && Clear(p, 0f)) __result = true;
  }
}

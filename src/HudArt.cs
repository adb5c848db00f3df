/*
 * Builds every sprite in code by giving Draw.Sprite a texture size and a per-pixel function that
 * returns a colour. Shapes come from signed distances (negative inside) and coverage values:
 * unions take Mathf.Max of coverage or Mathf.Min of distances, and layers are stacked back to
 * front with Draw.Over. Each property keeps its sprite in a static field and draws it on first
 * read, while the item methods draw a new sprite on every call. Pixel y grows upward, and texture
 * sizes of 32, 64 and 256 put the centre at 16, 32 and 128.
 */
using UnityEngine;
using TorteRex.Shared;

namespace VikingBalloon
{
    static class HudArt
    {
        /// <summary>
        /// Equals the full tick arc drawn in Dial, which runs from -120 to +120 degrees around
        /// straight up.
        /// </summary>
        internal const float DialSweep = 240f;

        /// <summary>
        /// Cached sprites, one per property. The `field ? field : field = ...` test uses Unity's
        /// object truth check, so a sprite that is null or destroyed reads false and gets redrawn.
        /// </summary>
        static Sprite _rounded;
        static Sprite _pointer;
        static Sprite _dial;
        static Sprite _needle;
        static Sprite _drop;
        static Sprite _flame;
        static Sprite _flameOff;
        static Sprite _vent;
        static Sprite _outline;
        static Sprite _anchor;
        static Sprite _lamp;
        static Sprite _logoLight;
        static Sprite _shield;

        /// <summary>
        /// A box with half-size 15, centred at 16, leaves a 1-pixel margin in the 32 texture. The
        /// corner radius is 6, so margin plus corner spans 7 pixels, which sits inside the border
        /// of 8s passed on each side.
        /// </summary>
        internal static Sprite Rounded => _rounded
            ? _rounded
            : _rounded = Draw.Sprite(32, p =>
                new Color(1f, 1f, 1f, Draw.Fill(Draw.Box(p, new Vector2(16f, 16f), new Vector2(15f, 15f), 0f, 6f))),
                new Vector4(8f, 8f, 8f, 8f));

        /// <summary>
        /// Applying |s + 1| - 1 to the box distance s keeps only pixels where s is between -2 and
        /// 0. That gives a 2-pixel ring just inside the same shape as Rounded, so the two line up
        /// when layered.
        /// </summary>
        internal static Sprite Outline => _outline
            ? _outline
            : _outline = Draw.Sprite(32, p => new Color(1f, 1f, 1f, Draw.Fill(Mathf.Abs(Draw.Box(p, new Vector2(16f, 16f), new Vector2(15f, 15f), 0f, 6f) + 1f) - 1f)),
                new Vector4(8f, 8f, 8f, 8f));

        /// compass needle: long triangle
        internal static Sprite Pointer => _pointer
            ? _pointer
            : _pointer = Draw.Sprite(32, p =>
            {
                // The tip at x 30 and the base edge at x 4 make the triangle point toward +x, with
                // its long axis along y = 16.
                var tip = Draw.Triangle(p, new Vector2(30f, 16f), new Vector2(4f, 4f), new Vector2(4f, 28f));
                return new Color(1f, 1f, 1f, tip);
            });

        /// steampunk altitude gauge face
        internal static Sprite Dial => _dial
            ? _dial
            : _dial = Draw.Sprite(256, p =>
            {
                // Everything is measured from the centre: r is the radius and ang is the bearing.
                var c = new Vector2(128f, 128f);
                var d = p - c;
                float r = d.magnitude;
                float a = Draw.Fill(r - 124f);
                // Pixels past radius 124 end here as clear, which skips the ring and tick work
                // outside the face.
                if (a <= 0f) return Color.clear;
                var col = new Color(0.09f, 0.07f, 0.05f, 0.88f * a);
                // The brass ring covers radii 118 to 124, where |r - 121| - 3 is at most 0.
                col = Draw.Over(col, new Color(0.72f, 0.56f, 0.28f), Draw.Fill(Mathf.Abs(r - 121f) - 3f));
                float ang = Mathf.Atan2(d.x, d.y) * Mathf.Rad2Deg; // -180..180, 0 = up
                // The 1-degree slack past 120 keeps the end ticks from being cut at their
                // centreline.
                if (Mathf.Abs(ang) <= 121f)
                {
                    float step = 12f;
                    // Snaps to the nearest of 21 ticks, with k from 0 to 20. For example, ang 50
                    // gives (170 / 12) = 14.17, which rounds to 14, so snap = 48. Every fifth k is
                    // major, so the major ticks sit at -120, -60, 0, 60 and 120.
                    float k = Mathf.Round((ang + 120f) / step);
                    float snap = k * step - 120f;
                    bool major = ((int)k) % 5 == 0;
                    // Converts the angular gap to arc length at this radius, so ticks keep a
                    // constant pixel width instead of widening outward.
                    float dist = Mathf.Abs(Mathf.DeltaAngle(ang, snap)) * Mathf.Deg2Rad * r;
                    float inner = major ? 92f : 102f;
                    if (r >= inner && r <= 114f)
                        col = Draw.Over(col, new Color(0.9f, 0.85f, 0.72f), Draw.Fill(dist - (major ? 2.2f : 1.2f)));
                }
                return col;
            });

        /// glowing fire-orange needle with a brass hub
        internal static Sprite Needle => _needle
            ? _needle
            : _needle = Draw.Sprite(256, p =>
            {
                // The needle runs from the hub centre straight up to y 214 and is 10 pixels wide
                // at its base. The hub is drawn last so it covers the needle's root.
                var needle = Draw.Triangle(p, new Vector2(128f, 214f), new Vector2(123f, 128f), new Vector2(133f, 128f));
                var hub = Draw.Fill(Draw.Circle(p, new Vector2(128f, 128f), 10f));
                return Draw.Over(Draw.Over(Color.clear, new Color(0.95f, 0.45f, 0.2f), needle), new Color(0.72f, 0.56f, 0.28f), hub);
            });

        /// teardrop ballast gauge
        internal static Sprite Drop => _drop
            ? _drop
            : _drop = Draw.Sprite(64, p =>
            {
                float bulb = Draw.Fill(Draw.Circle(p, new Vector2(32f, 24f), 16f));
                // The cone's base at y 30 is 14.5 wide on each side. The bulb's half-width at that
                // height is √(256 - 36) ≈ 14.8, so the base sits inside the circle and the join
                // has no notch.
                float cone = Draw.Triangle(p, new Vector2(32f, 60f), new Vector2(17.5f, 30f), new Vector2(46.5f, 30f));
                return new Color(1f, 1f, 1f, Mathf.Max(bulb, cone));
            });

        /// <summary>
        /// Moves the pixel into a frame with its origin at (32, 3) and divides by size, then
        /// multiplies the distance back by size. Smaller sizes give the same outline shrunk toward
        /// the base point, still measured in pixels.
        /// </summary>
        static float FlameEdge(Vector2 p, float size)
        {
            var w = new Vector2((p.x - 32f) / size, (p.y - 3f) / size);
            var tall = Tongue(w, 58f, 18.5f, 5.5f, 0f);
            var inner = Tongue(w, 39f, 12f, -4f, -9.5f);
            // Min of two distances is their union: a tall centre tongue plus a shorter one shifted
            // left.
            return Mathf.Min(tall, inner) * size;
        }

        /// <summary>
        /// Returns the horizontal distance to a flame tongue at height fraction t = q.y / height.
        /// </summary>
        static float Tongue(Vector2 q, float height, float width, float lean, float shift)
        {
            var t = q.y / height;
            // Below the base or above the tip, the value is at least 10, so the pixel is always
            // outside.
            if (t <= 0f || t >= 1f) return 10f + Mathf.Max(-q.y, q.y - height);
            // Up to 26% of the height, the width rises along a quarter circle to its full value.
            // After that it tapers as cos^1.25 to zero at the tip. Both branches give exactly
            // width at t = 0.26, so the outline has no step.
            float f = t < 0.26f
                ? width * Mathf.Sqrt(1f - Mathf.Pow(1f - t / 0.26f, 2f))
                : width * Mathf.Pow(Mathf.Cos((t - 0.26f) / 0.74f * Mathf.PI / 2f), 1.25f);
            // The centreline keeps 75% of shift at the tip and sways by lean along a sine of 1.35
            // half-periods.
            float c = shift * (1f - 0.25f * t) + lean * Mathf.Sin(t * Mathf.PI * 1.35f);
            return Mathf.Abs(q.x - c) - f;
        }

        /// <summary>
        /// Four nested copies of the flame at scales 1, 0.74, 0.5 and 0.26 share the base point.
        /// The colours go from a red-orange outer layer, which fades toward red with height, to a
        /// near-white core.
        /// </summary>
        internal static Sprite Flame => _flame
            ? _flame
            : _flame = Draw.Sprite(64, p => Draw.Over(Draw.Over(Draw.Over(Draw.Over(Color.clear,
                Color.Lerp(new Color(1f, 0.42f, 0.08f), new Color(0.86f, 0.16f, 0.05f), p.y / 62f), Draw.Fill(FlameEdge(p, 1f))),
                new Color(1f, 0.62f, 0.12f), Draw.Fill(FlameEdge(p, 0.74f))),
                new Color(1f, 0.86f, 0.3f), Draw.Fill(FlameEdge(p, 0.5f))),
                new Color(1f, 0.98f, 0.82f), Draw.Fill(FlameEdge(p, 0.26f))));

        internal static Sprite FlameOff => _flameOff
            ? _flameOff
            : _flameOff = Draw.Sprite(64, p =>
            {
                float shape = Draw.Fill(FlameEdge(p, 1f));
                // The hollow is a 0.78-scale flame moved 0.5 right and 4.5 up. Multiplying by its
                // inverse leaves an outline that is thicker at the base.
                float cold = 1f - Draw.Fill(FlameEdge(p - new Vector2(0.5f, 4.5f), 0.78f));
                return new Color(1f, 1f, 1f, shape * cold);
            });

        /// envelope valve: pipe stub, dish and pull chain
        internal static Sprite Vent => _vent
            ? _vent
            : _vent = Draw.Sprite(64, p =>
            {
                // Ellipse centred at (32, 21), 28 by 17. The rim is the 4.8-wide band around its
                // edge.
                float net = Ellipse(p, new Vector2(32f, 21f), 28f, 17f);
                float rim = Mathf.Abs(net) - 2.4f;
                // a dish, not a halo: the open mouth at the top must stay open
                if (p.y > 24f && Mathf.Abs(p.x - 32f) < 10f) rim = 5f;
                float alpha = Draw.Fill(rim);
                // The two short struts, the centre stem from y 20 to 48 and the triangle from 48
                // to 63 are joined onto the dish with Max.
                alpha = Mathf.Max(alpha, Draw.Fill(Draw.Segment(p, new Vector2(21f, 36.5f), new Vector2(16f, 44f)) - 2.2f));
                alpha = Mathf.Max(alpha, Draw.Fill(Draw.Segment(p, new Vector2(43f, 36.5f), new Vector2(48f, 44f)) - 2.2f));
                alpha = Mathf.Max(alpha, Draw.Fill(Draw.Segment(p, new Vector2(32f, 20f), new Vector2(32f, 48f)) - 2.6f));
                alpha = Mathf.Max(alpha, Draw.Triangle(p, new Vector2(32f, 63f), new Vector2(22f, 48f), new Vector2(42f, 48f)));
                return new Color(1f, 1f, 1f, alpha);
            });

        /// paper envelope with a wax seal
        internal static Sprite EnvelopeItem()
        {
            // Not cached: every call draws a new sprite.
            return Draw.Sprite(64, p =>
            {
                // tilted a little so the diagonal wax pattern reads
                float body = Draw.Fill(Draw.Box(p, new Vector2(32f, 32f), new Vector2(26f, 12f), 20f, 11f));
                if (body <= 0f) return Color.clear;
                // Rotating the offset by -20 degrees puts the stripes and bands in the body's own
                // tilted frame.
                var d = Draw.Rotate(p - new Vector2(32f, 32f), -20f);
                // Diagonal stripes repeat every 12 units, and the first 2 units of each period are
                // darker.
                float stripe = Mathf.Repeat(d.x + d.y * 0.6f, 12f);
                var paper = stripe < 2f ? new Color(0.62f, 0.6f, 0.55f) : new Color(0.84f, 0.82f, 0.76f);
                // Two bands 3.6 wide at d.x = ±12.
                float v = Mathf.Max(Draw.Fill(Mathf.Abs(d.x + 12f) - 1.8f), Draw.Fill(Mathf.Abs(d.x - 12f) - 1.8f));
                paper = Draw.Over(paper, new Color(0.45f, 0.32f, 0.18f), v);
                paper.a = body;
                return paper;
            });
        }

        /// a little food bowl with a glyph of two colors
        internal static Sprite BowlItem(Color first, Color second)
        {
            // Not cached, so each colour pair gets its own new sprite.
            return Draw.Sprite(64, p =>
            {
                var c = new Vector2(32f, 38f);
                var bowl = Ellipse(p, c, 28f, 13f);
                var outer = Ellipse(p, new Vector2(32f, 36f), 25f, 24f);
                var side = p.y - 38f;
                // Taking Max of the outer ellipse distance and p.y - 38 intersects them, keeping
                // only the lower part as the bowl's side. The foot bar at y 13 and the rim ellipse
                // are drawn over it.
                var col = Draw.Over(Draw.Over(Draw.Over(Color.clear, new Color(0.48f, 0.29f, 0.16f),
                    Draw.Fill(Mathf.Max(outer, side))), new Color(0.36f, 0.21f, 0.11f),
                    Draw.Fill(Draw.Box(p, new Vector2(32f, 13f), new Vector2(11f, 2.5f), 0f, 2f))),
                    new Color(0.66f, 0.43f, 0.25f), Draw.Fill(bowl));
                float inside = Draw.Fill(Ellipse(p, c, 23.5f, 9.5f));
                col = Draw.Over(col, first, inside);
                var d = new Vector2((p.x - c.x) / 23.5f, (p.y - c.y) / 9.5f);
                // Two arms of a spiral in the interior's normalised space.
                float swirl = Mathf.Sin(2f * Mathf.Atan2(d.y, d.x) + 7f * d.magnitude);
                // Soft threshold: swirl 0.15 gives 0.5, above about 0.317 gives full second
                // colour, below about -0.017 gives none.
                col = Draw.Over(col, second, inside * Mathf.Clamp01(0.5f + 3f * (swirl - 0.15f)));
                col = Draw.Over(col, Color.white, Draw.Fill(Ellipse(p, new Vector2(23f, 41.5f), 5f, 1.5f)) * 0.35f);
                return col;
            });
        }

        /// a scrubbing brush with a metal tag
        internal static Sprite BrushItem()
        {
            // Not cached.
            return Draw.Sprite(64, p =>
            {
                float handle = Draw.Fill(Draw.Segment(p, new Vector2(10f, 10f), new Vector2(34f, 34f)) - 3.5f);
                float tag = Draw.Fill(Draw.Box(p, new Vector2(37f, 37f), new Vector2(5f, 7.5f), 45f, 1f));
                var col = Draw.Over(Draw.Over(Color.clear, new Color(0.62f, 0.45f, 0.26f), handle),
                    new Color(0.45f, 0.45f, 0.48f), tag);
                // bristles: a blunt-ended wedge off the far end of the handle
                var b = Draw.Rotate(p - new Vector2(41f, 41f), -45f);
                // Half-width starts at 7.5, bulges by up to 1.8 at b.x = 9 and narrows by 0.9 per
                // unit past 12. At b.x = 19 this is 7.5 - 6.3 = 1.2, which gives the blunt end.
                float taper = 7.5f + 1.8f * Mathf.Sin(Mathf.Clamp(b.x, 0f, 18f) / 18f * Mathf.PI) - Mathf.Max(0f, b.x - 12f) * 0.9f;
                float bristles = Draw.Fill(Mathf.Max(Mathf.Max(-b.x, b.x - 19f), Mathf.Abs(b.y) - taper));
                col = Draw.Over(col, new Color(0.82f, 0.74f, 0.58f), bristles);
                // Tips take the red colour past a wavy line near b.x = 8.5, blending in over one
                // unit.
                col = Draw.Over(col, new Color(0.62f, 0.17f, 0.12f), bristles * Mathf.Clamp01(b.x - 8.5f - 1.5f * Mathf.Sin(b.y * 0.9f)));
                return col;
            });
        }

        /// <summary>
        /// Scales the pixel into unit-circle space and multiplies by the smaller radius. This is an
        /// exact distance only when rx equals ry; otherwise the value is exact only in sign and at
        /// the edge.
        /// </summary>
        static float Ellipse(Vector2 p, Vector2 center, float rx, float ry)
        {
            var q = new Vector2((p.x - center.x) / rx, (p.y - center.y) / ry);
            return (q.magnitude - 1f) * Mathf.Min(rx, ry);
        }

        /// <summary>
        /// Top ring at y 54, shank from y 15 to 49 with a crossbar at 44, and a lower half-arc of
        /// radius 18 around (32, 30). The arc's ends at x 14 and 50 meet the two flukes.
        /// </summary>
        internal static Sprite Anchor => _anchor
            ? _anchor
            : _anchor = Draw.Sprite(64, p =>
            {
                var ring = Draw.Fill(Mathf.Abs(Draw.Circle(p, new Vector2(32f, 54f), 5f)) - 2f);
                var shank = Draw.Fill(Draw.Box(p, new Vector2(32f, 32f), new Vector2(2.5f, 17f), 0f, 0f));
                var bar = Draw.Fill(Draw.Box(p, new Vector2(32f, 44f), new Vector2(10f, 2.5f), 0f, 0f));
                var d = p - new Vector2(32f, 30f);
                // The arc is kept only where d.y < 0, so only the lower half of the ring is drawn.
                float arc = d.y < 0f ? Draw.Fill(Mathf.Abs(d.magnitude - 18f) - 2.5f) : 0f;
                var flukes = Mathf.Max(
                    Draw.Triangle(p, new Vector2(8f, 36f), new Vector2(11f, 26f), new Vector2(17f, 32f)),
                    Draw.Triangle(p, new Vector2(56f, 36f), new Vector2(53f, 26f), new Vector2(47f, 32f)));
                return new Color(1f, 1f, 1f, Mathf.Max(Mathf.Max(ring, shank), Mathf.Max(bar, Mathf.Max(arc, flukes))));
            });

        internal static Sprite LogoLight => _logoLight
            ? _logoLight
            : _logoLight = Draw.Sprite(64, p =>
            {
                // A rounded block tilted 45 degrees at the lower left, plus two strokes toward the
                // upper right, make the streak.
                float streak = Draw.Fill(Draw.Box(p, new Vector2(14f, 15f), new Vector2(11f, 8f), 45f, 3f));
                streak = Mathf.Max(streak, Draw.Fill(Draw.Segment(p, new Vector2(18f, 31f), new Vector2(24f, 52f)) - 2f));
                streak = Mathf.Max(streak, Draw.Fill(Draw.Segment(p, new Vector2(31f, 18f), new Vector2(52f, 24f)) - 2f));
                var c = new Vector2(43f, 43f);
                float rays = 0f;
                // Ten triangles fan around (43, 43) with vertex radii alternating 16 and 7.2,
                // which gives a five-pointed star.
                for (int j = 0; j < 10; j++)
                {
                    var v0 = c + Draw.Rotate(Vector2.up, j * 36f) * (j % 2 == 0 ? 16f : 7.2f);
                    var v1 = c + Draw.Rotate(Vector2.up, (j + 1) * 36f) * (j % 2 == 0 ? 7.2f : 16f);
                    // Coverage is summed instead of taking Max, so pixels on a shared edge that
                    // two triangles half cover add back to full. Clamp01 caps any overlap.
                    rays += Draw.Triangle(p, c, v0, v1);
                }
                return new Color(1f, 1f, 1f, Mathf.Max(streak, Mathf.Clamp01(rays)));
            });

        /// <summary>
        /// Disc of radius 11 with eight rays every 45 degrees, running from radius 17 to 27.
        /// </summary>
        internal static Sprite Lamp => _lamp
            ? _lamp
            : _lamp = Draw.Sprite(64, p =>
            {
                var c = new Vector2(32f, 32f);
                float core = Draw.Fill(Draw.Circle(p, c, 11f));
                float rays = 0f;
                for (int i = 0; i < 8; i++)
                {
                    var d = Draw.Rotate(Vector2.up, i * 45f);
                    rays = Mathf.Max(rays, Draw.Fill(Draw.Segment(p, c + d * 17f, c + d * 27f) - 2f));
                }
                return new Color(1f, 1f, 1f, Mathf.Max(core, rays));
            });

        /// pitch gauge: a leather bag with a dark snorkel
        internal static Sprite PitchItem()
        {
            // Not cached. Layers are drawn back to front: bag, neck band, dark cap and snorkel,
            // stopper.
            return Draw.Sprite(64, p =>
            {
                var col = Color.clear;
                // bag body
                float bag = Mathf.Max(
                    Draw.Fill(Draw.Circle(p, new Vector2(32f, 26f), 19f)),
                    Draw.Fill(Draw.Box(p, new Vector2(32f, 42f), new Vector2(15f, 6f), 0f, 2f)));
                col = Draw.Over(col, new Color(0.6f, 0.38f, 0.22f), bag);
                // dark leather band across the neck
                float band = Draw.Fill(Draw.Box(p, new Vector2(32f, 48f), new Vector2(17f, 3f), 0f, 2f));
                col = Draw.Over(col, new Color(0.48f, 0.29f, 0.16f), band);
                // snorkel: a dark cap across the top of the bag and a tube with a round end
                var tube = Draw.Fill(Draw.Box(p, new Vector2(22f, 40f), new Vector2(2.2f, 7f), 0f, 2f));
                // An ellipse 13 by 3.5 centred at (32, 49), filled solid as the dark cap over the
                // band.
                var cap = Ellipse(p, new Vector2(32f, 49f), 13f, 3.5f);
                var snorkel = Mathf.Max(tube, Draw.Fill(Draw.Circle(p, new Vector2(22f, 33f), 3f)));
                col = Draw.Over(col, new Color(0.08f, 0.07f, 0.06f), Draw.Fill(cap));
                col = Draw.Over(col, new Color(0.08f, 0.07f, 0.06f), snorkel);
                // stopper in the snorkel mouth
                float stop = Draw.Fill(Draw.Circle(p, new Vector2(27f, 50f), 2f));
                // The stopper is drawn at 80% strength so some of the snorkel shows through.
                col = Draw.Over(col, new Color(0.6f, 0.6f, 0.55f), stop * 0.8f);
                return col;
            });
        }
        /// <summary>
        /// Box covering y 26 to 58 joined with a triangle whose base at y 30 lies inside the box.
        /// The point is at the low y end, at y 4.
        /// </summary>
        internal static Sprite Shield => _shield
            ? _shield
            : _shield = Draw.Sprite(64, p =>
            {
                float body = Draw.Fill(Draw.Box(p, new Vector2(32f, 42f), new Vector2(20f, 16f), 0f, 4f));
                float tip = Draw.Triangle(p, new Vector2(32f, 4f), new Vector2(12f, 30f), new Vector2(52f, 30f));
                return new Color(1f, 1f, 1f, Mathf.Max(body, tip));
            });
    }
}

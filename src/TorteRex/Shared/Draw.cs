/*
 * Builds sprites by calling a color function once per pixel center and uploading the result as a
 * clamped, bilinear texture. The shape helpers return signed distances, negative inside and in
 * pixel units, or direct coverage in the case of Triangle. Fill turns a distance into alpha, and
 * Over layers each shape onto the color built up so far.
 */
using UnityEngine;

namespace TorteRex.Shared
{
    // Signed distance fields - a sprite drawn from nothing but geometry.
    internal static class Draw
    {
        /// <summary>
        /// The callback gets pixel-center coordinates in pixel units, so the bottom-left pixel is
        /// sampled at (0.5, 0.5). The sprite is pivoted at its center at 100 pixels per unit, and
        /// border sets its nine-slice margins.
        /// </summary>
        internal static Sprite Sprite( int size, System.Func<Vector2, Color> color, Vector4 border = default )
        {
            Color[] pixels = new Color[size * size];
            for( int y = 0; y < size; y++ )
            {
                for( int x = 0; x < size; x++ )
                {
                    pixels[y * size + x] = color( new Vector2( x + 0.5f, y + 0.5f ) );
                }
            }

            Texture2D texture = new Texture2D( size, size, TextureFormat.RGBA32, false );
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            texture.SetPixels( pixels );
            // No mipmaps are built, and the CPU-side copy is released, so the texture can't be
            // read back afterward.
            texture.Apply( false, true );
            return UnityEngine.Sprite.Create( texture, new Rect( 0, 0, size, size ), new Vector2( 0.5f, 0.5f ), 100f, 0, SpriteMeshType.FullRect, border );
        }

        // Turns a distance-to-edge into coverage, one pixel wide.
        internal static float Fill( float distance ) => Mathf.Clamp01( 0.5f - distance );

        /// <summary>
        /// A point 3 from the center of a radius-5 circle gives -2, and Fill(-2) clamps to full
        /// coverage.
        /// </summary>
        internal static float Circle( Vector2 p, Vector2 center, float radius ) => ( p - center ).magnitude - radius;

        // Distance to a segment, not to its line.
        internal static float Segment( Vector2 p, Vector2 a, Vector2 b )
        {
            Vector2 e = b - a;
            // Clamping t keeps the nearest point between the ends, and the floor on the length
            // avoids dividing by zero, so a zero-length segment measures to a.
            float t = Mathf.Clamp01( Vector2.Dot( p - a, e ) / Mathf.Max( e.sqrMagnitude, 1e-6f ) );
            return ( a + e * t - p ).magnitude;
        }

        // Exact distance to a rotated, rounded rectangle, outside and inside alike.
        internal static float Box( Vector2 p, Vector2 center, Vector2 half, float angle = 0f, float radius = 0f )
        {
            Vector2 q = Rotate( p - center, -angle );
            // Shrinking the half-extents by the radius lets the rounded corners still reach them.
            // For half (4,2) and radius 0, a point at (6,0) gives d = (2,-2) and a distance of 2.
            Vector2 d = new Vector2( Mathf.Abs( q.x ), Mathf.Abs( q.y ) ) - half + new Vector2( radius, radius );
            return new Vector2( Mathf.Max( d.x, 0f ), Mathf.Max( d.y, 0f ) ).magnitude
                + Mathf.Min( Mathf.Max( d.x, d.y ), 0f ) - radius;
        }

        // Coverage of a pixel by a triangle, from sixteen samples inside it.
        internal static float Triangle( Vector2 p, Vector2 a, Vector2 b, Vector2 c )
        {
            int inside = 0;
            for( int i = 0; i < 16; i++ )
            {
                // The samples sit on a 4x4 grid at offsets of ±0.125 and ±0.375 from the pixel
                // center.
                Vector2 s = p + new Vector2( ( i % 4 - 1.5f ) / 4f, ( i / 4 - 1.5f ) / 4f );
                float ab = Cross( s, a, b );
                float bc = Cross( s, b, c );
                float ca = Cross( s, c, a );
                bool neg = ab < 0 || bc < 0 || ca < 0;
                bool pos = ab > 0 || bc > 0 || ca > 0;
                // A sample is inside unless the edge signs disagree, so either winding works and
                // points exactly on an edge count as inside.
                if( !( neg && pos ) )
                    inside++;
            }
            return inside / 16f;
        }

        internal static Vector2 Rotate( Vector2 v, float degrees )
        {
            float radians = degrees * Mathf.Deg2Rad, cos = Mathf.Cos( radians ), sin = Mathf.Sin( radians );
            // Positive degrees turn counterclockwise.
            return new Vector2( v.x * cos - v.y * sin, v.x * sin + v.y * cos );
        }

        // Blended by alpha, with the result keeping the larger of the two alphas.
        internal static Color Over( Color under, Color over, float alpha ) => alpha <= 0 ? under :
            new Color( Mathf.Lerp( under.r, over.r, alpha ), Mathf.Lerp( under.g, over.g, alpha ), Mathf.Lerp( under.b, over.b, alpha ), Mathf.Max( under.a, alpha ) );

        /// <summary>
        /// The sign tells which side of the line through a and b the point lies on.
        /// </summary>
        private static float Cross( Vector2 p, Vector2 a, Vector2 b ) => ( p.x - b.x ) * ( a.y - b.y ) - ( a.x - b.x ) * ( p.y - b.y );
    }
}

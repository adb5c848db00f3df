/*
 * Builds composite meshes from Unity's built-in cylinder, cube and sphere. Callers add
 * CombineInstance entries with TRS matrices to a list, then Merge bakes them into one mesh on a
 * new child object with a single material. The primitive meshes are fetched lazily and shared by
 * every caller. Snap-point and child-snapshot helpers sit alongside.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorteRex.Shared
{
    // Primitive shapes combined into one mesh per visual object rather than
    // left as a hierarchy of renderers.
    internal static class Shapes
    {
        private static Mesh _cylinder;
        private static Mesh _cube;
        private static Mesh _sphere;

        /// <summary>
        /// The first access creates the primitive. The returned mesh is shared, so altering it
        /// would change every later merge.
        /// </summary>
        internal static Mesh Cylinder => _cylinder ?? ( _cylinder = Primitive( PrimitiveType.Cylinder ) );
        internal static Mesh Cube => _cube ?? ( _cube = Primitive( PrimitiveType.Cube ) );
        internal static Mesh Sphere => _sphere ?? ( _sphere = Primitive( PrimitiveType.Sphere ) );

        // Created and destroyed at once; the shared mesh is cached, one per shape.
        private static Mesh Primitive( PrimitiveType type )
        {
            GameObject temp = GameObject.CreatePrimitive( type );
            Mesh mesh = temp.GetComponent<MeshFilter>().sharedMesh;
            // Destroying the temporary object leaves the built-in mesh asset intact.
            Object.Destroy( temp );
            return mesh;
        }

        internal static void Tube( List<CombineInstance> parts, Vector3 from, Vector3 to, float diameter )
        {
            Vector3 span = to - from;
            // A zero-length span would give a degenerate rotation and zero height, so it is
            // skipped.
            if( span.sqrMagnitude < 1e-6f )
                return;

            // The built-in cylinder is 2 units tall and 1 wide, hence half the length on Y. From
            // (0,0,0) to (0,4,0) at diameter 0.2 gives center (0,2,0) and scale (0.2,2,0.2).
            Matrix4x4 transform = Matrix4x4.TRS( ( from + to ) * 0.5f, Quaternion.FromToRotation( Vector3.up, span ), new Vector3( diameter, span.magnitude * 0.5f, diameter ) );
            parts.Add( new CombineInstance { mesh = Cylinder, transform = transform } );
        }

        internal static void Box( List<CombineInstance> parts, Vector3 center, Vector3 size ) => Box( parts, center, size, Quaternion.identity );

        internal static void Box( List<CombineInstance> parts, Vector3 center, Vector3 size, Quaternion rotation )
        {
            // The built-in cube is one unit, so size maps straight to scale.
            parts.Add( new CombineInstance { mesh = Cube, transform = Matrix4x4.TRS( center, rotation, size ) } );
        }

        internal static void Ball( List<CombineInstance> parts, Vector3 center, float diameter )
        {
            // The built-in sphere is one unit across, so the diameter is the scale.
            parts.Add( new CombineInstance { mesh = Sphere, transform = Matrix4x4.TRS( center, Quaternion.identity, Vector3.one * diameter ) } );
        }

        internal static GameObject Merge( Transform parent, string name, List<CombineInstance> parts, Material material )
        {
            GameObject visual = new GameObject( name ) { layer = parent.gameObject.layer };
            visual.transform.SetParent( parent, false );

            // 32-bit indices lift the 65,535-vertex limit for large merges.
            Mesh mesh = new Mesh { name = name, indexFormat = IndexFormat.UInt32 };
            // Merging submeshes yields one submesh, matching the single material, and each entry's
            // matrix is applied.
            mesh.CombineMeshes( parts.ToArray(), true, true );
            mesh.RecalculateBounds();

            visual.AddComponent<MeshFilter>().sharedMesh = mesh;

            MeshRenderer renderer = visual.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.On;
            return visual;
        }

        internal static void SnapPoint( GameObject prefab, Vector3 position, string name )
        {
            // The tag must be the game's "snappoint" tag exactly. The object is positioned in the
            // prefab's local space.
            GameObject snap = new GameObject( name ) { tag = "snappoint" };
            snap.transform.SetParent( prefab.transform, false );
            snap.transform.localPosition = position;
        }

        // A snapshot of the children rather than the Transform itself.
        internal static List<Transform> Children( this Transform parent )
        {
            // Callers can reparent or destroy children while looping over the list without
            // disturbing enumeration.
            List<Transform> children = new List<Transform>();
            foreach( Transform child in parent )
                children.Add( child );
            return children;
        }
    }
}

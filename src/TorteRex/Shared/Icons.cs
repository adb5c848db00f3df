/*
 * Renders a prefab's icon by copying each mesh renderer onto a temporary holder. Each copy keeps
 * its transform relative to the prefab root. Jotunn's RenderManager then draws the holder at its
 * isometric angle, and the holder is destroyed afterward. A headless server returns null.
 */
using Jotunn.Managers;
using UnityEngine;

namespace TorteRex.Shared
{
    internal static class Icons
    {
        internal static Sprite Render( GameObject prefab, int size = 128 )
        {
            // A headless server has no graphics to render with.
            if( GUIManager.IsHeadless() )
                return null;

            GameObject holder = new GameObject( "VM_IconHolder" );
            // Far below the terrain.
            holder.transform.position = new Vector3( 0, -5000, 0 );

            try
            {
                // Inactive children are included too.
                MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>( true );
                foreach( MeshRenderer source in renderers )
                {
                    MeshFilter filter = source.GetComponent<MeshFilter>();
                    // Renderers without a mesh have nothing to draw.
                    if( filter == null || filter.sharedMesh == null )
                        continue;

                    GameObject part = new GameObject( "Part" );
                    part.transform.SetParent( holder.transform, false );

                    // The renderer's transform relative to the prefab's root.
                    Matrix4x4 local = prefab.transform.worldToLocalMatrix * source.transform.localToWorldMatrix;
                    // Column 3 is the translation. lossyScale is only approximate when the
                    // hierarchy shears.
                    part.transform.localPosition = local.GetColumn( 3 );
                    part.transform.localRotation = local.rotation;
                    part.transform.localScale = local.lossyScale;

                    MeshFilter copy = part.AddComponent<MeshFilter>();
                    copy.sharedMesh = filter.sharedMesh;

                    MeshRenderer renderer = part.AddComponent<MeshRenderer>();
                    renderer.sharedMaterials = source.sharedMaterials;
                }

                return RenderManager.Instance.Render( new RenderManager.RenderRequest( holder ) { Rotation = RenderManager.IsometricRotation, Width = size, Height = size } );
            }
            finally
            {
                // Runs even if rendering throws. Unity defers Destroy to the end of the frame.
                Object.Destroy( holder );
            }
        }
    }
}

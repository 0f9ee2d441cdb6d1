/*
 * Once at Start, sets the render queue on this renderer's shared material, so every renderer using
 * that material is affected.
 */
using UnityEngine;

[ AddComponentMenu( "Effects/SetRenderQueue" ), RequireComponent( typeof( Renderer ) ) ]
public class SetRenderQueue : MonoBehaviour
{
    public int queue = 3001;

    protected void Start()
    {
        Renderer r = GetComponent< Renderer >();
        if (!r || !r.sharedMaterial) return;
        r.sharedMaterial.renderQueue = this.queue;
    }
}

// Stand-in for an outside Unity effects pack that is not here: its beam, texture-sheet animators and timed
// destroyer. The beam finds what it touches by a ray; the animators keep their current frame and UV offset
// (nothing is drawn); DestroyAfterTime destroys its object after its time has run while it is enabled.
using UnityEngine;

/// <summary>A straight beam along the object's forward axis.</summary>
public class FxBeam : MonoBehaviour
{
    public float BeamLength = 20f;
    public LayerMask LayerMask = -1;
    /// <summary>What the beam touches; when nothing, only the point (the beam's end) is set.</summary>
    public RaycastHit hitPoint;

    void Update()
    {
        RaycastHit hit;
        if (Physics.Raycast(transform.position, transform.forward, out hit, BeamLength, LayerMask))
        {
            hitPoint = hit;
        }
        else
        {
            hitPoint = new RaycastHit();
            hitPoint.point = transform.position + transform.forward * BeamLength;
        }
    }
}

/// <summary>Plays a texture sheet of Columns x Rows frames on one material of the object's renderer.</summary>
public class AnimatedTextureUVAnimation : MonoBehaviour
{
    public int Columns = 4;
    public int Rows = 4;
    public float Fps = 30f;
    public bool IsLoop = true;
    /// <summary>Which material of the renderer is animated.</summary>
    public int MaterialIndex;

    public int CurrentFrame { get; private set; }
    /// <summary>The current frame's UV offset in the sheet.</summary>
    public Vector2 Offset { get; private set; }
    float elapsed;

    /// <summary>Adds a copy of this animation to the object, animating its material at the index.</summary>
    public AnimatedTextureUVAnimation CopyTo(GameObject target, int materialIndex)
    {
        AnimatedTextureUVAnimation copy = target.AddComponent<AnimatedTextureUVAnimation>();
        copy.Columns = Columns;
        copy.Rows = Rows;
        copy.Fps = Fps;
        copy.IsLoop = IsLoop;
        copy.MaterialIndex = materialIndex;
        return copy;
    }

    void OnEnable()
    {
        elapsed = 0f;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        int frames = Mathf.Max(1, Columns * Rows);
        int frame = (int)(elapsed * Fps);
        CurrentFrame = IsLoop ? frame % frames : Mathf.Min(frame, frames - 1);
        int columns = Mathf.Max(1, Columns);
        int rows = Mathf.Max(1, Rows);
        Offset = new Vector2((float)(CurrentFrame % columns) / columns, 1f - (float)(CurrentFrame / columns + 1) / rows);
    }
}

/// <summary>Plays a texture sheet of Columns x Rows frames on the object's material.</summary>
public class UVTextureAnimator : MonoBehaviour
{
    public int Columns = 4;
    public int Rows = 4;
    public float Fps = 30f;

    public int CurrentFrame { get; private set; }
    /// <summary>The current frame's UV offset in the sheet.</summary>
    public Vector2 Offset { get; private set; }
    float elapsed;

    void Update()
    {
        elapsed += Time.deltaTime;
        int columns = Mathf.Max(1, Columns);
        int rows = Mathf.Max(1, Rows);
        CurrentFrame = (int)(elapsed * Fps) % (columns * rows);
        Offset = new Vector2((float)(CurrentFrame % columns) / columns, 1f - (float)(CurrentFrame / columns + 1) / rows);
    }
}

/// <summary>Destroys its object once it has been enabled for DestroyTime seconds (disabling it holds the count back).</summary>
public class DestroyAfterTime : MonoBehaviour
{
    public float DestroyTime = 2f;
    float elapsed;

    void OnEnable()
    {
        elapsed = 0f;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed >= DestroyTime)
        {
            enabled = false;
            Destroy(gameObject);
        }
    }
}

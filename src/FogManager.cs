/*
 * Animates a VolumetricFog void, a circular hole in the fog, and writes a fog-of-war texture from
 * it so that areas are revealed or covered again smoothly. In single void mode the hole follows a
 * position, and its radius eases toward a target. In multiple areas mode, clear and fill requests
 * queue up as UpdateNode values, and Update handles them one at a time: the hole grows at the
 * node, the fog-of-war alpha is written when the hole reaches full size, and then the hole shrinks
 * away. Init and Start may come in either order, and the fog setup runs once both have happened.
 * Instant clears requested before Start are stored and applied in Start.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using VolumetricFogAndMist;

public class FogManager : MonoBehaviour
{
  /// <summary>
  /// SingleVoid drives the hole from SetVoidPosition and SetVoidRadius; MultipleAreas drives it
  /// from the clear/fill queue.
  /// </summary>
  public enum EOperatingMode
  {
    SingleVoid,
    MultipleAreas
  }

  [SerializeField, Tooltip("Speed of void area growing or shrinking")]
  private float clearAndFillSpeed = 5;
  [SerializeField, Tooltip("Cleared area edge falloff distance")]
  private float falloffDistance = 50;
  [SerializeField, Tooltip("Cleared area edge falloff power")]
  private float falloffPower = 2;
  [SerializeField, Tooltip("Void overshoot over the cleared area")]
  private float radiusOvershoot = 5;
  [SerializeField, Tooltip("Fog of war cleared area offset")]
  private float radiusOffset = 0;

  /// <summary>
  /// These two angles set the ends of the speed curve in SpeedSLerp, so they control how fast the
  /// hole moves when it is smallest and when it is largest.
  /// </summary>
  [SerializeField, Tooltip("Starting grow (or ending shrink) void speed angle"), Range(1, 89)]
  private float speedStartSlerpAngle = 35;
  [SerializeField, Tooltip("Ending grow (or starting shrink) void speed angle"), Range(1, 89)]
  private float speedEndSlerpAngle = 5;
  [SerializeField, Tooltip("Fog of war texture downscale against terrain texture")]
  private float textureDownscale = 4;

  /// <summary>
  /// Pending clear/fill requests, in arrival order; the node being animated is taken out of this
  /// list and held in currentNode.
  /// </summary>
  private List<UpdateNode> updateQueue = new List<UpdateNode>();

  private EOperatingMode _operatingMode = EOperatingMode.SingleVoid;
  public EOperatingMode operatingMode
  {
    get
    {
      return _operatingMode;
    }
    set
    {
      if (_operatingMode != value)
      {
        _operatingMode = value;
        if (started)
        {
          switch (_operatingMode)
          {
            case EOperatingMode.SingleVoid:
              {
                enabled = voidEnabled;
              }
              break;
            // Switching to areas after Start discards pending requests and turns the current
            // single hole into a clear node that becomes current at once, so its growth continues
            // from the hole's present radius instead of restarting from zero.
            case EOperatingMode.MultipleAreas:
              {
                updateQueue.Clear();
                currentNodeValid = false;
                if (0 < voidRadius)
                {
                  ClearArea(voidPosition, voidRadius);
                  currentNode = updateQueue[0];
                  updateQueue.RemoveAt(0);
                  currentNodeValid = true;
                  currentNodeVoidCleared = false;
                }
                enabled = currentNodeValid;
              }
              break;
          }
        }
      }
    }
  }

  private VolumetricFog fog = null;
  private NavigationManager navigationManager = null;

  public Texture2D FogOfWarTexture
  {
    get
    {
      return (fog != null) ? fog.AL_fogOfWarTexture : null;
    }
  }
  /// <summary>
  /// Raised from InitFog with the fog-of-war texture after its size and area have been set from the
  /// terrain.
  /// </summary>
  public event Action<FogManager, Texture2D> OnFogOfWarTextureChanged = null;

  private bool voidEnabled = false;
  private Vector3 voidPosition;
  private float voidRadius;
  /// <summary>
  /// Radius that scales the single void speed curve; SetVoidRadius only raises it while growing, so
  /// a shrink keeps the scale of the largest recent target.
  /// </summary>
  private float voidSpeedRadius = 0;

  private bool currentNodeValid = false;
  private UpdateNode currentNode;
  /// <summary>
  /// False while the current node's hole grows, and true once the texture has been written and the
  /// hole shrinks.
  /// </summary>
  private bool currentNodeVoidCleared = false;

  private bool started = false;

  private const float FOG_CLEAR = 0;

  private bool awaked = false;
  /// <summary>
  /// The guard lets Init call this before Unity does without looking the fog up twice.
  /// </summary>
  private void Awake()
  {
    if (awaked)
    {
      return;
    }
    awaked = true;

    fog = FindObjectOfType<VolumetricFog>();
    // A disabled fog component is treated as if there were none.
    if ((fog) && (!fog.enabled))
    {
      fog = null;
    }
  }

  public void Init(NavigationManager navigationManager)
  {
    // Makes sure the fog has been looked up even when Init runs before this object's own Awake.
    Awake();

    this.navigationManager = navigationManager;

    // Before Start this only stores the mode, because the setter's conversion runs only once
    // started is true.
    operatingMode = EOperatingMode.MultipleAreas;

    InitFog();
  }

  private struct InstantClearNode
  {
    public Vector3 position;
    public float radius;

    public InstantClearNode(Vector3 position, float radius)
    {
      this.position = position;
      this.radius = radius;
    }
  }
  private List<InstantClearNode> instantClearQueue = new List<InstantClearNode>();

  public void Start()
  {
    started = true;

    // InitFog runs both here and in Init; only the call made once started and navigationManager
    // are both set does the setup.
    InitFog();

    switch (operatingMode)
    {
      case EOperatingMode.SingleVoid:
        {
          enabled = voidEnabled;
        }
        break;
      case EOperatingMode.MultipleAreas:
        {
          enabled = currentNodeValid || (0 < updateQueue.Count);
        }
        break;
    }

    // Clears requested through InstantClearArea before Start are applied now, with the same radius
    // offset that later calls use.
    foreach (var instantClearNode in instantClearQueue)
    {
      var radius = AlteredFoWRadius(instantClearNode.radius);
      if (fog != null)
      {
        fog.AL_SetFogOfWarAlpha(instantClearNode.position, radius, FOG_CLEAR);
      }
    }
    instantClearQueue.Clear();
    // The list is not needed after this, since InstantClearArea writes directly once started.
    instantClearQueue = null;
  }

  private void Update()
  {
    // Nothing moves while a save or load is in progress, or while time is stopped (a zero delta,
    // as with timeScale 0).
    if (GameLogic.isLoadingSaving)
    {
      return;
    }

    if (Time.deltaTime <= 0)
    {
      return;
    }

    // With the defaults 35 and 5 the angles are -145 and -5, so SpeedSLerp starts near 0.57 of
    // clearAndFillSpeed, peaks at full speed about 39% of the way, and ends near 0.09 of it.
    var startAngle = -180.0f + speedStartSlerpAngle;
    var endAngle = -speedEndSlerpAngle;

    switch (operatingMode)
    {
      case EOperatingMode.SingleVoid:
        {
          var speedRadius = AlteredVoidRadius(voidSpeedRadius);
          var targetRadius = AlteredVoidRadius(voidRadius);

          fog.fogVoidPosition = new Vector3(voidPosition.x, fog.baselineHeight, voidPosition.z);
          
          // Speed is negated when the current radius exceeds the target radius, which is how the
          // single void shrinks.
          var speed = SpeedSLerp(startAngle, endAngle, fog.fogVoidRadius, speedRadius);
          if (targetRadius < fog.fogVoidRadius) speed = -speed;
          var step = speed * Time.deltaTime;
          // The step is clamped so the radius stops exactly at the target and does not overshoot
          // it in either direction.
          if (0 < step)
          {
            fog.fogVoidRadius = Mathf.Min(fog.fogVoidRadius + step, targetRadius);
          }
          else
          {
            fog.fogVoidRadius = Mathf.Max(fog.fogVoidRadius + step, targetRadius);
          }
          // Falloff uses the single void's speed curve radius, which is at least 1 while shown.
          fog.fogVoidFallOff = Mathf.Lerp(0, 1, fog.fogVoidRadius / voidSpeedRadius);
        }
        break;
      case EOperatingMode.MultipleAreas:
        {
          // With no node in progress, the next one is taken from the front of the queue and its
          // hole is placed at the node's x and z on the fog baseline; an empty queue disables the
          // component until AddToQueue enables it again.
          if (!currentNodeValid)
          {
            if (0 < updateQueue.Count)
            {
              currentNode = updateQueue[0];
              updateQueue.RemoveAt(0);
              currentNodeValid = true;

              fog.fogVoidPosition = new Vector3(currentNode.position.x, fog.baselineHeight, currentNode.position.z);

              if (currentNode.clear)
              {
                fog.fogVoidRadius = 0;
                fog.fogVoidFallOff = 0;
                currentNodeVoidCleared = false;
              }
              else
              {
                var clearedNodeRadius = AlteredVoidRadius(currentNode.radius);
                // A fill starts its hole already near the rim, where a clear node's shrink ends.
                // For example, with radius 100, offset 0, overshoot 5 and falloff 50, the full
                // size is 105 and a fill starts at 50.
                fog.fogVoidRadius = clearedNodeRadius - falloffDistance - radiusOvershoot; 
                fog.fogVoidFallOff = Mathf.Lerp(0, 1, fog.fogVoidRadius / currentNode.radius);
                currentNodeVoidCleared = false;
              }
            }
            else
            {
              enabled = false;
            }
          }
          else
          {
            // The curve is scaled by the node's full hole size, so growth slows toward the end,
            // and a shrink starts slowly and then speeds up.
            var clearedNodeRadius = AlteredVoidRadius(currentNode.radius);
            var speed = SpeedSLerp(startAngle, endAngle, fog.fogVoidRadius, clearedNodeRadius);
            var step = speed * Time.deltaTime;
            if (currentNode.clear)
            {
              if (!currentNodeVoidCleared)
              {
                fog.fogVoidRadius += step;
                // The falloff ratio uses the node's raw radius, and Mathf.Lerp clamps it, so the
                // falloff holds at 1 once the hole reaches that radius.
                fog.fogVoidFallOff = Mathf.Lerp(0, 1, fog.fogVoidRadius / currentNode.radius);

                // At full size the texture under the hole is cleared, at the radius without
                // overshoot, so the hole can shrink while the area stays revealed.
                if (clearedNodeRadius <= fog.fogVoidRadius)
                {
                  var fogOfWarArea = AlteredFoWRadius(currentNode.radius);
                  fog.AL_SetFogOfWarAlpha(currentNode.position, fogOfWarArea, FOG_CLEAR);
                  currentNodeVoidCleared = true;
                }
              }
              else
              {
                fog.fogVoidRadius -= step;
                fog.fogVoidFallOff = Mathf.Lerp(0, 1, fog.fogVoidRadius / currentNode.radius);

                // A clear node only shrinks back to the rim (50 in the example above) before the
                // hole snaps to zero and the next node can start.
                if (fog.fogVoidRadius < clearedNodeRadius - falloffDistance - radiusOvershoot)
                {
                  fog.fogVoidRadius = 0;
                  fog.fogVoidFallOff = 0;
                  currentNodeValid = false;
                }
              }
            }
            else
            {
              if (!currentNodeVoidCleared)
              {
                fog.fogVoidRadius += step;
                fog.fogVoidFallOff = Mathf.Lerp(0, 1, fog.fogVoidRadius / currentNode.radius);

                if (clearedNodeRadius <= fog.fogVoidRadius)
                {
                  var fogOfWarArea = AlteredFoWRadius(currentNode.radius);
                  // The fill covers the area again with ResetFogOfWarAlpha while the hole is fully
                  // open, then shrinks the hole all the way to zero.
                  fog.ResetFogOfWarAlpha(currentNode.position, fogOfWarArea, FOG_CLEAR);
                  currentNodeVoidCleared = true;
                }
              }
              else
              {
                fog.fogVoidRadius -= step;
                fog.fogVoidFallOff = Mathf.Lerp(0, 1, fog.fogVoidRadius / currentNode.radius);

                if (fog.fogVoidRadius <= 0)
                {
                  fog.fogVoidRadius = 0;
                  fog.fogVoidFallOff = 0;
                  currentNodeValid = false;
                }
              }
            }
          }
        }
        break;
    }
  }

  private void InitFog()
  {
    // Setup needs both the terrain data from navigationManager and Start to have run.
    if ((started) && (navigationManager != null))
    {
      if ((fog != null) && (navigationManager != null))
      {
        // The texture side is the terrain width divided by textureDownscale, rounded up to a power
        // of two: a terrain 1000 wide with downscale 4 gives 250, so 256.
        fog.fogOfWarTextureSize = Mathf.NextPowerOfTwo((int)(navigationManager.terrainSize.x / textureDownscale));
        fog.fogOfWarCenter = navigationManager.terrainCenter;
        fog.fogOfWarSize = navigationManager.terrainSize;
        fog.fogOfWarEnabled = true;

        fog.fogVoidDepth = 0;
        fog.fogVoidHeight = 0;
        fog.fogVoidRadius = 0;
        fog.fogVoidFallOff = 0;

        fog.AL_fogOfWarVoidFalloffDistance = falloffDistance;
        fog.AL_fogOfWarVoidFalloffPower = falloffPower;

        if (OnFogOfWarTextureChanged != null)
        {
          OnFogOfWarTextureChanged(this, FogOfWarTexture);
        }
      }

      if (updateQueue.Count == 0)
      {
        enabled = false;
      }
      else
      {
        enabled = true;
      }
    }
  }

  public void ClearArea(Vector3 position, float radius)
  {
    AddToQueue(position, radius, true);
  }

  public void FillArea(Vector3 position, float radius)
  {
    AddToQueue(position, radius, false);
  }

  /// <summary>
  /// Writes the fog-of-war at once without animating the hole; before Start the request is stored
  /// and replayed in Start.
  /// </summary>
  public void InstantClearArea(Vector3 position, float radius)
  {
    if (started)
    {
      var area = AlteredFoWRadius(radius);
      if (fog != null)
      {
        fog.AL_SetFogOfWarAlpha(position, area, FOG_CLEAR);
      }
    }
    else
    {
      instantClearQueue.Add(new InstantClearNode(position, radius));
    }
  }

  /// <summary>
  /// HideVoid and ShowVoid both reset the hole to zero size immediately; HideVoid stops Update, and
  /// ShowVoid restarts it with a target of zero until SetVoidRadius is called.
  /// </summary>
  public void HideVoid()
  {
    fog.fogVoidRadius = 0;
    fog.fogVoidFallOff = 0;
    voidRadius = 0;
    voidSpeedRadius = 0;
    voidEnabled = false;
    enabled = false;
  }

  public void ShowVoid()
  {
    fog.fogVoidRadius = 0;
    fog.fogVoidFallOff = 0;
    voidRadius = 0;
    voidSpeedRadius = 1;
    voidEnabled = true;
    enabled = true;
  }

  public void SetVoidPosition(Vector3 position)
  {
    voidPosition = position;
  }

  public void SetVoidRadius(float radius)
  {
    // For example, SetVoidRadius(40) from zero sets the scale to 40, and a later SetVoidRadius(10)
    // keeps it at 40, so the shrink from 40 begins at the slow end of the curve.
    if ((voidRadius < radius) || (fog.fogVoidRadius == 0))
    {
      voidSpeedRadius = Mathf.Max(1, radius);
    }
    voidRadius = radius;
  }

  /// <summary>
  /// With offset 0 and overshoot 5, a radius of 20 gives a hole of 25 while AlteredFoWRadius writes
  /// only 20 to the texture; both results are clamped at zero.
  /// </summary>
  private float AlteredVoidRadius(float radius)
  {
    return Mathf.Max(0, radius + (radiusOffset + radiusOvershoot));
  }

  private float AlteredFoWRadius(float radius)
  {
    return Mathf.Max(0, radius + (radiusOffset));
  }

  private void AddToQueue(Vector3 position, float radius, bool clear)
  {
    // A request matching the current node is not queued; it can only change the current node's
    // kind.
    if ((currentNodeValid) && (currentNode.IsSimilar(position, radius)))
    {
      if (currentNode.clear != clear)
      {
        currentNode.clear = clear;
        // Toggling the phase reverses the animation. A clear node that is still growing becomes a
        // fill already past its write, so it just shrinks without touching the texture. A clear
        // node that is already shrinking becomes a fill that grows again and covers the area. The
        // assignment sticks because currentNode is a field.
        currentNodeVoidCleared = !currentNodeVoidCleared;
      }
    }
    else
    {
      for (int i = 0; i < updateQueue.Count; ++i)
      {
        UpdateNode node = updateQueue[i];
        if (node.IsSimilar(position, radius))
        {
          // An opposite request for a queued node cancels both: the pending node is removed and
          // the new one is not added. A duplicate of the same kind is dropped.
          if (node.clear != clear)
          {
            updateQueue.RemoveAt(i);
          }
          return;
        }
      }

      var node2 = new UpdateNode(position, radius, clear);

      // Without a fog, nothing is queued.
      if (fog != null)
      {
        updateQueue.Add(node2);
        if (0 < updateQueue.Count)
        {
          enabled = true;
        }
      }
    }
  }

  /// <summary>
  /// Slerps between two unit vectors pitched about X by the given angles and returns the height of
  /// the result times clearAndFillSpeed; the fraction current/cleared picks the point on the arc,
  /// and Vector3.Slerp clamps it to 0..1.
  /// </summary>
  private float SpeedSLerp(float startAngle, float endAngle, float currentRadius, float clearedRadius)
  {
    return Vector3.Slerp(Quaternion.Euler(startAngle, 0, 0) * Vector3.forward, 
                         Quaternion.Euler(endAngle, 0, 0) * Vector3.forward,
                         currentRadius / clearedRadius).y * 
           clearAndFillSpeed;
  }

  private struct UpdateNode
  {
    public Vector3 position;
    public float radius;
    public bool clear;

    public UpdateNode(Vector3 position, float radius, bool clear)
    {
      this.position = position;
      this.radius = radius;
      this.clear = clear;
    }

    /// <summary>
    /// Matches x and z within float tolerance and ignores height, while the radius must be exactly
    /// equal.
    /// </summary>
    public bool IsSimilar(Vector3 position, float radius)
    {
      return (Mathf.Approximately(this.position.x, position.x)) && 
             (Mathf.Approximately(this.position.z, position.z)) && 
             (this.radius == radius);
    }
  }
}

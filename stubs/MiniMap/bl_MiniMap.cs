// Stand-in for UGUI MiniMap (the bl_* classes), an outside Unity asset that is not here. The minimap keeps its
// settings, camera and texture; its orthographic camera follows the zoom (DefaultHeight between minHeight and
// maxHeight); items place their icons on the map from their world position. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class bl_MiniMap : MonoBehaviour
{
    public enum MapType { Target, World }
    public enum RenderType { RealTime, Picture }

    /// <summary>The minimap last enabled; its items place themselves on it.</summary>
    public static bl_MiniMap Current { get; private set; }

    public MapType m_MapType = MapType.Target;
    public RenderType m_Type = RenderType.RealTime;
    public string LevelName = string.Empty;
    /// <summary>The level's area in the world.</summary>
    public RectTransform WorldSpace;
    public float minHeight = 5f;
    public float maxHeight = 80f;
    /// <summary>The zoom: the camera's orthographic size.</summary>
    public float DefaultHeight = 30f;
    public Texture MapTexture;
    public Camera MMCamera;
    /// <summary>The map's area in the UI.</summary>
    public RectTransform MMUIRoot;
    public Image PlayerIcon;
    /// <summary>The object the map follows.</summary>
    public GameObject Target;
    public float IconScaler = 1f;

    /// <summary>UI units per world unit on the map, from RecalculateSpacingAndRatio.</summary>
    public Vector2 UIWorldRatio { get; private set; } = Vector2.one;

    void Awake()
    {
        if (MMCamera == null)
            MMCamera = GetComponentInChildren<Camera>(true);
        if (MMCamera == null)
        {
            var go = new GameObject("MiniMapCamera");
            go.transform.SetParent(transform, false);
            MMCamera = go.AddComponent<Camera>();
        }
        MMCamera.orthographic = true;
    }

    void OnEnable()
    {
        Current = this;
    }

    void OnDisable()
    {
        if (Current == this)
            Current = null;
    }

    void Update()
    {
        if (MMCamera != null)
            MMCamera.orthographicSize = Mathf.Clamp(DefaultHeight, minHeight, maxHeight);
    }

    /// <summary>Follows the object; it gets a map item if it has none.</summary>
    public void SetTarget(GameObject target)
    {
        Target = target;
        if (target != null && target.GetComponent<bl_MiniMapItem>() == null)
            target.AddComponent<bl_MiniMapItem>();
    }

    public void SetMapTexture(Texture texture)
    {
        MapTexture = texture;
    }

    /// <summary>Works out UI units per world unit from the map's UI size and the camera's view.</summary>
    public void RecalculateSpacingAndRatio()
    {
        if (MMCamera == null || MMUIRoot == null || MMCamera.orthographicSize <= 0f)
            return;
        Vector2 size = MMUIRoot.rect.size;
        float view = MMCamera.orthographicSize * 2f;
        UIWorldRatio = new Vector2(size.x / view, size.y / view);
    }
}

public class bl_MiniMapItem : MonoBehaviour
{
    /// <summary>Every enabled item.</summary>
    public static List<bl_MiniMapItem> MiniMapItemList = new List<bl_MiniMapItem>();

    public Sprite Icon;
    /// <summary>Kept at the map's edge when outside the map.</summary>
    public bool OffScreen = true;
    public bool isInteractable = true;
    public float Size = 20f;

    /// <summary>The icon's position on the map, from the map's centre, in UI units.</summary>
    public Vector2 IconPosition { get; private set; }
    /// <summary>Whether the icon shows on the map now.</summary>
    public bool IconVisible { get; private set; }

    void OnEnable()
    {
        if (!MiniMapItemList.Contains(this))
            MiniMapItemList.Add(this);
    }

    void OnDisable()
    {
        MiniMapItemList.Remove(this);
    }

    public void SetIcon(Sprite icon)
    {
        Icon = icon;
    }

    /// <summary>Places the icon on the current map from this object's position.</summary>
    public void InternalUpdate()
    {
        bl_MiniMap map = bl_MiniMap.Current;
        if (map == null || map.MMCamera == null || map.MMUIRoot == null)
        {
            IconVisible = false;
            return;
        }
        Vector3 offset = transform.position - map.MMCamera.transform.position;
        Vector2 pos = new Vector2(offset.x * map.UIWorldRatio.x, offset.z * map.UIWorldRatio.y);
        Vector2 half = map.MMUIRoot.rect.size * 0.5f;
        bool inside = Mathf.Abs(pos.x) <= half.x && Mathf.Abs(pos.y) <= half.y;
        if (!inside && OffScreen)
            pos = new Vector2(Mathf.Clamp(pos.x, -half.x, half.x), Mathf.Clamp(pos.y, -half.y, half.y));
        IconPosition = pos;
        IconVisible = Icon != null && (inside || OffScreen);
    }
}

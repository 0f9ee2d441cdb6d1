using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What a scene file would hold: objects with the game's components, and the serialized references between them.
/// Widgets (texts, buttons, toggles, images...) and art that a component references are made as children or blank
/// placeholders, as a designer would have dragged them in; the game's own components are wired explicitly.
/// </summary>
public static class SceneKit
{
    /// <summary>A new object, child of parent when one is given.</summary>
    public static GameObject Object(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A new UI object (with a RectTransform, as Unity gives every object under a canvas), child of parent
    /// when one is given.</summary>
    public static GameObject UI(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A new child object holding a component of type T, its widget references filled.</summary>
    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = Object(name, parent);
        T component = go.GetComponent<T>() ?? go.AddComponent<T>();
        Widgets(component);
        return component;
    }

    /// <summary>A component of type T on an existing object, its widget references filled.</summary>
    public static T On<T>(GameObject go) where T : Component
    {
        T component = go.GetComponent<T>() ?? go.AddComponent<T>();
        Widgets(component);
        return component;
    }

    /// <summary>Sets a serialized field, as the scene file would.</summary>
    public static void Set(object component, string field, object value)
    {
        StandInPlayer.SetField(component, field, value);
    }

    static readonly Type[] widgetTypes =
    {
        typeof(RectTransform), typeof(Transform), typeof(GameObject), typeof(TextMeshProUGUI), typeof(TMP_Text), typeof(Text),
        typeof(Image), typeof(RawImage), typeof(Button), typeof(Toggle), typeof(ToggleGroup), typeof(Slider), typeof(Scrollbar),
        typeof(ScrollRect), typeof(Dropdown), typeof(InputField), typeof(TMP_InputField), typeof(CanvasGroup), typeof(Canvas),
        typeof(Animator), typeof(LayoutElement), typeof(VerticalLayoutGroup), typeof(HorizontalLayoutGroup), typeof(GridLayoutGroup),
    };

    /// <summary>
    /// Fills the component's null serialized references to widgets with new children named after the fields, and its
    /// references to art with blank placeholders.
    /// </summary>
    public static void Widgets(Component component)
    {
        for (Type t = component.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(component) as UnityEngine.Object != null)
                    continue;
                object value = Placeholder(f.FieldType, f.Name.TrimStart('_'), component.transform);
                if (value != null)
                    f.SetValue(component, value);
            }
        }
    }

    static object Placeholder(Type type, string name, Transform parent)
    {
        if (type == typeof(Texture2D) || type == typeof(Texture))
            return new Texture2D(1, 1) { name = name };
        if (type == typeof(Sprite))
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        if (type == typeof(AudioClip))
            return AudioClip.Create(name, 44100, 1, 44100, false);
        if (type == typeof(Material))
            return new Material(Shader.Find("Standard")) { name = name };
        if (Array.IndexOf(widgetTypes, type) < 0)
            return null;
        // Under a UI object (or for a UI component) the child is a UI object, as in Unity.
        bool ui = parent is RectTransform || (type != typeof(GameObject) && type != typeof(Transform));
        GameObject go = ui ? UI(name, parent) : Object(name, parent);
        if (type == typeof(GameObject))
            return go;
        if (type == typeof(Transform))
            return go.transform;
        if (type == typeof(RectTransform) || type == typeof(TMP_Text))
            return type == typeof(TMP_Text) ? (object)go.AddComponent<TextMeshProUGUI>() : go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>();
        Component widget = go.AddComponent(type);
        var selectable = widget as Selectable;
        if (selectable != null && selectable.targetGraphic == null)
            selectable.targetGraphic = go.AddComponent<Image>();
        return widget;
    }
}

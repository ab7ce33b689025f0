// The scene builder's wiring helper: what the engine's scene file would hold in a component's serialized fields.
using System;
using System.Collections;
using System.Reflection;
using RuntimeInspectorNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static class Wire
{
    // Array and list fields of scene objects get this many entries unless set by hand first.
    public const int ArrayCount = 8;

    // The field types that get a fresh child object named after the field.
    private static readonly Type[] sceneTypes =
    {
        typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(Button), typeof(Toggle), typeof(Image),
        typeof(Text), typeof(TextMeshProUGUI), typeof(TextMeshPro), typeof(TMP_InputField), typeof(InputField),
        typeof(CanvasGroup), typeof(Animator), typeof(SpriteRenderer), typeof(MeshRenderer), typeof(ChangeColor),
        typeof(HorizontalScrollSnap), typeof(RuntimeHierarchy), typeof(RuntimeInspector)
    };

    public static GameObject Obj(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    // A UI object: its transform is a RectTransform.
    public static GameObject Ui(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    // A component on a new child, a UI object under a UI parent.
    public static T Add<T>(Transform parent, string name) where T : Component
    {
        return (T)Make(typeof(T), name, parent);
    }

    public static TextMeshProUGUI Label(Transform parent, string name, string text)
    {
        var label = Add<TextMeshProUGUI>(parent, name);
        label.text = text;
        return label;
    }

    // Puts the objects of the member fields under the object of the group field, making each one unless set.
    public static Transform Group(Component owner, string group, params string[] members)
    {
        Transform parent = Field(owner, group, owner.transform);
        foreach (string member in members)
        {
            Field(owner, member, parent);
        }
        return parent;
    }

    private static Transform Field(Component owner, string name, Transform parent)
    {
        FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        object value = field.GetValue(owner);
        if (value == null || value is IList list && list.Count == 0)
        {
            value = field.FieldType.IsArray ? MakeMany(field.FieldType, field.FieldType.GetElementType(), name, parent) : Make(field.FieldType, name, parent);
            field.SetValue(owner, value);
        }
        return value is GameObject go ? go.transform : (value as Component)?.transform;
    }

    // Fills the unset serialized fields: scene objects become children named after the field, art gets a
    // blank placeholder, and the [Serializable] data objects are filled the same way (art only).
    public static T Fill<T>(T component) where T : Component
    {
        FillFields(component, component.transform);
        return component;
    }

    private static void FillFields(object owner, Transform parent)
    {
        for (Type type = owner.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                {
                    continue;
                }
                object value = field.GetValue(owner);
                Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.IsGenericType ? field.FieldType.GetGenericArguments()[0] : null;
                if (parent != null && value == null && IsSceneType(field.FieldType))
                {
                    field.SetValue(owner, Make(field.FieldType, field.Name, parent));
                }
                else if (parent != null && value is IList list && list.Count == 0 && IsSceneType(element))
                {
                    field.SetValue(owner, MakeMany(field.FieldType, element, field.Name, parent));
                }
                else if (value == null && (field.FieldType == typeof(Sprite) || field.FieldType == typeof(Material) || field.FieldType == typeof(Mesh)))
                {
                    field.SetValue(owner, Asset(field.FieldType));
                }
                else if (value != null && IsData(field.FieldType))
                {
                    FillFields(value, null);
                }
                else if (value is IList items && IsData(element))
                {
                    foreach (object item in items)
                    {
                        FillFields(item, null);
                    }
                }
            }
        }
    }

    public static object Asset(Type type)
    {
        if (type == typeof(Sprite))
        {
            return new Sprite();
        }
        return type == typeof(Material) ? new Material(Shader.Find("Standard")) : (object)new Mesh();
    }

    private static IList MakeMany(Type type, Type element, string name, Transform parent)
    {
        IList list = type.IsArray ? Array.CreateInstance(element, ArrayCount) : (IList)Activator.CreateInstance(type);
        for (int i = 0; i < ArrayCount; i++)
        {
            if (type.IsArray)
            {
                list[i] = Make(element, name + i, parent);
            }
            else
            {
                list.Add(Make(element, name + i, parent));
            }
        }
        return list;
    }

    private static object Make(Type type, string name, Transform parent)
    {
        GameObject go = parent is RectTransform ? Ui(parent, name) : Obj(parent, name);
        if (type == typeof(GameObject))
        {
            return go;
        }
        if (type == typeof(RectTransform))
        {
            return go.AddComponent<RectTransform>();
        }
        if (type == typeof(Transform))
        {
            return go.transform;
        }
        if (typeof(Selectable).IsAssignableFrom(type))
        {
            go.AddComponent<Image>();
        }
        return go.AddComponent(type);
    }

    private static bool IsSceneType(Type type)
    {
        return type != null && Array.IndexOf(sceneTypes, type) >= 0;
    }

    // A [Serializable] data class of the game (not an engine object or a BCL type).
    private static bool IsData(Type type)
    {
        return type != null && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(UnityEngine.Object).IsAssignableFrom(type) && (type.Namespace == null || !type.Namespace.StartsWith("System"));
    }
}

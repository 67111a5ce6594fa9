// Builders for the objects a scene is made of, by name: a panel, a TextMeshPro text, a button, an input field, a
// toggle, a dropdown, a scroll view; and Set, which fills a serialized field as the editor's inspector does.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class Ui
    {
        public static GameObject Panel(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>A new panel holding a component of type T.</summary>
        public static T Add<T>(string name, Transform parent, bool active = true) where T : Component => Panel(name, parent, active).AddComponent<T>();

        public static TMP_Text Text(string name, Transform parent, string text = "")
        {
            var t = Add<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        public static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            var b = Add<Button>(name, parent);
            b.targetGraphic = b.gameObject.AddComponent<Image>();
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        public static TMP_InputField Input(string name, Transform parent, UnityAction<string> onValueChanged = null)
        {
            var f = Add<TMP_InputField>(name, parent);
            f.textComponent = Text("Text", f.transform);
            f.placeholder = Text("Placeholder", f.transform);
            if (onValueChanged != null) f.onValueChanged.AddListener(onValueChanged);
            return f;
        }

        public static Toggle Toggle(string name, Transform parent, UnityAction<bool> onValueChanged = null)
        {
            var t = Add<Toggle>(name, parent);
            t.graphic = Add<Image>("Checkmark", t.transform);
            if (onValueChanged != null) t.onValueChanged.AddListener(onValueChanged);
            return t;
        }

        public static TMP_Dropdown Dropdown(string name, Transform parent)
        {
            var d = Add<TMP_Dropdown>(name, parent);
            d.captionText = Text("Caption", d.transform);
            return d;
        }

        public static ScrollRect Scroll(string name, Transform parent, UnityAction<Vector2> onValueChanged = null)
        {
            var s = Add<ScrollRect>(name, parent);
            s.content = Panel("Content", s.transform).GetComponent<RectTransform>();
            if (onValueChanged != null) s.onValueChanged.AddListener(onValueChanged);
            return s;
        }

        /// <summary>Sets a serialized field (public or private, declared on the type or a base) of a component or asset.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                {
                    f.SetValue(target, value);
                    return target;
                }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}

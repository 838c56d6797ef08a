// Host program: tiny builders for scene content (objects, texts, buttons, panels, inputs, list-row prefabs), as the scene files would hold it.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static class Kit
    {
        public static GameObject Object(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        // A root panel, hidden unless active.
        public static GameObject Panel(string name, bool active = false) => Object(name, null, active);

        public static TextMeshProUGUI Text(GameObject parent, string name, string text = "", bool active = true)
        {
            var t = Object(name, parent, active).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        // The click is wired to the action, as the inspector would wire it.
        public static Button Button(GameObject parent, string name, string label, UnityAction onClick)
        {
            var b = Object(name, parent).AddComponent<Button>();
            Text(b.gameObject, "Label", label);
            b.onClick.AddListener(onClick);
            return b;
        }

        // A button that closes its panel.
        public static Button Back(GameObject panel) => Button(panel, "Back", "Back", () => panel.SetActive(false));

        // An input field with a caption; "Text" shows what was typed.
        public static TMP_InputField Input(GameObject parent, string name, string caption, UnityAction<string> onChanged)
        {
            var f = Object(name, parent).AddComponent<TMP_InputField>();
            Text(f.gameObject, "Label", caption);
            f.textComponent = Text(f.gameObject, "Text");
            f.onValueChanged.AddListener(onChanged);
            return f;
        }

        public static Toggle Toggle(GameObject parent, string name, string label, UnityAction<bool> onChanged)
        {
            var t = Object(name, parent).AddComponent<Toggle>();
            Text(t.gameObject, "Label", label);
            t.onValueChanged.AddListener(onChanged);
            return t;
        }

        public static Slider Slider(GameObject parent, string name, string label, float min, float max, UnityAction<float> onChanged)
        {
            var s = Object(name, parent).AddComponent<Slider>();
            Text(s.gameObject, "Label", label);
            s.minValue = min;
            s.maxValue = max;
            s.onValueChanged.AddListener(onChanged);
            return s;
        }

        // "Label" shows the chosen option.
        public static TMP_Dropdown Dropdown(GameObject parent, string name, string[] options, UnityAction<int> onChanged)
        {
            var d = Object(name, parent).AddComponent<TMP_Dropdown>();
            d.captionText = Text(d.gameObject, "Label");
            foreach (string option in options)
                d.options.Add(new TMP_Dropdown.OptionData(option));
            d.RefreshShownValue();
            d.onValueChanged.AddListener(onChanged);
            return d;
        }

        // A scroll list: the list object is its own viewport; rows go under "Content".
        public static GameObject List(GameObject parent, string name, out GameObject content)
        {
            GameObject list = Object(name, parent);
            content = Object("Content", list);
            return list;
        }

        // A list-row prefab: a button, its "Label" and a hidden "Selected" mark; wire sets the row script's fields.
        public static T Row<T>(string name, Action<T, Button, GameObject> wire) where T : Component => Player.Asset(() =>
        {
            GameObject row = Object(name);
            Button button = row.AddComponent<Button>();
            Text(row, "Label");
            GameObject selected = Text(row, "Selected", "selected", false).gameObject;
            T script = row.AddComponent<T>();
            wire(script, button, selected);
            return script;
        });
    }
}

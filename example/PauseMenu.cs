// Host program: the panels of the race's pause menu: the controls (a row a flight channel), the main menu's graphics and audio panels, the song panel; flight input is off while the menu is open.
using System.Collections.Generic;
using System.Reflection;
using TeldaLin;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Example
{
    public static class PauseMenu
    {
        // The bindings of each flight channel, in the order of TeldaLin.Input.
        static readonly string[] bindings = { "Radio", "Gamepad", "Keyboard" };

        public static void Build(RaceMenuController menu, CustomInputInstance input)
        {
            GameObject pause = menu.MainMenu;
            var toggle = pause.AddComponent<InputToggle>();
            Field(toggle, "inputInstance", input);
            Field(toggle, "enableEvent", "OnDisabled");
            pause.AddComponent<MenuFps>();

            SettingsMenu.Graphics(menu.graphicsPanel);
            SettingsMenu.Audio(menu.audioPanel);
            GameObject song = Kit.Object("SongInfo", pause);
            var info = song.AddComponent<SongInfoPanel>();
            info.animator = song.AddComponent<Animator>();
            info.textArtist = Kit.Text(song, "Artist");
            info.textTitle = Kit.Text(song, "Title");

            menu.controlPanel.AddComponent<RebindCleanup>().m_Actions = new List<InputActionReference>();
            var names = new TeldaLin.Input().Flight.actions;
            for (int channel = 0; channel < input.values.Length; channel++)
                Channel(Kit.Object(names[channel].name, menu.controlPanel), input, channel);
        }

        // A button a binding (click, then move the control; escape cancels), Reset, Flip, the bar and the value.
        static void Channel(GameObject row, CustomInputInstance input, int channel)
        {
            var rebinders = new Rebinder[bindings.Length];
            for (int b = 0; b < bindings.Length; b++)
            {
                Rebinder r = null;
                var button = Kit.Button(row, bindings[b], "", () => r.Rebind());
                r = rebinders[b] = button.gameObject.AddComponent<Rebinder>();
                (r.channelIndex, r.bindingIndex, r.inputInstance) = (channel, b, input);
                r.bindButtonText = button.GetComponentInChildren<TMP_Text>();
            }
            // Reset and flip are of the whole channel: every binding's label is shown anew.
            Kit.Button(row, "Reset", "Reset", () => { rebinders[0].Reset(); foreach (Rebinder r in rebinders) r.UpdateButtonText(); });
            Kit.Button(row, "Flip", "Flip", () => { rebinders[0].Flip(); foreach (Rebinder r in rebinders) r.UpdateButtonText(); });

            var visualizer = row.AddComponent<InputActionVisualizer>();
            (visualizer.inputInstance, visualizer.actionIndex) = (input, channel);
            visualizer.barContainer = Kit.Object("Bar", row);
            visualizer.barContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
            visualizer.barNegative = Kit.Object("Negative", visualizer.barContainer);
            visualizer.barPositive = Kit.Object("Positive", visualizer.barContainer);
            visualizer.valueText = Kit.Text(row, "Value");
            var shown = visualizer.barContainer.AddComponent<BarText>();
            (shown.negative, shown.positive) = (visualizer.barNegative.GetComponent<RectTransform>(), visualizer.barPositive.GetComponent<RectTransform>());
            shown.text = Kit.Text(visualizer.barContainer, "Shown");
        }

        // A private [SerializeField], as the scene file sets it; an enum by its name.
        static void Field(object target, string name, object value)
        {
            FieldInfo field = target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(target, field.FieldType.IsEnum ? System.Enum.Parse(field.FieldType, (string)value) : value);
        }
    }

    // The bar as it would be drawn: the negative bar left of the middle, the positive one right of it, a '#' each tenth.
    public class BarText : MonoBehaviour
    {
        public RectTransform negative, positive;
        public TextMeshProUGUI text;

        void LateUpdate()
        {
            float half = GetComponent<RectTransform>().rect.width / 2;
            int n = Mathf.Clamp((int)(negative.rect.width / half * 10 + 0.5f), 0, 10);
            int p = Mathf.Clamp((int)(positive.rect.width / half * 10 + 0.5f), 0, 10);
            text.text = new string('-', 10 - n) + new string('#', n) + "|" + new string('#', p) + new string('-', 10 - p);
        }
    }
}

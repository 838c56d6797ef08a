/*
 * Defines an Input System device whose controls come from the Tx16sInputDeviceState layout, so a
 * matching HID controller appears as 24 buttons and 8 axes. Before the first scene loads,
 * Initialize registers the smoothing processor. It also registers this same class as a layout
 * under two names, each with its own HID matcher. When the Input System creates the device,
 * FinishSetup caches each child control in a typed property for direct access.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace TeldaLin
{
	/// <summary>
	/// Controls and their placement in the device state come from Tx16sInputDeviceState, so the
	/// names looked up in FinishSetup must exist in that layout.
	/// </summary>
	[UnityEngine.InputSystem.Layouts.InputControlLayout(stateType = typeof(Tx16sInputDeviceState))]
    public class Tx16sHidInputDevice : InputDevice
    {
        /// <summary>
        /// BeforeSceneLoad makes the layouts and the processor known before any scene object's
        /// Awake runs.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            // SmoothProcessor also registers itself after scene load; registering here makes it
            // available earlier.
            InputSystem.RegisterProcessor<SmoothProcessor>();

            // Each matcher requires the HID interface plus exact vendorId and productId capability
            // values. A device that matches gets this class under that matcher's layout name.
            var tx16s0 = new InputDeviceMatcher();
            tx16s0 = tx16s0.WithInterface("HID");
            tx16s0 = tx16s0.WithCapability("vendorId", 4617);
            tx16s0 = tx16s0.WithCapability("productId", 20308);
            InputSystem.RegisterLayout<Tx16sHidInputDevice>("EdgeTX", tx16s0);

            // The second registration reuses the class with different IDs, so devices matched by
            // either name expose identical controls.
            var tx16s1 = new InputDeviceMatcher();
            tx16s1 = tx16s1.WithInterface("HID");
            tx16s1 = tx16s1.WithCapability("vendorId", 1240);
            tx16s1 = tx16s1.WithCapability("productId", 22288);
            InputSystem.RegisterLayout<Tx16sHidInputDevice>("FreedomeTX", tx16s1);
        }

        public ButtonControl button1 { get; private set; }
        public ButtonControl button2 { get; private set; }
        public ButtonControl button3 { get; private set; }
        public ButtonControl button4 { get; private set; }
        public ButtonControl button5 { get; private set; }
        public ButtonControl button6 { get; private set; }
        public ButtonControl button7 { get; private set; }
        public ButtonControl button8 { get; private set; }
        public ButtonControl button9 { get; private set; }
        public ButtonControl button10 { get; private set; }
        public ButtonControl button11 { get; private set; }
        public ButtonControl button12 { get; private set; }
        public ButtonControl button13 { get; private set; }
        public ButtonControl button14 { get; private set; }
        public ButtonControl button15 { get; private set; }
        public ButtonControl button16 { get; private set; }
        public ButtonControl button17 { get; private set; }
        public ButtonControl button18 { get; private set; }
        public ButtonControl button19 { get; private set; }
        public ButtonControl button20 { get; private set; }
        public ButtonControl button21 { get; private set; }
        public ButtonControl button22 { get; private set; }
        public ButtonControl button23 { get; private set; }
        public ButtonControl button24 { get; private set; }
        public AxisControl axis1 { get; private set; }
        public AxisControl axis2 { get; private set; }
        public AxisControl axis3 { get; private set; }
        public AxisControl axis4 { get; private set; }
        public AxisControl axis5 { get; private set; }
        public AxisControl axis6 { get; private set; }
        public AxisControl axis7 { get; private set; }
        public AxisControl axis8 { get; private set; }
        /// <summary>
        /// Runs once the device's controls have been built, and stores each named child in its
        /// property so callers skip path lookups later.
        /// </summary>
        protected override void FinishSetup()
        {
            base.FinishSetup();
            // Each property name equals its control name, so renaming either side breaks the
            // lookup.
            button1 = GetChildControl<ButtonControl>("button1");
            button2 = GetChildControl<ButtonControl>("button2");
            button3 = GetChildControl<ButtonControl>("button3");
            button4 = GetChildControl<ButtonControl>("button4");
            button5 = GetChildControl<ButtonControl>("button5");
            button6 = GetChildControl<ButtonControl>("button6");
            button7 = GetChildControl<ButtonControl>("button7");
            button8 = GetChildControl<ButtonControl>("button8");
            button9 = GetChildControl<ButtonControl>("button9");
            button10 = GetChildControl<ButtonControl>("button10");
            button11 = GetChildControl<ButtonControl>("button11");
            button12 = GetChildControl<ButtonControl>("button12");
            button13 = GetChildControl<ButtonControl>("button13");
            button14 = GetChildControl<ButtonControl>("button14");
            button15 = GetChildControl<ButtonControl>("button15");
            button16 = GetChildControl<ButtonControl>("button16");
            button17 = GetChildControl<ButtonControl>("button17");
            button18 = GetChildControl<ButtonControl>("button18");
            button19 = GetChildControl<ButtonControl>("button19");
            button20 = GetChildControl<ButtonControl>("button20");
            button21 = GetChildControl<ButtonControl>("button21");
            button22 = GetChildControl<ButtonControl>("button22");
            button23 = GetChildControl<ButtonControl>("button23");
            button24 = GetChildControl<ButtonControl>("button24");
            axis1 = GetChildControl<AxisControl>("axis1");
            axis2 = GetChildControl<AxisControl>("axis2");
            axis3 = GetChildControl<AxisControl>("axis3");
            axis4 = GetChildControl<AxisControl>("axis4");
            axis5 = GetChildControl<AxisControl>("axis5");
            axis6 = GetChildControl<AxisControl>("axis6");
            axis7 = GetChildControl<AxisControl>("axis7");
            axis8 = GetChildControl<AxisControl>("axis8");
        }

        [RuntimeInitializeOnLoadMethod]
        static void Init() { }
    }
}

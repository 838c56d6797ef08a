// The HID input report of the USB radio (the EdgeTX joystick): 24 buttons in three bytes, then 8 axes of 16 bits.
using System.Runtime.InteropServices;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace TeldaLin
{
    /// <summary>
    /// Size 19 is the report's length: three button bytes plus eight 2-byte axes (3 + 8 × 2).
    /// Explicit layout lets the axes sit at the odd offsets 3, 5, ... 17 with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 19)]
    public struct Tx16sInputDeviceState : IInputStateTypeInfo
    {
        /// <summary>
        /// The Input System uses this code as the device's state format and compares it with the
        /// format of incoming state events.
        /// </summary>
        public FourCC format => new FourCC('H', 'I', 'D', ' ');

        /// <summary>
        /// Each bit of the first report byte is one button, bit n being button n + 1: a byte of
        /// 0x05 sets bits 0 and 2, so button1 and button3 read as pressed.
        /// </summary>
        [FieldOffset(0)]
        [InputControl(name = "button1", layout = "Button", bit = 0)]
        [InputControl(name = "button2", layout = "Button", bit = 1)]
        [InputControl(name = "button3", layout = "Button", bit = 2)]
        [InputControl(name = "button4", layout = "Button", bit = 3)]
        [InputControl(name = "button5", layout = "Button", bit = 4)]
        [InputControl(name = "button6", layout = "Button", bit = 5)]
        [InputControl(name = "button7", layout = "Button", bit = 6)]
        [InputControl(name = "button8", layout = "Button", bit = 7)]
        public byte buttons1;

        /// <summary>
        /// The second byte continues the numbering, bit n being button n + 9, so bit 7 is button16.
        /// </summary>
        [FieldOffset(1)]
        [InputControl(name = "button9", layout = "Button", bit = 0)]
        [InputControl(name = "button10", layout = "Button", bit = 1)]
        [InputControl(name = "button11", layout = "Button", bit = 2)]
        [InputControl(name = "button12", layout = "Button", bit = 3)]
        [InputControl(name = "button13", layout = "Button", bit = 4)]
        [InputControl(name = "button14", layout = "Button", bit = 5)]
        [InputControl(name = "button15", layout = "Button", bit = 6)]
        [InputControl(name = "button16", layout = "Button", bit = 7)]
        public byte buttons2;

        /// <summary>
        /// Bit n of the third byte is button n + 17, up to button24 at bit 7.
        /// </summary>
        [FieldOffset(2)]
        [InputControl(name = "button17", layout = "Button", bit = 0)]
        [InputControl(name = "button18", layout = "Button", bit = 1)]
        [InputControl(name = "button19", layout = "Button", bit = 2)]
        [InputControl(name = "button20", layout = "Button", bit = 3)]
        [InputControl(name = "button21", layout = "Button", bit = 4)]
        [InputControl(name = "button22", layout = "Button", bit = 5)]
        [InputControl(name = "button23", layout = "Button", bit = 6)]
        [InputControl(name = "button24", layout = "Button", bit = 7)]
        public byte buttons3;

        [FieldOffset(3), InputControl(name = "axis1", layout = "Axis")]
        public ushort axis1;
        [FieldOffset(5), InputControl(name = "axis2", layout = "Axis")]
        public ushort axis2;
        [FieldOffset(7), InputControl(name = "axis3", layout = "Axis")]
        public ushort axis3;
        [FieldOffset(9), InputControl(name = "axis4", layout = "Axis")]
        public ushort axis4;
        [FieldOffset(11), InputControl(name = "axis5", layout = "Axis")]
        public ushort axis5;
        [FieldOffset(13), InputControl(name = "axis6", layout = "Axis")]
        public ushort axis6;
        [FieldOffset(15), InputControl(name = "axis7", layout = "Axis")]
        public ushort axis7;
        [FieldOffset(17), InputControl(name = "axis8", layout = "Axis")]
        public ushort axis8;
    }
}

// Stand-in for Tayx.Graphy's GraphyManager (the on-screen FPS/RAM/audio stats overlay): keeps which module preset shows and whether the overlay is on; nothing is drawn.
using UnityEngine;

namespace Tayx.Graphy
{
    public class GraphyManager : MonoBehaviour
    {
        public enum ModulePreset
        {
            FpsBasic,
            FpsFull,
            FpsFullRamFull,
            FpsFullRamFullAudioFull,
            FpsFullRamFullAudioFullAdvancedFull
        }

        public ModulePreset modulePreset = ModulePreset.FpsBasic;
        public bool active = true;

        public void ToggleModes()
        {
            modulePreset = (ModulePreset)(((int)modulePreset + 1) % 5);
        }

        public void ToggleActive()
        {
            active = !active;
        }
    }
}

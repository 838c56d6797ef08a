// Stand-in for Cyan.Blit (a URP renderer feature that blits the camera image through a material, here the video-noise material); nothing is drawn.
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Cyan
{
    public class Blit : ScriptableRendererFeature
    {
        public class BlitSettings
        {
            public Material blitMaterial;
        }

        public class BlitPass
        {
            public Material blitMaterial;
        }

        public BlitSettings settings = new BlitSettings();
        public BlitPass blitPass = new BlitPass();
    }
}

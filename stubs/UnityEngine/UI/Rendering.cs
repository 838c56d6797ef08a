// Stand-in for the Unity engine's render pipeline (UnityEngine.Rendering, URP's UnityEngine.Rendering.Universal) as data.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// A second component of a type already in the profile is simply added here, where Unity
        /// throws InvalidOperationException.
        /// </summary>
        public T Add<T>() where T : VolumeComponent
        {
            T component = CreateInstance<T>();
            component.name = typeof(T).Name;
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class MotionBlur : VolumeComponent
    {
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
    }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
    }

    public class UniversalRendererData : ScriptableRendererData
    {
    }

    public abstract class ScriptableRenderer
    {
        protected List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();

        protected ScriptableRenderer(ScriptableRendererData data)
        {
            foreach (ScriptableRendererFeature feature in data.rendererFeatures)
            {
                if (feature != null)
                {
                    rendererFeatures.Add(feature);
                }
            }
        }
    }

    public sealed class UniversalRenderer : ScriptableRenderer
    {
        public UniversalRenderer(UniversalRendererData data) : base(data)
        {
        }
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        private ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];
        private ScriptableRenderer[] m_Renderers = new ScriptableRenderer[0];

        public static UniversalRenderPipelineAsset Create(ScriptableRendererData rendererData = null)
        {
            UniversalRenderPipelineAsset asset = CreateInstance<UniversalRenderPipelineAsset>();
            asset.m_RendererDataList = new ScriptableRendererData[] { rendererData ?? CreateInstance<UniversalRendererData>() };
            asset.m_Renderers = new ScriptableRenderer[1];
            return asset;
        }

        // The renderer is made from its data on first use, as URP does.
        public ScriptableRenderer GetRenderer(int index)
        {
            if (index < 0 || index >= m_RendererDataList.Length)
            {
                return null;
            }
            return m_Renderers[index] ??= new UniversalRenderer((UniversalRendererData)m_RendererDataList[index]);
        }
    }

    public class DecalProjector : MonoBehaviour
    {
        public Material material { get; set; }
    }
}

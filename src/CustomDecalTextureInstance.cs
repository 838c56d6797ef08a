/*
 * Builds a material from shader at Start, binds baseTexture to its _Base property and gives it to
 * this object's DecalProjector.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TeldaLin
{
    public class CustomDecalTextureInstance : MonoBehaviour
    {
        public Texture baseTexture;
        public Shader shader;
        public Material mat;

        private void Start()
        {
            mat = new Material(shader);
            mat.SetTexture("_Base", baseTexture);
            GetComponent<DecalProjector>().material = mat;
        }
    }
}

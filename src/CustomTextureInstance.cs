/*
 * Builds a material from shader at Start, sets baseTexture as _MainTex and assigns it to this
 * object's MeshRenderer.
 */
using UnityEngine;

namespace TeldaLin
{
    public class CustomTextureInstance : MonoBehaviour
    {
        public Texture baseTexture;
        public Shader shader;
        public Material mat;

        private void Start()
        {
            mat = new Material(shader);
            mat.SetTexture("_MainTex", baseTexture);
            GetComponent<MeshRenderer>().material = mat;
        }
    }
}

using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Scene anchor for the editor root, the race root and the spawned quad.
    /// </summary>
    public class InstancesHelper : MonoBehaviour
    {
        public GameObject editor;
        public GameObject race;
        public GameObject quad;
    }
}

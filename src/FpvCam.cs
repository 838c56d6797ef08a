/*
 * Declares an empty component whose only behaviour comes from its MonoBehaviourSingleton base.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace TeldaLin
{
    public class FpvCam : MonoBehaviourSingleton<FpvCam>
    {
    }
}

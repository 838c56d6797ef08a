/*
 * Marker component; TrackLoader.PrepareRace makes its transform the quad's playerPosition.
 */
using UnityEngine;

namespace TeldaLin
{
    public class VideoReceiver : MonoBehaviour
    {
    }
}

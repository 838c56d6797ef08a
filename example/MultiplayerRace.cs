// Host program: the multiplayer part of the race (RaceLogic's prefab of a remote pilot's quad, NetworkQuad); the chat and the results table are in the race HUD (RaceScene.cs).
using System.Globalization;
using TeldaLin;
using TMPro;
using UnityEngine;

namespace Example
{
    public static class MultiplayerRace
    {
        public static void Build(RaceLogic logic)
        {
            logic.mNetworkQuadPrefab = Player.Asset(() =>
            {
                var go = new GameObject("NetworkQuad");
                var quad = go.AddComponent<NetworkQuad>();
                Prefabs.Body(go, out Motor[] m, out Propeller[] p, out quad.particleEffect, out quad.trailRenderer);
                (quad.motor1, quad.motor2, quad.motor3, quad.motor4) = (m[0], m[1], m[2], m[3]);
                (quad.prop1, quad.prop2, quad.prop3, quad.prop4) = (p[0], p[1], p[2], p[3]);
                var view = go.AddComponent<RemoteQuadView>();
                view.quad = quad;
                view.text = Kit.Text(go, "Seen");
                UnityUtils.SetLayer(go, Prefabs.QuadLayer);
                return go;
            });
        }
    }

    // The remote quad as the FPV view shows it, one text: its pilot's nick and where it flies (x, y, z in metres).
    public class RemoteQuadView : MonoBehaviour
    {
        public NetworkQuad quad;
        public TextMeshProUGUI text;

        void LateUpdate()
        {
            Vector3 p = transform.position;
            text.text = string.Format(CultureInfo.InvariantCulture, "{0} at {1:F1}, {2:F1}, {3:F1}", quad.nickName, p.x, p.y, p.z);
        }
    }
}

/*
 * Builds an editor scene holding a start marker and two gates, saves it to JSON with SaveLevel,
 * and loads that JSON back with LoadLevel. It then checks that the element count, names, gate ids,
 * positions and parenting survive the round trip, and that the name and online id passed to
 * LoadLevel are stored on the scene.
 */
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TrackFileTests
    {
        /// <summary>
        /// Parents the object under the scene and registers it in children, so each element is part
        /// of the track that SaveLevel writes.
        /// </summary>
        static GameObject Element(EditorScene scene, string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.transform.parent = scene.transform;
            scene.children.Add(go);
            return go;
        }

        [Fact]
        public void SavedTrackLoadsBackWithItsGatesAndPoses()
        {
            Player.Reset();
            var scene = new GameObject("EditorScene").AddComponent<EditorScene>();
            Element(scene, "start", new Vector3(0, 1, 0)).AddComponent<TrackStart>();
            for (int i = 0; i < 2; i++)
            {
                var gate = Element(scene, "gate" + i, new Vector3(0, 2, 10 + 10 * i));
                // With i at 0 and 1, gate0 gets id 1 and gate1 gets id 0, so each id differs from
                // its list position.
                gate.AddComponent<TrackGate>().data.gateId = 1 - i;
                scene.gates.Add(gate);
            }

            string json = null;
            Assert.Equal(TrackStatus.Valid, EditorScene.SaveLevel(ref json));
            Assert.True(EditorScene.LoadLevel(json, "Loaded", 7, 0, "/tmp/x.track"));

            // Three children means the start marker plus the two gates.
            Assert.Equal(3, scene.children.Count);
            Assert.Equal(2, scene.gates.Count);
            Assert.Equal("Loaded", scene.trackName);
            Assert.Equal(7, scene.onlineTrackId);
            var loaded = scene.gates[1];
            Assert.Equal("gate1", loaded.name);
            Assert.Equal(0, loaded.GetComponent<TrackGate>().data.gateId);
            // For i = 1 the gate was placed at z = 10 + 10 * 1 = 20.
            Assert.Equal(20f, loaded.transform.position.z, 3);
            Assert.Same(scene.transform, loaded.transform.parent);
        }
    }
}

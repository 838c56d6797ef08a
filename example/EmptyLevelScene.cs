// Host program: the "EmptyLevel" scene and its prefabs (the quad, the track elements). The local race and the editor fill in Race and Editor.
using TeldaLin;
using UnityEngine;

namespace Example
{
    public static class EmptyLevelScene
    {
        // TrackLoader's quadPrefab: a placeholder until the local race brings the real quad.
        public static GameObject quadPrefab;

        // The prefabs, made once before the first scene: the track elements go where ResourceManager reads them.
        public static void AddPrefabs()
        {
            quadPrefab = Player.Asset(() => new GameObject("Quad"));

            Player.AddResource("TrackElements/Start", Player.Asset(() =>
            {
                GameObject start = Element("Start", "start");
                start.AddComponent<TrackStart>().startPosition = Child(start, "StartPosition");
                return start;
            }));
            Player.AddResource("TrackElements/Gate", Player.Asset(() =>
            {
                GameObject gate = Element("Gate", "gate");
                var g = gate.AddComponent<TrackGate>();
                g.icon = Child(gate, "Icon");
                g.gatePassRenderer = gate.AddComponent<MeshRenderer>();
                g.passAudioSource = gate.AddComponent<AudioSource>();
                return gate;
            }));
        }

        public static void Build()
        {
            new GameObject("EditorScene").AddComponent<EditorScene>();
            var helper = new GameObject("InstancesHelper").AddComponent<InstancesHelper>();
            helper.editor = new GameObject("Editor");
            helper.race = new GameObject("Race");
            helper.race.SetActive(false);
            Race(helper.race);
            Editor(helper.editor);
        }

        // The local race: RaceLogic, its HUD and the pause menu (only the pause menu's script so far).
        static void Race(GameObject race)
        {
            Child(race, "RaceMenu").AddComponent<RaceMenuController>();
        }

        // The track editor (nothing yet).
        static void Editor(GameObject editor)
        {
        }

        // A track element: its MetaDataComponent carries the file id saved tracks name it by.
        static GameObject Element(string name, string fileId)
        {
            var go = new GameObject(name);
            go.AddComponent<MetaDataComponent>().metadata = new MetaData(fileId);
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}

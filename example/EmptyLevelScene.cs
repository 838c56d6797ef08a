// Host program: the "EmptyLevel" scene and its prefabs (the quad, the track elements). The local race and the editor fill in Race and Editor.
using TeldaLin;
using UnityEngine;

namespace Example
{
    public static class EmptyLevelScene
    {
        // TrackLoader's quadPrefab.
        public static GameObject quadPrefab;

        // The prefabs, made once before the first scene (Prefabs.cs): the track elements go where ResourceManager reads them.
        public static void AddPrefabs()
        {
            quadPrefab = Prefabs.Add();
        }

        public static void Build()
        {
            var scene = new GameObject("EditorScene").AddComponent<EditorScene>();
            var helper = new GameObject("InstancesHelper").AddComponent<InstancesHelper>();
            helper.editor = new GameObject("Editor");
            helper.race = new GameObject("Race");
            Race(helper.race);
            Editor(helper.editor, scene);
        }

        // The local race (RaceScene.cs).
        static void Race(GameObject race) => RaceScene.Build(race);

        // The track editor (EditorPart.cs).
        static void Editor(GameObject editor, EditorScene scene) => EditorPart.Build(editor, scene);
    }
}

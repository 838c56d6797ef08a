/*
 * Owns the editable track. Every placed object is parented under this singleton and recorded in
 * children, and objects with a TrackGate are also recorded in gates; adding or removing an object
 * raises an event. Static methods check the track and serialize it to JSON through SceneNode,
 * rebuild it from JSON, or reset it to empty, and they also store the track's name, ids and path.
 * Loading clears the scene, moves the deserialized root's children under this object, and destroys
 * the temporary root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TeldaLin {
    public class EditorScene : MonoBehaviourSingleton<EditorScene> {

        public delegate void OnObjectInstance(GameObject instance);
        public delegate void OnObjectRemove(GameObject instance);
        public delegate void OnSceneLoad();
        /// <summary>
        /// These delegate fields stay null until something subscribes, so each one is checked
        /// before it is invoked.
        /// </summary>
        public OnObjectInstance OnObjectInstantiated;
        public OnObjectRemove OnObjectRemoved;
        public OnSceneLoad OnSceneLoaded;


        public List<GameObject> children = new List<GameObject>();
        public List<GameObject> gates = new List<GameObject>();

        
        /// <summary>
        /// These defaults match the default arguments of PrepareEmptyScene and LoadLevel.
        /// </summary>
        public int    sceneId = -1;
        public string trackName = "NewTrack";
        public int    onlineTrackId = -1;
        public string trackPath = "";
        
        void Start() {
            name = "Editor Scene Root";
        }

        public GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject instance = GameObject.Instantiate(original, position, rotation);
            // The copy is created at world position and rotation and keeps that pose when
            // reparented.
            instance.transform.parent = transform;

            children.Add(instance);

            if (instance.GetComponent<TrackGate>() != null) {
                gates.Add(instance);
            }

            if (OnObjectInstantiated != null)
            {
                OnObjectInstantiated(instance);
            }

            return instance;
        }

        public void RemoveInstance(GameObject go) {
            foreach(GameObject gate in gates) {
                if (gate == go) {
                    // The break right after Remove stops the foreach before it advances over the
                    // changed list, which would otherwise throw.
                    gates.Remove(go);
                    break;
                }
            }
            foreach(GameObject instance in children) {
                if (instance == go) {
                    // The same rule applies here: the method returns right after Remove. Destroy
                    // takes effect at the end of the frame, so OnObjectRemoved listeners still
                    // receive a usable reference.
                    children.Remove(go);
                    GameObject.Destroy(go);

                    if (OnObjectRemoved != null) {
                        OnObjectRemoved(go);
                    }

                    return;
                }
            }
        }

        public List<GameObject> GetChildren() {
            // Returns the live list, so any changes a caller makes to it alter the scene's record.
            return children;
        }

        public void Clear() {
            // The selection is cleared first so it holds no references to objects destroyed below.
            MonoBehaviourSingleton<Selection>.instance.ClearSelection();

            gates.Clear();

            foreach(GameObject instance in children) {
                GameObject.Destroy(instance);
            }

            children.Clear();
        }

        /// <summary>
        /// The checks run in this order: at least two gates, gate ids exactly 0 to n - 1, then
        /// exactly one start. For example, ids 2, 0, 1 sum to 3, match 0 + 1 + 2, and sort to 0, 1,
        /// 2, so they pass; ids 0, 0, 3 also sum to 3 but fail the sorted comparison.
        /// </summary>
        public TrackStatus VerifyTrack() {
            List<TrackGate> sceneGates = new List<TrackGate>();
            if(children != null)
            {
                for(int i = 0; i < children.Count; i++)
                {
                    if(children[i].GetComponent<TrackGate>() != null)
                    {
                        sceneGates.Add(children[i].GetComponent<TrackGate>());
                    }
                }
            }

            // Starts are counted here but checked last, so gate problems are reported before a
            // missing or duplicate start.
            int startCount = 0;
            if(children != null) {
                for(int i=0; i<children.Count; i++) {
                    if(children[i].GetComponent<TrackStart>() != null) {
                        startCount++;
                    }
                }
            }

            if(sceneGates.Count < 2) {
                return TrackStatus.MissingGate;
            }
            
            int totalGateIds = 0;
            foreach(TrackGate tg in sceneGates) {
                totalGateIds += tg.data.gateId;
            }

            int expectedTotalGateIds = 0;
            for(int i=0; i<sceneGates.Count; i++) {
                expectedTotalGateIds += i;
            }

            // The sum alone passes ids such as 1, 1, 1, so the ids must also be 0 to n - 1, each once.
            if(totalGateIds != expectedTotalGateIds || !sceneGates.Select(tg => tg.data.gateId).OrderBy(id => id).SequenceEqual(Enumerable.Range(0, sceneGates.Count))) {
                return TrackStatus.InvalidGateOrder;
            }

            if(startCount != 1) {
                return TrackStatus.MissingStart;
            }

            return TrackStatus.Valid;
        }
        
        /// <summary>
        /// The scenegraph string is written only when the track is valid; otherwise it is left
        /// untouched and the failing status is returned.
        /// </summary>
        public static TrackStatus SaveLevel(ref string scenegraph) {
            TrackStatus trackStatus = MonoBehaviourSingleton<EditorScene>.instance.VerifyTrack();

            if(trackStatus != TrackStatus.Valid) {
                Debug.Log("SaveLevel: " + trackStatus);
                return trackStatus;
            }
            
            // The scene object becomes the root node, and each registered child becomes one node
            // directly beneath it.
            SceneNode sceneRoot = new SceneNode(MonoBehaviourSingleton<EditorScene>.instance.gameObject);

            foreach (GameObject child in MonoBehaviourSingleton<EditorScene>.instance.children) {
                sceneRoot.children.Add(new SceneNode(child));
            }

            scenegraph = Newtonsoft.Json.JsonConvert.SerializeObject(sceneRoot, Newtonsoft.Json.Formatting.Indented, Serialization.ConverterSettings);

            return trackStatus;
        }

        /// <summary>
        /// Any exception during the reset is logged and reported as false.
        /// </summary>
        public static bool ClearLevel() {
            try {
	            EditorScene.PrepareEmptyScene();
            } catch (Exception ex)
            {
                Debug.LogError(ex);
                return false;
            }
            return true;
        }

        public static void PrepareEmptyScene(string trackName = "NewTrack", int onlineTrackId = -1, int sceneId = -1)
        {
            EditorScene editorScene = MonoBehaviourSingleton<EditorScene>.instance;

            editorScene.Clear();

            editorScene.trackName = trackName;
            editorScene.onlineTrackId = onlineTrackId;
            editorScene.sceneId = sceneId;
            // The path is always reset here, unlike in LoadLevel, which takes it as an argument.
            editorScene.trackPath = "";
        }

        public static bool LoadLevel(string levelJson, string trackName = "NewTrack", int onlineTrackId = -1, int sceneId = -1, string trackPath = "")
        {
            try
            {
                MonoBehaviourSingleton<EditorScene>.instance.Clear();

                EditorScene editorScene = MonoBehaviourSingleton<EditorScene>.instance;

                // ToGameObject builds a temporary root that holds the loaded objects as its
                // children.
                SceneNode sceneNode = Newtonsoft.Json.JsonConvert.DeserializeObject<SceneNode>(levelJson, Serialization.ConverterSettings);
            
                GameObject root = sceneNode.ToGameObject();

                // The children are collected first and reparented in a second loop, because
                // calling SetParent inside the foreach over root.transform would change the
                // collection being iterated.
                Transform[] childTransform = new Transform[root.transform.childCount];
                int index = 0;
                foreach (Transform child in root.transform) {

                    childTransform[index++] = child;

                    editorScene.children.Add(child.gameObject);

                    if (child.gameObject.GetComponent<TrackGate>() != null) {
                        editorScene.gates.Add(child.gameObject);
                    }
                } 

                foreach (Transform child in childTransform)
                {
                    child.SetParent(editorScene.transform);
                }

                // By this point the root has no children left, so only the temporary object itself
                // is destroyed.
                GameObject.Destroy(root);

                editorScene.trackName = trackName;
                editorScene.onlineTrackId = onlineTrackId;
                editorScene.sceneId = sceneId;
                editorScene.trackPath = trackPath;

                // Listeners are notified only after all objects and fields are in place.
                if (editorScene.OnSceneLoaded != null)
                {
                    editorScene.OnSceneLoaded();
                }
            }
            catch (Exception ex)
            {
                // Clear has already run by this point, so on failure the scene is left empty or
                // partly loaded.
                Debug.LogError(ex);
                return false;
            }
            return true;
        }
    }
}

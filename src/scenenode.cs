/*
 * A serializable tree of scene objects. Building one from a GameObject captures that object's
 * name, transform, metadata and TrackGate data. ToGameObject reverses this: it instantiates a
 * prefab chosen from the metadata when one exists and rebuilds the child nodes recursively under
 * the new object. The ISerializable constructor and GetObjectData store the same five fields under
 * matching keys, so the two must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

namespace TeldaLin
{
    [Serializable]
    public class SceneNode : ISerializable
    {
        public string name;
        public EditorTransform transform;
        public List<SceneNode> children;
        public MetaData metadata;
        /// <summary>
        /// Holds component data objects, such as TrackGate data, typed as ISerializable so that
        /// different kinds can share one list.
        /// </summary>
        public List<ISerializable> components;
        
        public SceneNode() { }

        /// <summary>
        /// These keys must match the ones written by GetObjectData.
        /// </summary>
        public SceneNode(SerializationInfo info, StreamingContext context)
        {
            name = (string)info.GetValue("name", typeof(string));
            transform = (EditorTransform)info.GetValue("transform", typeof(EditorTransform));
            children = (List<SceneNode>)info.GetValue("children", typeof(List<SceneNode>));
            metadata = (MetaData)info.GetValue("metadata", typeof(MetaData));
            components = (List<ISerializable>)info.GetValue("components", typeof(List<ISerializable>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("name", name, typeof(string));
            info.AddValue("transform", transform, typeof(EditorTransform));
            info.AddValue("children", children, typeof(List<SceneNode>));
            info.AddValue("metadata", metadata, typeof(MetaData));
            info.AddValue("components", components, typeof(List<ISerializable>));
        }
        
        public SceneNode(GameObject root)
        {
            name = root.name;
            // A missing MetaDataComponent is added to the source object, so capturing a node also
            // changes the object it reads from.
            MetaDataComponent component = root.GetComponent<MetaDataComponent>();
            if (component == null)
            {
                component = root.AddComponent<MetaDataComponent>();
            }
            children = new List<SceneNode>();
            metadata = component.metadata;
            transform = new EditorTransform();
            transform.SetTRS(root.transform);

            components = new List<ISerializable>();
            // Only TrackGate components are kept, and the list stores their data object rather
            // than the component itself.
            foreach (Component c in root.GetComponents<Component>() )
            {
                if (c is TrackGate)
                {
                    Debug.Log("SceneNode component: " + c.GetType());
                    components.Add((c as TrackGate).data);
                }
            }
        }


        public GameObject ToGameObject()
        {
            GameObject node;
            // When no prefab is found for the metadata, an empty GameObject is created instead.
            var prefab = ResourceManager.LoadPrefabWithMetadata(metadata);
            if (prefab != null)
            {
                node = GameObject.Instantiate(prefab);
            }
            else
            {
                node = new GameObject();
            }
            // Metadata is assigned even on a prefab instance, so the rebuilt object carries the
            // saved values.
            node.DemandComponent<MetaDataComponent>().metadata = metadata;
            node.name = name;
            node.transform.SetTRS(transform);

            // components is checked for null here, and entries that are not TrackGateData are
            // skipped.
            if (components != null)
            {
                foreach (var component in components)
                {
                    if (component is TrackGateData)
                    {
                        var trackgate = node.DemandComponent<TrackGate>();

                        trackgate.data = component as TrackGateData;
                    }
                }
            }
            
            foreach (var child in children)
            {
                // Each child is built first and then parented, which recurses through the whole
                // subtree.
                child.ToGameObject().transform.SetParent(node.transform);
            }
            return node;
        }

        public static explicit operator GameObject(SceneNode node)
        {
            return node.ToGameObject();
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace TeldaLin
{
    public class ClothGate : MonoBehaviour
    {
        public Cloth cloth;
        public SphereCollider[] clothColliders;
        public bool setupOnStart;

        /// <summary>
        /// With setupOnStart off, SetUp must be called explicitly after the tagged colliders exist.
        /// </summary>
        public void Start()
        {
            if (setupOnStart)
                SetUp();
        }

        /// <summary>
        /// This has to be done on runtime because setting up cloth
        /// through the inspector creates some sort of synced instance
        /// that keeps track of the dev instance and overwrites all
        /// settings on every change e.g. when using unity packages or 
        /// just loading the scene by double clicking it and pressing 
        /// "update in play mode"
        /// </summary>
        public void SetUp()
        {
            cloth = GetComponent<Cloth>();
            
            if (cloth != null)
            {
                // Only colliders present and tagged at call time are attached; objects spawned
                // later are not picked up.
                GameObject[] colliderGameObjects = GameObject.FindGameObjectsWithTag("ClothCollider");
                List<SphereCollider> sphereColliders = new List<SphereCollider>();
                foreach (GameObject colliderGameObject in colliderGameObjects)
                {
                    SphereCollider colliderComponent = colliderGameObject.GetComponent<SphereCollider>();
                    // Tagged objects without a SphereCollider are skipped, so both arrays may be
                    // shorter than the tag count.
                    if (colliderComponent != null)
                        sphereColliders.Add(colliderComponent);
                }

                clothColliders = new SphereCollider[sphereColliders.Count];
                ClothSphereColliderPair[] clothSphereColliderPairs = new ClothSphereColliderPair[sphereColliders.Count];

                int i = 0;
                foreach (SphereCollider collider in sphereColliders) {
                    clothColliders[i] = collider;
                    clothSphereColliderPairs[i] = new ClothSphereColliderPair(collider);
                    i++;
                }

                // The whole pair array is assigned at once; the cloth does not see changes made to
                // individual entries afterwards.
                cloth.sphereColliders = clothSphereColliderPairs;
            }
        }
    }
}

using UnityEngine;

namespace TeldaLin
{
    /*
     * singleton with attribute DontDestroyOnLoad
     */
    public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public virtual bool dontDestroyOnLoad { get { return false; } }

        /// <summary>
        /// A static field in a generic class, so each T gets its own slot. It is stored as
        /// MonoBehaviour and cast back to T.
        /// </summary>
        private static MonoBehaviour _instance;

        // automatically called when instance is created, but can also called from subclasses
        protected virtual void Initialize()
        {
        }

        public static T instance
        {
            get
            {
                // Unity's == treats a destroyed object as null, so a destroyed instance is looked
                // up or created again.
                if (_instance == null)
                {
                    // The first instance found is kept. The extras lose only this component; their
                    // GameObjects stay.
                    T[] managers = FindObjectsOfType<T>();
                    if ((managers != null && managers.Length > 0))
                    {
                        _instance = managers[0];
                        for (int i = 1; i < managers.Length; i++)
                        {
                            Destroy(managers[i]);
                        }
                    }
                    else
                    {
                        GameObject singleton = new GameObject();
                        string singletonName = typeof(T).ToString();
                        // LastIndexOf returns -1 when there is no dot, and +1 makes that 0, which
                        // keeps the full name. Example: "TeldaLin.Selection" becomes the
                        // GameObject "Selection Singleton".
                        int lastDotIndex = singletonName.LastIndexOf('.') + 1;
                        singletonName = lastDotIndex > 0 ? singletonName.Substring(lastDotIndex) : singletonName;
                        singleton.name = singletonName + " Singleton";
                        // AddComponent runs Awake at once, which already sets _instance.
                        // Initialize is called only on this creation path, never for instances
                        // placed in a scene.
                        var manager = singleton.AddComponent<T>();
                        // manager is a MonoBehaviourSingleton
                        MonoBehaviourSingleton<T> dm = manager as MonoBehaviourSingleton<T>;
                        if (dm != null)
                        {
                            dm.Initialize();
                        }
                        _instance = manager;
                    }
                    // check dontDestroyOnLoad at once, when instance is created
                    if (((MonoBehaviourSingleton<T>)_instance).dontDestroyOnLoad)
                    {
                        DontDestroyOnLoad(((MonoBehaviourSingleton<T>)_instance).gameObject);
                    }
                }
                return (T)_instance;
            }
        }

        // returns null if instance is not set
        public static T nullableInstance
        {
            get
            {
                // Never searches or creates, so this is null until something sets the instance.
                return (T)_instance;
            }
        }

        protected virtual void Awake()
        {
            // your choice on if you want this to be an enforced singleton or not, this example is
            if (_instance == null)
            {
                _instance = this;
                // check dontDestroyOnLoad when instance is set by Awake
                if (((MonoBehaviourSingleton<T>)_instance).dontDestroyOnLoad)
                {
                    DontDestroyOnLoad(((MonoBehaviourSingleton<T>)_instance).gameObject);
                }
            }
            else
            {
                // A later instance destroys its whole GameObject here, while the instance getter
                // removes only the extra component.
                Destroy(gameObject);
            }
        }
    }
}

using UnityEngine;

namespace TeldaLin
{
    public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        private static ScriptableObject _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    // CreateInstance runs OnEnable, which sets _instance first. This line then
                    // stores the same object.
                    _instance = CreateInstance<T>();
                }
                return (T)_instance;
            }
        }

        public static T nullableInstance
        {
            get
            {
                return (T)_instance;
            }
        }

        protected virtual void OnEnable()
        {
            // your choice on if you want this to be an enforced singleton or not, this example is
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                // Any object enabled after the first destroys itself, so the first one stays the
                // instance.
                Destroy(this);
            }
        }
    }
}

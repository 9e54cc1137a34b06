// Stands in for the in-house UnityCommon library's MonoBehaviour singleton.
using UnityEngine;

namespace UnityCommon.Singleton
{
    /// <summary>
    /// Instance is the one that ran Awake, or, when there is none, a new one on its own
    /// DontDestroyOnLoad GameObject.
    /// </summary>
    public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null)
                instance = this as T;
        }
    }
}

/*
 * Declared in the UnityEngine namespace, so these extensions are available anywhere that namespace
 * is imported. They offer RectTransform lookups, Instantiate and Destroy wrappers callable on any
 * Object, and helpers that destroy all children or set a layer on a whole hierarchy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class MonoBehaviourExtension
    {
        public static RectTransform RectTransform(this Transform transform)
        {
            return transform.GetComponent<RectTransform>();
        }

        public static RectTransform RectTransform(this GameObject gameObject)
        {
            return gameObject.GetComponent<RectTransform>();
        }

        public static RectTransform RectTransform(this MonoBehaviour mono)
        {
            return mono.gameObject.GetComponent<RectTransform>();
        }

        /// <summary>
        /// The receiver is ignored. The result is cast to GameObject, so the prefab must be a
        /// GameObject.
        /// </summary>
        public static GameObject InstantiateX(this Object o, Object prefab, Transform parent)
        {
            return (GameObject)Object.Instantiate(prefab, parent, false);
        }

        public static void DestroyX(this Object o, Object obj)
        {
            Object.Destroy(obj);
        }

        public static void DestroyChildren(this GameObject obj)
        {
            obj.transform.DestroyChildren();
        }

        public static void DestroyChildren(this Transform obj)
        {
            // Children are collected first and destroyed afterwards, so the transform is not
            // changed while it is being iterated.
            var destroyList = new List<GameObject>();

            foreach (Transform child in obj.transform)
            {
                destroyList.Add(child.gameObject);
            }

            foreach (var child in destroyList)
            {
                obj.DestroyX(child);
            }
        }

        public static void SetAllLayers(this GameObject obj, int layer)
        {
            obj.transform.SetAllLayers(layer);
        }

        public static void SetAllLayers(this Transform transform, int layer)
        {
            // Includes inactive objects and the root itself, so the whole hierarchy gets the
            // layer.
            var allChildren = transform.GetComponentsInChildren<Transform>(true);
            foreach (var child in allChildren)
            {
                child.gameObject.layer = layer;
            }
        }
    }
}

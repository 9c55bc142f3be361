// Stand-in for Unity's Instantiate: plain C#, no Unity here. The hierarchy is cloned with fresh
// components; serialized fields are copied (MonoBehaviours: public or [SerializeField], not
// [NonSerialized]; engine components: every field not [NonSerialized]) and references into the
// original hierarchy are remapped to the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, bool inScene)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var clone = CloneHierarchy(source, inScene && (parent == null || parent.gameObject.inScene), out var map);
            clone.name = source.name + "(Clone)";
            var t = clone.transform;
            if (parent != null)
            {
                t.AttachTo(parent);
                if (worldSpace && position == null)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            Engine.AwakenHierarchy(clone);
            return original is GameObject ? clone : map[original];
        }

        /// <summary>Clones a hierarchy without running any callback.</summary>
        internal static GameObject CloneHierarchy(GameObject source, bool inScene, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CreateClones(source, inScene, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            return root;
        }

        private static GameObject CreateClones(GameObject source, bool inScene, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name, inScene) { layer = source.layer, tag = source.tag };
            go.activeField = source.activeSelf;
            map[source] = go;
            foreach (var c in source.components)
            {
                if (c.destroyed) continue;
                Component copy;
                if (c is Transform st)
                {
                    if (st is RectTransform) go.ReplaceTransform(new RectTransform());
                    copy = go.transform;
                    copy.transform.localPosition = st.localPosition;
                    copy.transform.localRotation = st.localRotation;
                    copy.transform.localScale = st.localScale;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.AttachComponent(copy);
                    if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabled;
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform)
            {
                var childClone = CreateClones(child.gameObject, inScene, map, pairs);
                childClone.transform.AttachTo(go.transform);
            }
            return go;
        }

        private static bool IsEngineType(Type t) => !typeof(MonoBehaviour).IsAssignableFrom(t);

        private static List<FieldInfo> Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            // Engine components are copied through their own C# fields, private and readonly ones
            // included, because this stub keeps all of their state in plain fields and has no
            // native side for Unity to copy.
            bool engine = IsEngineType(type) && typeof(Component).IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type) && type.IsValueType;
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engine) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engine && !Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
            return t.IsSerializable && !t.IsGenericType;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                f.SetValue(to, CloneValue(f.GetValue(from), map));
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the copy, whereas Unity's serialization gives a null
                // field of a custom serializable class a new instance with default values.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CloneValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || typeof(Delegate).IsAssignableFrom(type)) return value;
            if (!type.IsValueType && !type.IsSerializable) return value;
            var clone = type.IsValueType ? value : Activator.CreateInstance(type, true);
            if (type.IsValueType && type.Namespace == "UnityEngine") return value;
            CopyFields(value, clone, map);
            return clone;
        }
    }
}

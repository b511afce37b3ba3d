// Stand-in for the game engine: Instantiate, cloning a hierarchy with its serialized field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
            where T : Object
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }

            // A null original throws a NullReferenceException here, unlike Unity, which throws an
            // ArgumentException saying the object to instantiate is null.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            Scene.suspendWake++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, (Component)pair.Value, map);
            }
            finally
            {
                Scene.suspendWake--;
            }

            clone.name = source.name + "(Clone)";
            Transform ct = clone.transform;
            if (position.HasValue)
            {
                ct.SetParent(parent, false);
                ct.position = position.Value;
                ct.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null && worldPositionStays)
            {
                ct.SetParent(parent, false);
                ct.position = source.transform.position;
                ct.rotation = source.transform.rotation;
            }
            else
            {
                ct.SetParent(parent, false);
            }

            Scene.WakeHierarchy(clone);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            go.layer = source.layer;
            go.tag = source.tag;
            go.activeSelfValue = source.activeSelfValue;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.CopyFrom(source.transform);
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectValue = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(go.transform, false);
            }
            return go;
        }

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized
               && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object) };
            for (Type t = type; t != null && Array.IndexOf(bases, t) < 0; t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) || (engineType && !f.IsNotSerialized && !f.IsInitOnly)) yield return f;
            }
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb && to is Behaviour tb) tb.enabledValue = fb.enabledValue;
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                if (TryCopy(f.GetValue(from), f.FieldType, map, out object value))
                    f.SetValue(to, value);
            }
        }

        private static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            // Null is copied as null, including a field of a plain [Serializable] class type;
            // Unity's serializer would instead give that field a new default instance in the
            // clone.
            if (value == null) return true;
            if (value is Object o)
            {
                copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            Type vt = value.GetType();
            // Every value type is copied by assignment, including structs without [Serializable].
            // Unity does not serialize those structs, so a real clone keeps the value its new
            // instance starts with.
            if (vt.IsPrimitive || vt.IsEnum || value is string || vt.IsValueType) return true;
            if (value is Array array)
            {
                Type et = vt.GetElementType();
                var result = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCopy(array.GetValue(i), et, map, out object item)) result.SetValue(item, i);
                copy = result;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(vt);
                foreach (object element in (IList)value)
                    result.Add(TryCopy(element, et, map, out object item) ? item : null);
                copy = result;
                return true;
            }
            if (vt.GetCustomAttribute<SerializableAttribute>() != null && !typeof(Delegate).IsAssignableFrom(vt))
            {
                object result = Activator.CreateInstance(vt, true);
                CopyFields(value, result, map);
                copy = result;
                return true;
            }
            return false;
        }
    }
}

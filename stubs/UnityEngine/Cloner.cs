// Stand-in for the Unity engine: what Unity's serialization does for Instantiate and for prefabs. Which
// fields are serialized (public or [SerializeField], not [NonSerialized]; for the stand-ins of this
// assembly every field), the deep copy of a hierarchy with references remapped, and the blank values a
// prefab placeholder gets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of a type, base classes included, engine bases excluded.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral)
                    {
                        continue;
                    }
                    if (t.Assembly == engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly))
                    {
                        list.Add(f);
                    }
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        internal static object Blank(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool IsUserSerializable(Type t) =>
            (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System")) || t.Assembly == engine;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Blank(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            List<(Component from, Component to)> pairs = new List<(Component, Component)>();
            GameObject root;
            Runtime.BeginDefer();
            try
            {
                root = CopyTree(source, map, pairs);
                foreach (var (from, to) in pairs)
                {
                    CopyFields(from, to, map, 0);
                }
                root.name = source.name + "(Clone)";
                Transform t = root.transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent == null)
                {
                    t.localPosition = source.transform.position;
                    t.localRotation = source.transform.rotation;
                }
                else
                {
                    t.SetParent(parent, false);
                    if (worldSpace)
                    {
                        t.position = source.transform.position;
                        t.rotation = source.transform.rotation;
                    }
                }
            }
            finally
            {
                Runtime.EndDefer();
            }
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.selfActive = source.selfActive;
            go.tag = source.tag;
            go.layer = source.layer;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Blank(c.GetType());
                copy.owner = go;
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).selfEnabled = b.selfEnabled;
                }
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
                if (copy is MonoBehaviour m)
                {
                    Runtime.Added(m);
                }
            }
            foreach (Transform child in source.transform.children)
            {
                if (!child.destroyed)
                {
                    CopyTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
                }
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object value = Copy(f.GetValue(from), map, depth);
                if (value != Skip)
                {
                    f.SetValue(to, value);
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the clone here. Unity's serialization puts an empty
            // string, array or list, or a blank instance of a [Serializable] class, in its place.
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out object copy) ? copy : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (value is Delegate || depth > 8)
            {
                return Skip;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = Copy(array.GetValue(i), map, depth + 1);
                    result.SetValue(item == Skip ? null : item, i);
                }
                return result;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList result = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    object c = Copy(item, map, depth + 1);
                    result.Add(c == Skip ? null : c);
                }
                return result;
            }
            if (!IsUserSerializable(t))
            {
                return t.IsValueType ? value : Skip;
            }
            // Two fields that hold the same [Serializable] instance get one shared copy here,
            // through map. Unity serializes such classes by value, so its clone holds two separate
            // copies.
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            object clone = t.IsValueType ? value : Blank(t);
            map[value] = clone;
            CopyFields(value, clone, map, depth + 1);
            return clone;
        }

        /// <summary>Fills a placeholder's serialized fields as Unity leaves them in a prefab: strings "",
        /// arrays and lists empty, Component and GameObject fields blank children, other assets blank. Of
        /// the stand-ins' fields, only the serialized Component and GameObject ones (a prefab wires them).</summary>
        internal static void FillPlaceholder(object target, GameObject owner, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (f.GetValue(target) != null || (f.DeclaringType.Assembly == engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)))))
                {
                    continue;
                }
                object value = BlankValue(f.FieldType, f.Name, owner, depth);
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }

        static object BlankValue(Type t, string name, GameObject owner, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(t);
            }
            if (t.IsAbstract || t.IsInterface || t.IsValueType || depth >= 3)
            {
                return null;
            }
            // Unity leaves an unassigned Component or GameObject field null in a prefab. Here a
            // child object named after the field is made under owner, so the field has something
            // to point to.
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                GameObject child = new GameObject(name);
                child.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject))
                {
                    return child;
                }
                Component c = child.GetComponent(t) ?? child.AddComponent(t);
                FillPlaceholder(c, child, depth + 1);
                return c;
            }
            if (typeof(Object).IsAssignableFrom(t) || IsUserSerializable(t))
            {
                object blank = Blank(t);
                if (blank is Object asset)
                {
                    asset.name = name;
                }
                FillPlaceholder(blank, owner, depth + 1);
                return blank;
            }
            return null;
        }
    }
}

// Stand-in for Unity's Object (the engine is not available here): Unity's null, deferred Destroy, Instantiate cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c && c.gameObject is object ? c.gameObject.name : objName;
            set { if (this is Component c && c.gameObject is object) c.gameObject.name = value; else objName = value; }
        }

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) EngineHost.pendingDestroy.Add(obj);
        }

        /// <summary>
        /// The argument is cast to GameObject, so passing a Component throws an
        /// InvalidCastException here; Unity accepts a component and applies the call to its
        /// GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).transform.Root().gameObject.keepOnLoad = true;

        public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false) where T : Object =>
            Clone(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object =>
            Clone(original, parent, false, (position, rotation));

        static T Clone<T>(T original, Transform parent, bool worldStays, (Vector3, Quaternion)? place) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>();
            if (source is null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                return (T)copy;
            }
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            t.SetParent(parent, false);
            if (worldStays) place = (source.transform.position, source.transform.rotation);
            if (place is object)
            {
                t.position = place.Value.Item1;
                t.rotation = place.Value.Item2;
            }
            EngineHost.Refresh(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name);
            clone.activeSelfValue = source.activeSelf;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component c in source.components)
                if (!(c is Transform)) map[c] = clone.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        // Copies what Unity serializes: engine state, and the game's public or [SerializeField] fields.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                if (type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(Transform)) continue;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engine || Serialized(f) && Serializable(f.FieldType))
                        f.SetValue(to, Copy(f.GetValue(from), map, engine));
            }
            if (from is Transform a && to is Transform b)
            {
                b.localPosition = a.localPosition;
                b.localRotation = a.localRotation;
                b.localScale = a.localScale;
            }
        }

        static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.Name.StartsWith("<");

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Object).Assembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        }

        static object Copy(object value, Dictionary<object, object> map, bool engine)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), map, engine), i);
                    return newArray;
                case IDictionary dict:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dict) newDict[e.Key] = Copy(e.Value, map, engine);
                    return newDict;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Copy(item, map, engine));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(Object).Assembly && type.IsValueType) return value;
            if (!engine && !Serializable(type)) return null;
            object copy = type.IsValueType ? value
                : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is object
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map);
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static ScriptableObject CreateInstance(string className)
        {
            // A class name that matches no ScriptableObject type makes First throw an
            // InvalidOperationException in this stub; Unity logs an error and returns null
            // instead.
            if (!types.TryGetValue(className, out Type type))
                types[className] = type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .First(t => t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t));
            return CreateInstance(type);
        }

        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}

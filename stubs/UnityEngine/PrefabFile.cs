// Stand-in for Unity's prefab assets: builds a GameObject tree (outside the scene) from a plain prefab file:
// { "name", "active", "tag", "layer", "rect", "components": [ { "type": "ClassName", "field": value, ... } ], "children": [ ... ] }
// A value { "ref": "child/path", "component": "ClassName" } (a field's, or inside a field's list or object) points at an object of the same prefab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class PrefabFile
    {
        private static readonly BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static GameObject Read(string json)
        {
            var references = new List<Action<GameObject>>();
            GameObject root = Build(JObject.Parse(json), references);
            foreach (Action<GameObject> resolve in references) resolve(root);
            return root;
        }

        private static GameObject Build(JObject node, List<Action<GameObject>> references)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject", false, (bool?)node["rect"] ?? false);
            go.tag = (string)node["tag"] ?? go.tag;
            if (node["layer"] != null) go.layer = LayerMask.NameToLayer((string)node["layer"]);
            foreach (JObject spec in node["components"] ?? new JArray())
            {
                Type type = FindType((string)spec["type"]);
                // A spec whose type is already on the object edits that component instead of
                // adding a second one. So, unlike a Unity prefab, this file can't give one object
                // two components of the same type. Transform and RectTransform entries set fields
                // on the object's own transform.
                Component component = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                foreach (JProperty value in spec.Properties().Where(p => p.Name != "type"))
                    Assign(component, value, references);
            }
            foreach (JObject child in node["children"] ?? new JArray())
                Build(child, references).transform.SetParent(go.transform, false);
            if (node["active"] != null) go.SetActive((bool)node["active"]);
            return go;
        }

        private static void Assign(Component component, JProperty value, List<Action<GameObject>> references)
        {
            Type type = component.GetType();
            FieldInfo field = null;
            PropertyInfo property = null;
            for (Type t = type; t != null && field == null && property == null; t = t.BaseType)
            {
                field = t.GetField(value.Name, Members | BindingFlags.DeclaredOnly);
                property = field == null ? t.GetProperty(value.Name, Members | BindingFlags.DeclaredOnly) : null;
            }
            if (field == null && property == null) throw new Exception("[Prefab] " + type.Name + " has no member " + value.Name);
            Type memberType = field != null ? field.FieldType : property.PropertyType;
            Action<object> set = v => { if (field != null) field.SetValue(component, v); else property.SetValue(component, v); };
            if (value.Value is JObject reference && reference["ref"] != null)
            {
                references.Add(root => set(Resolve(root, reference)));
                return;
            }
            if (value.Value.SelectTokens("..ref").Any())
            {
                references.Add(root =>
                {
                    JsonSerializer serializer = JsonSerializer.Create(JsonUtility.settings);
                    serializer.Converters.Add(new ReferenceConverter(root));
                    set(value.Value.ToObject(memberType, serializer));
                });
                return;
            }
            set(value.Value.ToObject(memberType, JsonSerializer.Create(JsonUtility.settings)));
        }

        private static object Resolve(GameObject root, JObject reference)
        {
            string path = (string)reference["ref"];
            Transform target = path == "" ? root.transform : root.transform.Find(path);
            string componentType = (string)reference["component"];
            return componentType != null ? (object)target.gameObject.GetComponent(FindType(componentType)) : target.gameObject;
        }

        private class ReferenceConverter : JsonConverter
        {
            private readonly GameObject root;

            public ReferenceConverter(GameObject root) { this.root = root; }

            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reader.TokenType == JsonToken.Null ? null : Resolve(root, JObject.Load(reader));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
        }

        internal static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type found = assembly.GetType(name) ?? SafeTypes(assembly).FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
                if (found != null) return found;
            }
            throw new Exception("[Prefab] unknown component type " + name);
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}

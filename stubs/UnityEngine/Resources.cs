// Stand-in for the Unity engine: Resources, loading from the folder that the host sets
// (EngineHost.ResourcesFolder). A file is typed by its extension (text and data files are TextAssets,
// sounds AudioClips, images Texture2Ds). A prefab with no file is a blank placeholder GameObject named
// like the path's last part, carrying the MonoBehaviour of that name where one exists, its serialized
// fields filled as Unity leaves them; a prefab's file (.prefab, read by PrefabFile) fills in the rest. A
// sound with no file is null, as in Unity (the game probes sound variants until one is missing); other
// assets with no file (Texture2D, Material, ...) are blank. An untyped load with no file is a prefab, or
// in an Audio folder a sound (an AudioMixer when the name ends in Mixer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset => loaded;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static Dictionary<string, Type> scripts;
        static int scannedAssemblies;

        static readonly Dictionary<string, Type> extensions = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            [".txt"] = typeof(TextAsset), [".json"] = typeof(TextAsset), [".bytes"] = typeof(TextAsset),
            [".xml"] = typeof(TextAsset), [".csv"] = typeof(TextAsset), [".html"] = typeof(TextAsset),
            [".yaml"] = typeof(TextAsset), [".wav"] = typeof(AudioClip), [".mp3"] = typeof(AudioClip),
            [".ogg"] = typeof(AudioClip), [".png"] = typeof(Texture2D), [".jpg"] = typeof(Texture2D),
            [".prefab"] = typeof(GameObject)
        };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (cache.TryGetValue((path, systemTypeInstance), out Object hit) && hit != null)
            {
                return hit;
            }
            Runtime.assetMode++;
            try
            {
                return cache[(path, systemTypeInstance)] = Create(path, systemTypeInstance);
            }
            finally
            {
                Runtime.assetMode--;
            }
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            Runtime.CompleteLater(request, () => request.loaded = Load(path, type));
            return request;
        }

        /// <summary>Every object of the type, inactive ones and loaded assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            // Only GameObjects the runtime lists, their components and cached loads are searched,
            // so an object made with new elsewhere, such as a Material or Texture2D, is missed,
            // unlike Unity, which returns every loaded object of the type.
            List<T> found = new List<T>();
            foreach (GameObject go in Runtime.objects)
            {
                if (go.destroyed)
                {
                    continue;
                }
                if (go is T g)
                {
                    found.Add(g);
                }
                foreach (Component c in go.components)
                {
                    if (c is T t && !c.destroyed)
                    {
                        found.Add(t);
                    }
                }
            }
            foreach (Object o in cache.Values)
            {
                if (o is T t && o)
                {
                    found.Add(t);
                }
                else if (o is GameObject prefab)
                {
                    found.AddRange(prefab.GetComponentsInChildren<T>(true));
                }
            }
            return found.ToArray();
        }

        internal static void ClearCache() => cache.Clear();

        static Object Create(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            string file = FindFile(path);
            Type fileType = file == null ? null : extensions.TryGetValue(Path.GetExtension(file), out Type ft) ? ft : typeof(TextAsset);
            if (fileType != null && type.IsAssignableFrom(fileType))
            {
                if (fileType == typeof(TextAsset))
                {
                    return new TextAsset(name, File.ReadAllBytes(file));
                }
                type = fileType;
            }
            if (type == typeof(TextAsset))
            {
                return null;
            }
            if (type == typeof(Object))
            {
                type = !path.Contains("Audio/") ? typeof(GameObject) : name.EndsWith("Mixer") ? typeof(AudioMixer) : typeof(AudioClip);
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Placeholder(name, type == typeof(GameObject) ? null : type);
                if (fileType == typeof(GameObject))
                {
                    PrefabFile.Apply(prefab, Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file)));
                }
                return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            }
            if (type.IsAbstract || type == typeof(AudioClip))
            {
                return null;
            }
            Object asset = (Object)Cloner.Blank(type);
            asset.name = name;
            return asset;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(EngineHost.ResourcesFolder ?? "", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string name = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(dir, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                {
                    return file;
                }
            }
            // A path naming a file with its extension is found here, unlike Unity, which needs the
            // extension left off and returns null otherwise.
            return File.Exists(full) ? full : null;
        }

        static GameObject Placeholder(string name, Type required)
        {
            GameObject go = new GameObject(name);
            Type script = FindScript(name);
            if (script != null)
            {
                Cloner.FillPlaceholder(go.AddComponent(script), go, 0);
            }
            if (required != null && go.GetComponent(required) == null && !required.IsAbstract)
            {
                Cloner.FillPlaceholder(go.AddComponent(required), go, 0);
            }
            return go;
        }

        static Type FindScript(string name)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (scripts == null || scannedAssemblies != assemblies.Length)
            {
                scripts = new Dictionary<string, Type>();
                scannedAssemblies = assemblies.Length;
                foreach (Assembly a in assemblies)
                {
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (Type t in types)
                    {
                        if (t != null && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(MonoBehaviour).IsAssignableFrom(t)
                            && (t.Namespace == null || !scripts.ContainsKey(t.Name)))
                        {
                            scripts[t.Name] = t;
                        }
                    }
                }
            }
            return scripts.TryGetValue(name, out Type found) ? found : null;
        }
    }
}

// Stand-in for Unity Serializer's object serializer (Serialization.UnitySerializer): writes a whole
// object graph (public fields, properties with a setter of any access, members marked [SerializeThis];
// shared and cyclic references and the runtime types of polymorphic members kept) to JSON bytes or to
// files in the app's data folder, and reads it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Serialization
{
    public static class UnitySerializer
    {
        public static bool Verbose;

        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ContractResolver = new Members()
        };

        public static byte[] Serialize(object item)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(item, typeof(object), s_settings));
        }

        public static T Deserialize<T>(byte[] data)
        {
            return (T)JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data), typeof(object), s_settings);
        }

        public static void SerializeToFile(object item, string fileName)
        {
            File.WriteAllBytes(PathOf(fileName), Serialize(item));
        }

        /// <summary>The object in the file, or null (default) when there is no such file.</summary>
        public static T DeserializeFromFile<T>(string fileName)
        {
            string path = PathOf(fileName);
            return File.Exists(path) ? Deserialize<T>(File.ReadAllBytes(path)) : default(T);
        }

        /// <summary>
        /// The object in the most recently written of the files that reads back, or null (default) when
        /// none of them exists; throws the last error when every existing file fails to read.
        /// </summary>
        public static T DeserializeFromFiles<T>(IEnumerable<string> fileNames)
        {
            Exception error = null;
            foreach (string path in fileNames.Select(PathOf).Where(File.Exists).OrderByDescending(File.GetLastWriteTimeUtc))
            {
                try
                {
                    T item = Deserialize<T>(File.ReadAllBytes(path));
                    if (item != null)
                    {
                        return item;
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            }
            if (error != null)
            {
                throw error;
            }
            return default(T);
        }

        public static void CopySerializedFile(string fromFileName, string toFileName)
        {
            File.Copy(PathOf(fromFileName), PathOf(toFileName), true);
        }

        static string PathOf(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, fileName);
        }

        sealed class Members : DefaultContractResolver
        {
            const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = base.GetSerializableMembers(objectType).Where(m => !(m is PropertyInfo) || HasSetter((PropertyInfo)m) || IsCollection(((PropertyInfo)m).PropertyType)).ToList();
                for (Type type = objectType; type != null; type = type.BaseType)
                {
                    members.AddRange(type.GetFields(Declared).Where(f => !f.IsPublic && f.IsDefined(typeof(SerializeThisAttribute), true)));
                    members.AddRange(type.GetProperties(Declared).Where(p => p.GetGetMethod() == null && p.IsDefined(typeof(SerializeThisAttribute), true)));
                }
                return members.Where(m => !typeof(Delegate).IsAssignableFrom(TypeOf(m))).ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                var info = member as PropertyInfo;
                property.Readable = true;
                property.Writable = info == null || HasSetter(info);
                // Members with a setter get what was saved; get-only collections are filled in place.
                property.ObjectCreationHandling = property.Writable ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
                return property;
            }

            static bool HasSetter(PropertyInfo property)
            {
                return property.DeclaringType.GetProperty(property.Name, Declared).GetSetMethod(true) != null;
            }

            static bool IsCollection(Type type)
            {
                return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
            }

            static Type TypeOf(MemberInfo member)
            {
                return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
            }
        }
    }
}

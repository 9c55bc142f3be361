// Stand-in for UnityEngine.AssetBundle: plain C#, no Unity here. A bundle file is a plain-text
// placeholder, one line per asset (or per prefab child), every asset blank:
//   Texture2D name | Sprite name (a Texture2D and its Sprite) | Material name | Mesh name | AnimationClip name
//   GameObject root[/child/...] [@x,y,z] [Component[(field=value;...)] ...]
//       a prefab or one of its children, with its local position and components (by type name;
//       fields: numbers, booleans, words or x,y,z vectors). SkinnedMeshRenderer(bones=Path) takes the
//       transforms under that child of the prefab as its bones and their rest placement as bind poses.
//   child prefab name path   -- the prefab's ChildLocator names that child
// Blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();
        private readonly List<KeyValuePair<SkinnedMeshRenderer, string>> rigs = new List<KeyValuePair<SkinnedMeshRenderer, string>>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            int n = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                n++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try
                {
                    bundle.ReadLine(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    // A line that cannot be read throws a FormatException naming the file and the
                    // line, whereas Unity's LoadFromFile gives null for a file it cannot load as a
                    // bundle.
                    throw new FormatException(path + ":" + n + ": " + e.Message, e);
                }
            }
            foreach (var rig in bundle.rigs) Rig(rig.Key, rig.Value);
            return bundle;
        }

        private void ReadLine(string[] words)
        {
            string kind = words[0], name = words[1];
            switch (kind)
            {
                case "Texture2D":
                case "Texture":
                    // Every texture here is a new 4x4 Texture2D with a name and none of the image
                    // data a real bundle stores.
                    assets.Add(new Texture2D(4, 4) { name = name });
                    break;
                case "Sprite":
                    var texture = new Texture2D(4, 4) { name = name };
                    assets.Add(texture);
                    assets.Add(Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)));
                    break;
                case "Material":
                    // Materials are made with no shader and no properties, unlike the stored
                    // materials a real bundle gives back.
                    assets.Add(new Material((Shader)null) { name = name });
                    break;
                case "Mesh":
                    // Meshes and animation clips are empty objects that carry only their name.
                    assets.Add(new Mesh { name = name });
                    break;
                case "AnimationClip":
                    assets.Add(new AnimationClip { name = name });
                    break;
                case "GameObject":
                    ReadGameObject(name, words.Skip(2).ToArray());
                    break;
                case "child":
                    var prefab = Prefab(name);
                    var child = prefab.transform.Find(words[3]) ?? throw new FormatException("no child " + words[3]);
                    var locator = prefab.GetComponent(FindType("ChildLocator")) ?? prefab.AddComponent(FindType("ChildLocator"));
                    var pairsField = locator.GetType().GetField("transformPairs");
                    var pairs = (Array)pairsField.GetValue(locator) ?? Array.CreateInstance(pairsField.FieldType.GetElementType(), 0);
                    var grown = Array.CreateInstance(pairs.GetType().GetElementType(), pairs.Length + 1);
                    Array.Copy(pairs, grown, pairs.Length);
                    object pair = Activator.CreateInstance(grown.GetType().GetElementType());
                    pair.GetType().GetField("name").SetValue(pair, words[2]);
                    pair.GetType().GetField("transform").SetValue(pair, child);
                    grown.SetValue(pair, pairs.Length);
                    pairsField.SetValue(locator, grown);
                    break;
                default:
                    throw new FormatException("unknown asset kind " + kind);
            }
        }

        private GameObject Prefab(string name) =>
            assets.OfType<GameObject>().FirstOrDefault(g => g.name == name) ?? throw new FormatException("no prefab " + name);

        private void ReadGameObject(string path, string[] rest)
        {
            var parts = path.Split('/');
            var root = assets.OfType<GameObject>().FirstOrDefault(g => g.name == parts[0]);
            if (root == null)
            {
                root = new GameObject(parts[0], false);
                assets.Add(root);
            }
            var current = root.transform;
            foreach (var part in parts.Skip(1))
            {
                var next = current.Find(part);
                if (next == null)
                {
                    next = new GameObject(part, false).transform;
                    next.AttachTo(current);
                }
                current = next;
            }
            foreach (var word in rest)
            {
                if (word.StartsWith("@"))
                {
                    current.localPosition = ParseVector(word.Substring(1));
                    continue;
                }
                int open = word.IndexOf('(');
                string typeName = open < 0 ? word : word.Substring(0, open);
                var component = current.gameObject.AddComponent(FindType(typeName));
                if (open < 0) continue;
                foreach (var setting in word.Substring(open + 1).TrimEnd(')').Split(';'))
                {
                    var kv = setting.Split('=');
                    if (component is SkinnedMeshRenderer smr && kv[0] == "bones")
                    {
                        rigs.Add(new KeyValuePair<SkinnedMeshRenderer, string>(smr, kv[1]));
                        continue;
                    }
                    Set(component, kv[0], kv[1]);
                }
            }
        }

        private static void Rig(SkinnedMeshRenderer renderer, string bonesPath)
        {
            var boneRoot = renderer.transform.root.Find(bonesPath) ?? throw new FormatException("no bones " + bonesPath);
            var bones = boneRoot.GetComponentsInChildren<Transform>(true);
            renderer.bones = bones;
            renderer.rootBone = boneRoot;
            // The renderer gets a fresh mesh with bind poses and no vertices or triangles, unlike
            // a real bundle, whose skinned renderers keep their stored mesh.
            renderer.sharedMesh = new Mesh
            {
                name = renderer.name,
                bindposes = bones.Select(b => b.worldToLocalMatrix * renderer.transform.localToWorldMatrix).ToArray(),
            };
        }

        private static void Set(object target, string member, string text)
        {
            var type = target.GetType();
            var prop = type.GetProperty(member, BindingFlags.Instance | BindingFlags.Public);
            var field = prop == null ? type.GetField(member, BindingFlags.Instance | BindingFlags.Public) : null;
            var valueType = prop?.PropertyType ?? field?.FieldType ?? throw new FormatException("no member " + member + " on " + type.Name);
            object value;
            if (valueType == typeof(Vector3)) value = ParseVector(text);
            else if (valueType.IsEnum) value = Enum.Parse(valueType, text);
            else value = Convert.ChangeType(text, valueType, CultureInfo.InvariantCulture);
            if (prop != null) prop.SetValue(target, value);
            else field.SetValue(target, value);
        }

        private static Vector3 ParseVector(string text)
        {
            var v = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        private static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var t = types.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) return t;
            }
            throw new FormatException("unknown component " + name);
        }

        public bool Contains(string name) => assets.Any(a => a.name == name);

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object LoadAsset(string name, Type type) => assets.FirstOrDefault(a => a.name == name && type.IsInstanceOfType(a));
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace LuxMod.Tests.League
{
    /// <summary>Writes small .skl, .skn and .tex files byte by byte, and a League skin set fitted to the placeholder rig.</summary>
    internal static class LeagueFiles
    {
        internal static byte[] Bytes(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                write(writer);
            }
            return stream.ToArray();
        }

        internal static void Floats(BinaryWriter w, params float[] values)
        {
            foreach (float value in values)
            {
                w.Write(value);
            }
        }

        internal static void Name(BinaryWriter w, string name, int size)
        {
            byte[] bytes = new byte[size];
            Encoding.ASCII.GetBytes(name, 0, name.Length, bytes, 0);
            w.Write(bytes);
        }

        /// <summary>Legacy .skl (version 1 has no influence table); parents[i] of -1 is a root.</summary>
        internal static byte[] LegacySkl(int version, string[] names, int[] parents, Vector3[] at, int[] influences = null) => Bytes(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("r3d2sklt"));
            w.Write((uint)version);
            w.Write(7u);
            w.Write((uint)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Name(w, names[i], 32);
                w.Write(parents[i]);
                w.Write(1f);
                Floats(w, 1, 0, 0, at[i].x, 0, 1, 0, at[i].y, 0, 0, 1, at[i].z);
            }
            if (version == 2)
            {
                w.Write((uint)influences.Length);
                foreach (int influence in influences)
                {
                    w.Write((uint)influence);
                }
            }
        });

        /// <summary>.skn; every vertex has the normal (0, 1, 0). Major 0 has no parts of its own.</summary>
        internal static byte[] Skn(int major, (string name, int vertexStart, int vertexCount, int indexStart, int indexCount)[] parts, ushort[] indices,
            (Vector3 at, byte[] bones, float[] weights, Vector2 uv)[] vertices, int vertexSize = 52) => Bytes(w =>
        {
            w.Write(0x00112233u);
            w.Write((ushort)major);
            w.Write((ushort)1);
            if (major > 0)
            {
                w.Write((uint)parts.Length);
                foreach (var part in parts)
                {
                    Name(w, part.name, 64);
                    w.Write(part.vertexStart); w.Write(part.vertexCount); w.Write(part.indexStart); w.Write(part.indexCount);
                }
            }
            if (major == 4)
            {
                w.Write(0u);
            }
            w.Write(indices.Length);
            w.Write(vertices.Length);
            if (major == 4)
            {
                w.Write(vertexSize);
                w.Write(vertexSize == 56 ? 1u : 0u);
                Floats(w, new float[10]);
            }
            foreach (ushort index in indices)
            {
                w.Write(index);
            }
            foreach (var v in vertices)
            {
                Floats(w, v.at.x, v.at.y, v.at.z);
                w.Write(v.bones);
                Floats(w, v.weights);
                Floats(w, 0, 1, 0, v.uv.x, v.uv.y);
                w.Write(new byte[vertexSize - 52]);
            }
        });

        /// <summary>.tex with a mip chain: smaller levels filled with 0xFF garbage first, then the full level.</summary>
        internal static byte[] Tex(byte format, int width, int height, byte[] full, int smallerBytes) => Bytes(w =>
        {
            w.Write(0x00584554u);
            w.Write((ushort)width);
            w.Write((ushort)height);
            w.Write(new byte[] { 0, format, 0, 1 });
            w.Write(Enumerable.Repeat((byte)0xFF, smallerBytes).ToArray());
            w.Write(full);
        });

        /// <summary>
        /// Writes Base/lux.skl and lux.skn with the joints of mdlLux's Armature (League units: 100 per metre), Skin01
        /// with a "Body" part and a "Hair" part hanging from the extra joints Hair_A and Hair_B under head, a BC3
        /// texture and icon, Skin08, whose "Skin08_PetA_Mat" part the catalog lists as hidden, and Skin02 with a
        /// broken .skn, which the builder must skip.
        /// </summary>
        internal static void Write(string root)
        {
            List<(string name, string parent, Vector3 at)> joints = new List<(string, string, Vector3)>();
            foreach (string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "AssetBundles", "luxassetbundle")))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 3 || words[0] != "GameObject" || !words[1].StartsWith("mdlLux/Armature/"))
                {
                    continue;
                }
                string[] path = words[1].Split('/');
                float[] local = words[2].TrimStart('@').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture) * 100).ToArray();
                Vector3 parent = joints.FirstOrDefault(j => j.name == path[path.Length - 2]).at;
                joints.Add((path.Last(), path[path.Length - 2], parent + new Vector3(local[0], local[1], local[2])));
            }
            Vector3 head = joints.Single(j => j.name == "head").at;
            byte Joint(string name) => (byte)joints.FindIndex(j => j.name == name);
            byte[] Skl(IEnumerable<(string name, string parent, Vector3 at)> all) =>
                LegacySkl(1, all.Select(j => j.name).ToArray(), all.Select(j => joints.FindIndex(p => p.name == j.parent)).ToArray(), all.Select(j => j.at).ToArray());
            (Vector3, byte[], float[], Vector2) Vertex(string joint, float x) =>
                (joints[Joint(joint)].at + new Vector3(x, 0, 0), new byte[] { Joint(joint), 0, 0, 0 }, new[] { 1f, 0, 0, 0 }, new Vector2(0.5f, 0.5f));
            // One triangle per part: "Body" spans chest and hands, any other part hangs from the hair joints.
            byte[] Skn(params string[] parts) => LeagueFiles.Skn(2, parts.Select((p, i) => (p, 3 * i, 3, 3 * i, 3)).ToArray(),
                Enumerable.Range(0, 3 * parts.Length).Select(i => (ushort)i).ToArray(), parts.SelectMany(p => p == "Body"
                    ? new[] { Vertex("chest", 0), Vertex("L_Hand", 0), Vertex("R_Hand", 0) } : new[] { Vertex("Hair_A", 0), Vertex("Hair_B", 0), Vertex("Hair_B", 5) }).ToArray());

            Directory.CreateDirectory(Path.Combine(root, "Base"));
            File.WriteAllBytes(Path.Combine(root, "Base", "lux.skl"), Skl(joints));
            File.WriteAllBytes(Path.Combine(root, "Base", "lux.skn"), Skn("Body"));
            joints.Add(("Hair_A", "head", head + new Vector3(0, -5, -10)));
            joints.Add(("Hair_B", "Hair_A", head + new Vector3(0, -30, -12)));
            byte[] texture = Tex(12, 4, 4, new byte[] { 255, 255, 0, 0, 0, 0, 0, 0, 0x00, 0xF8, 0x1F, 0x00, 0, 0, 0, 0 }, 0);
            foreach ((string folder, string file, byte[] skn, (string, byte[])[] more) in new[] {
                ("Skin01", "lux_witch", Skn("Body", "Hair"), new[] { ("lux_witch_tx_cm.tex", texture), ("luxloadscreen_1.tex", texture) }),
                ("Skin08", "lux_skin08", Skn("Body", "Skin08_PetA_Mat"), new (string, byte[])[0]),
                ("Skin02", "lux_spellthief", new byte[8], new (string, byte[])[0]) })
            {
                Directory.CreateDirectory(Path.Combine(root, folder));
                File.WriteAllBytes(Path.Combine(root, folder, file + ".skl"), Skl(joints));
                File.WriteAllBytes(Path.Combine(root, folder, file + ".skn"), skn);
                foreach ((string name, byte[] bytes) in more)
                {
                    File.WriteAllBytes(Path.Combine(root, folder, name), bytes);
                }
            }
        }
    }
}

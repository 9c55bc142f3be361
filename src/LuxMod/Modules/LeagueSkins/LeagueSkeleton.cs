namespace LuxMod.Modules.LeagueSkins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// A League skeleton (.skl), in either the current layout (format token 0x22FD4FC3 at offset 4) or the legacy
    /// "r3d2sklt" layout (versions 1 and 2).  Positions stay in League model space, +Y up, as the .skn vertices.
    /// </summary>
    internal class LeagueSkeleton
    {
        private const uint FormatToken = 0x22FD4FC3;
        private const int JointSize = 100;
        private const int LegacyNameSize = 32;

        /// <summary>Joint names as in the file, NULs and padding trimmed, case kept.</summary>
        internal string[] names;
        /// <summary>Parent joint index, or -1 for a root.  Always in range and free of cycles.</summary>
        internal int[] parents;
        /// <summary>Joint name to joint index; on duplicate names the first joint wins.</summary>
        internal Dictionary<string, int> index;
        /// <summary>Bind pose of each joint in model space; column 3 is the joint's bind position.</summary>
        internal Matrix4x4[] rest;
        /// <summary>Maps a mesh bone index (.skn blend index) to a joint index.</summary>
        internal int[] influences;

        internal static LeagueSkeleton Read(byte[] data)
        {
            if (data == null || data.Length < 16)
            {
                throw new InvalidDataException("Not a skeleton: too short.");
            }

            LeagueSkeleton skeleton = Encoding.ASCII.GetString(data, 0, 8) == "r3d2sklt" ? ReadLegacy(data)
                : BitConverter.ToUInt32(data, 4) == FormatToken ? ReadCurrent(data)
                : throw new InvalidDataException("Not a skeleton: unknown format.");

            skeleton.index = new Dictionary<string, int>();
            for (int i = 0; i < skeleton.names.Length; i++)
            {
                if (!skeleton.index.ContainsKey(skeleton.names[i]))
                {
                    skeleton.index[skeleton.names[i]] = i;
                }
            }
            BreakCycles(skeleton.parents);
            return skeleton;
        }

        private static LeagueSkeleton ReadCurrent(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                reader.BaseStream.Position = 14;
                int jointCount = reader.ReadUInt16();
                int influenceCount = checked((int)reader.ReadUInt32());
                int jointsOffset = reader.ReadInt32();
                reader.ReadInt32(); // joint indices (name hash lookup), not needed
                int influencesOffset = reader.ReadInt32();
                Check(data, jointsOffset, (long)jointCount * JointSize);
                Check(data, influencesOffset, (long)influenceCount * 2);

                LeagueSkeleton skeleton = new LeagueSkeleton
                {
                    names = new string[jointCount],
                    parents = new int[jointCount],
                    rest = new Matrix4x4[jointCount]
                };
                short[] ids = new short[jointCount];
                short[] parentIds = new short[jointCount];
                for (int i = 0; i < jointCount; i++)
                {
                    int start = jointsOffset + i * JointSize;
                    reader.BaseStream.Position = start + 2;
                    ids[i] = reader.ReadInt16();
                    parentIds[i] = reader.ReadInt16();

                    // The inverse bind transform: translation, scale, rotation (x, y, z, w).
                    reader.BaseStream.Position = start + 56;
                    Vector3 translation = ReadVector3(reader);
                    Vector3 scale = ReadVector3(reader);
                    Quaternion rotation = ReadRotation(reader);
                    skeleton.rest[i] = Matrix4x4.TRS(translation, rotation, scale).inverse;

                    // The name offset counts from the position of the offset field itself.
                    int nameField = start + 96;
                    skeleton.names[i] = ReadName(data, nameField + reader.ReadInt32(), data.Length);
                }

                // Parent ids refer to joint ids, which are normally the joint's own index.
                Dictionary<int, int> jointOfId = new Dictionary<int, int>();
                for (int i = 0; i < jointCount; i++)
                {
                    if (!jointOfId.ContainsKey(ids[i]))
                    {
                        jointOfId[ids[i]] = i;
                    }
                }
                for (int i = 0; i < jointCount; i++)
                {
                    skeleton.parents[i] = jointOfId.TryGetValue(parentIds[i], out int parent) ? parent : -1;
                }

                skeleton.influences = new int[influenceCount];
                reader.BaseStream.Position = influencesOffset;
                for (int i = 0; i < influenceCount; i++)
                {
                    skeleton.influences[i] = reader.ReadInt16();
                }
                return skeleton;
            }
        }

        private static LeagueSkeleton ReadLegacy(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                reader.BaseStream.Position = 8;
                uint version = reader.ReadUInt32();
                if (version != 1 && version != 2)
                {
                    throw new NotSupportedException("Legacy skeleton version " + version + " is not supported.");
                }
                reader.ReadUInt32(); // skeleton id
                int jointCount = checked((int)reader.ReadUInt32());
                Check(data, 20, (long)jointCount * 88);

                LeagueSkeleton skeleton = new LeagueSkeleton
                {
                    names = new string[jointCount],
                    parents = new int[jointCount],
                    rest = new Matrix4x4[jointCount]
                };
                for (int i = 0; i < jointCount; i++)
                {
                    long start = reader.BaseStream.Position;
                    skeleton.names[i] = ReadName(data, (int)start, (int)start + LegacyNameSize);
                    reader.BaseStream.Position = start + LegacyNameSize;
                    skeleton.parents[i] = reader.ReadInt32();
                    reader.ReadSingle(); // radius

                    // A 3x4 global bind matrix, row by row, with the translation in the fourth column.
                    Matrix4x4 matrix = new Matrix4x4();
                    matrix[3, 3] = 1f;
                    for (int row = 0; row < 3; row++)
                    {
                        for (int column = 0; column < 4; column++)
                        {
                            matrix[row, column] = reader.ReadSingle();
                        }
                    }
                    skeleton.rest[i] = matrix;
                }

                if (version == 2)
                {
                    int influenceCount = checked((int)reader.ReadUInt32());
                    Check(data, (int)reader.BaseStream.Position, (long)influenceCount * 4);
                    skeleton.influences = new int[influenceCount];
                    for (int i = 0; i < influenceCount; i++)
                    {
                        skeleton.influences[i] = reader.ReadInt32();
                    }
                }
                else
                {
                    // Version 1 has no influence table: mesh bone i is joint i.
                    skeleton.influences = new int[jointCount];
                    for (int i = 0; i < jointCount; i++)
                    {
                        skeleton.influences[i] = i;
                    }
                }
                return skeleton;
            }
        }

        /// <summary>
        /// Makes every parent -1 or a joint index, and cuts each cycle at the link that closes it, so that walks
        /// up the hierarchy always end.
        /// </summary>
        private static void BreakCycles(int[] parents)
        {
            int count = parents.Length;
            for (int i = 0; i < count; i++)
            {
                if (parents[i] < 0 || parents[i] >= count)
                {
                    parents[i] = -1;
                }
            }

            // 0 = not seen, 1 = on the current walk, 2 = known to reach a root.
            byte[] state = new byte[count];
            List<int> walk = new List<int>();
            for (int i = 0; i < count; i++)
            {
                walk.Clear();
                int joint = i;
                while (joint >= 0 && state[joint] == 0)
                {
                    state[joint] = 1;
                    walk.Add(joint);
                    int parent = parents[joint];
                    if (parent >= 0 && state[parent] == 1)
                    {
                        parents[joint] = -1;
                        break;
                    }
                    joint = parent;
                }
                foreach (int visited in walk)
                {
                    state[visited] = 2;
                }
            }
        }

        private static void Check(byte[] data, int offset, long length)
        {
            if (offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new InvalidDataException("Skeleton data runs past the end of the file.");
            }
        }

        private static string ReadName(byte[] data, int start, int end)
        {
            if (start < 0 || start >= data.Length)
            {
                throw new InvalidDataException("Joint name offset is out of range.");
            }
            int stop = start;
            while (stop < end && stop < data.Length && data[stop] != 0)
            {
                stop++;
            }
            return Encoding.UTF8.GetString(data, start, stop - start).Trim();
        }

        private static Vector3 ReadVector3(BinaryReader reader)
        {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>Reads x, y, z, w and normalises it, since TRS expects a unit quaternion.</summary>
        private static Quaternion ReadRotation(BinaryReader reader)
        {
            float x = reader.ReadSingle(), y = reader.ReadSingle(), z = reader.ReadSingle(), w = reader.ReadSingle();
            float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return length > 1e-6f ? new Quaternion(x / length, y / length, z / length, w / length) : new Quaternion(0f, 0f, 0f, 1f);
        }
    }
}

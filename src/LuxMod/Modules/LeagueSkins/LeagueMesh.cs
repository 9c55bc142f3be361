/*
 * Parses the bytes of a League .skn file into flat arrays for positions, normals, UVs, bone
 * weights, bone indices and triangle indices, plus a list of material parts. Read checks the magic
 * number and version and reads the part table when the version has one. It then reads the counts,
 * the 16-bit indices and fixed-stride vertex records. Before each bulk read, Check makes sure
 * enough bytes remain. Bad data throws InvalidDataException, and an unsupported version throws
 * NotSupportedException.
 */
namespace LuxMod.Modules.LeagueSkins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// A League skinned mesh (.skn, major versions 0, 2 and 4), in League model space as stored in the file.
    /// </summary>
    internal class LeagueMesh
    {
        /// <summary>
        /// BinaryReader reads little-endian, so this is compared with the first four bytes read as
        /// a little-endian uint.
        /// </summary>
        private const uint Magic = 0x00112233;
        /// <summary>
        /// The basic vertex is 12 bytes of position, 4 bone-index bytes, 16 bytes of weights, 12
        /// bytes of normal and 8 bytes of UV: 52 in all.
        /// </summary>
        private const int BasicVertexSize = 52;
        /// <summary>
        /// Each part record is this 64-byte name plus four 4-byte ints, 80 bytes in all.
        /// </summary>
        private const int PartNameSize = 64;

        /// <summary>Material ranges in file order; a major 0 file has one part named "Base" covering everything.</summary>
        internal List<LeagueMeshPart> parts;
        internal Vector3[] positions;
        internal Vector3[] normals;
        /// <summary>As stored: top row first, like the .tex rows.</summary>
        internal Vector2[] uvs;
        /// <summary>Four per vertex, <c>[v * 4 + k]</c>.</summary>
        internal float[] weights;
        /// <summary>Four per vertex, <c>[v * 4 + k]</c>; indices into the skeleton's influence table.</summary>
        internal byte[] boneIndices;
        /// <summary>Triangle list, absolute vertex indices, winding as in the file.</summary>
        internal int[] indices;

        internal static LeagueMesh Read(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                // Eight bytes cover the magic number and the two 16-bit version fields, so a
                // shorter array is rejected before anything is read.
                if (data.Length < 8 || reader.ReadUInt32() != Magic)
                {
                    throw new InvalidDataException("Not a skinned mesh.");
                }
                int major = reader.ReadUInt16();
                reader.ReadUInt16(); // minor
                if (major != 0 && major != 2 && major != 4)
                {
                    throw new NotSupportedException("Skinned mesh version " + major + " is not supported.");
                }

                LeagueMesh mesh = new LeagueMesh { parts = new List<LeagueMeshPart>() };
                if (major > 0)
                {
                    uint partCount = reader.ReadUInt32();
                    // The whole part table is checked before the loop, so a bogus count fails at
                    // once; three parts need 240 bytes.
                    Check(reader, (long)partCount * (PartNameSize + 16));
                    for (int i = 0; i < partCount; i++)
                    {
                        mesh.parts.Add(new LeagueMeshPart
                        {
                            name = ReadName(reader.ReadBytes(PartNameSize)),
                            vertexStart = reader.ReadInt32(),
                            vertexCount = reader.ReadInt32(),
                            indexStart = reader.ReadInt32(),
                            indexCount = reader.ReadInt32()
                        });
                    }
                }
                if (major == 4)
                {
                    reader.ReadUInt32(); // flags
                }

                int indexCount = reader.ReadInt32();
                int vertexCount = reader.ReadInt32();
                int vertexSize = BasicVertexSize;
                if (major == 4)
                {
                    // Vertex size 52 (basic), 56 (with colour) or 72 (with colour and tangent); the extras are
                    // not read.  Then a bounding box and a bounding sphere, also not read.
                    vertexSize = reader.ReadInt32();
                    reader.ReadUInt32(); // vertex type
                    // The 10 floats skipped here are 40 bytes: 6 for the box corners and 4 for the
                    // sphere's centre and radius.
                    reader.BaseStream.Position += 10 * sizeof(float);
                }
                // A stride under 52 would make each vertex read run into the next one, so such a
                // value is rejected together with negative counts.
                if (indexCount < 0 || vertexCount < 0 || vertexSize < BasicVertexSize)
                {
                    throw new InvalidDataException("Bad index count, vertex count or vertex size.");
                }
                if (major == 0)
                {
                    // A version 0 file has no part table, so one part starting at zero covers
                    // every vertex and index.
                    mesh.parts.Add(new LeagueMeshPart { name = "Base", vertexCount = vertexCount, indexCount = indexCount });
                }
                // Checks the indices and vertices together: 300 indices and 100 vertices of 52
                // bytes need 600 + 5200 = 5800 bytes after the current position.
                Check(reader, indexCount * 2L + (long)vertexCount * vertexSize);

                mesh.indices = new int[indexCount];
                for (int i = 0; i < indexCount; i++)
                {
                    // Indices are stored as unsigned 16-bit values, so they can address at most
                    // 65536 vertices. They are widened to int here.
                    mesh.indices[i] = reader.ReadUInt16();
                }

                mesh.positions = new Vector3[vertexCount];
                mesh.normals = new Vector3[vertexCount];
                mesh.uvs = new Vector2[vertexCount];
                mesh.weights = new float[vertexCount * 4];
                mesh.boneIndices = new byte[vertexCount * 4];
                long start = reader.BaseStream.Position;
                for (int v = 0; v < vertexCount; v++)
                {
                    // Seeking to each record's start skips any bytes a record has beyond the basic
                    // 52. With a 72-byte stride, vertex 2 starts at start + 144.
                    reader.BaseStream.Position = start + (long)v * vertexSize;
                    mesh.positions[v] = ReadVector3(reader);
                    for (int k = 0; k < 4; k++)
                    {
                        // The reads follow the record's field order: position, the four bone
                        // indices, the four weights, normal, then UV.
                        mesh.boneIndices[v * 4 + k] = reader.ReadByte();
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        mesh.weights[v * 4 + k] = reader.ReadSingle();
                    }
                    mesh.normals[v] = ReadVector3(reader);
                    mesh.uvs[v] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                }
                return mesh;
            }
        }

        private static void Check(BinaryReader reader, long length)
        {
            // The check compares against the stream's total length, so it counts only the bytes
            // after the current position.
            if (reader.BaseStream.Position + length > reader.BaseStream.Length)
            {
                throw new InvalidDataException("Skinned mesh data runs past the end of the file.");
            }
        }

        private static string ReadName(byte[] bytes)
        {
            // The name ends at the first zero byte, or runs the full 64 bytes if there is none; it
            // is then decoded as UTF-8 and trimmed.
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end).Trim();
        }

        private static Vector3 ReadVector3(BinaryReader reader)
        {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
    }

    /// <summary>One material range of a <see cref="LeagueMesh"/>.</summary>
    internal class LeagueMeshPart
    {
        internal string name;
        internal int vertexStart;
        internal int vertexCount;
        internal int indexStart;
        internal int indexCount;
    }
}

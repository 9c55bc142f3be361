namespace LuxMod.Modules.LeagueSkins
{
    using System;
    using System.IO;
    using BCnEncoder.Decoder;
    using BCnEncoder.Shared;
    using UnityEngine;

    /// <summary>
    /// Decodes League textures (.tex): BC1 (formats 10 and 11), BC3 (12) and BGRA8 (20).  Other formats, such as
    /// ETC, throw <see cref="NotSupportedException"/>.  Only the full-size level is read; mip maps are stored
    /// smallest first, so it is the last level in the file.  Rows stay in file order (top row first), which is
    /// the order League UVs sample; only icons are flipped, so they show upright in the UI.
    /// </summary>
    internal static class LeagueTextures
    {
        private const uint Magic = 0x00584554; // "TEX\0"
        private const int HeaderSize = 12;

        /// <summary>A texel whose alpha is below half (alpha byte under 128) counts as clear.</summary>
        private const byte ClearAlpha = 128;

        /// <summary>
        /// The full-size level as an RGBA32 texture with mip maps and repeat wrapping.  <paramref name="hasAlpha"/>
        /// is true when any texel is not fully opaque.
        /// </summary>
        internal static Texture2D Load(byte[] data, string name, out bool hasAlpha)
        {
            Color32[] texels = Decode(data, out int width, out int height);
            hasAlpha = false;
            foreach (Color32 texel in texels)
            {
                if (texel.a < byte.MaxValue)
                {
                    hasAlpha = true;
                    break;
                }
            }
            return Create(texels, width, height, name, true);
        }

        /// <summary>
        /// The image as a sprite for the skin selector: flipped so it shows upright, and cut to the top square
        /// (centred across), since skin icons are square and League loading-screen art is portrait.
        /// </summary>
        internal static Sprite LoadIcon(byte[] data, string name)
        {
            Color32[] texels = Decode(data, out int width, out int height);
            Color32[] flipped = new Color32[texels.Length];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(texels, y * width, flipped, (height - 1 - y) * width, width);
            }

            Texture2D texture = Create(flipped, width, height, name, false);
            int side = Math.Min(width, height);
            // Unity's row 0 is the bottom, so the top of the image is the last rows.
            Sprite sprite = Sprite.Create(texture, new Rect((width - side) / 2, height - side, side, side), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// Which texels are clear (alpha below half), row-major <c>[y * width + x]</c> in file row order, as
        /// <see cref="Load"/> uploads them.  Null when no texel is clear.
        /// </summary>
        internal static bool[] ClearTexels(byte[] data, out int width, out int height)
        {
            Color32[] texels = Decode(data, out width, out height);
            bool[] clear = new bool[texels.Length];
            bool any = false;
            for (int i = 0; i < texels.Length; i++)
            {
                clear[i] = texels[i].a < ClearAlpha;
                any |= clear[i];
            }
            return any ? clear : null;
        }

        private static Texture2D Create(Color32[] texels, int width, int height, string name, bool mipChain)
        {
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, mipChain);
            texture.name = name;
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.SetPixels32(texels);
            texture.Apply();
            return texture;
        }

        /// <summary>The full-size level, row-major in file order.</summary>
        private static Color32[] Decode(byte[] data, out int width, out int height)
        {
            if (data == null || data.Length < HeaderSize || BitConverter.ToUInt32(data, 0) != Magic)
            {
                throw new InvalidDataException("Not a texture.");
            }
            width = BitConverter.ToUInt16(data, 4);
            height = BitConverter.ToUInt16(data, 6);
            byte format = data[9];
            bool hasMips = (data[11] & 1) != 0;
            if (width == 0 || height == 0)
            {
                throw new InvalidDataException("Texture has no texels.");
            }

            int blocks = ((width + 3) / 4) * ((height + 3) / 4);
            int size;
            CompressionFormat compression;
            switch (format)
            {
                case 10:
                case 11:
                    // DXT1 with punch-through alpha: colour index 3 is clear when colour0 <= colour1.
                    size = blocks * 8;
                    compression = CompressionFormat.Bc1WithAlpha;
                    break;
                case 12:
                    size = blocks * 16;
                    compression = CompressionFormat.Bc3;
                    break;
                case 20:
                    size = width * height * 4;
                    compression = CompressionFormat.Bgra;
                    break;
                default:
                    throw new NotSupportedException("Texture format " + format + " is not supported.");
            }

            int offset = hasMips ? data.Length - size : HeaderSize;
            if (offset < HeaderSize || offset + size > data.Length)
            {
                throw new InvalidDataException("Texture data is shorter than its size says.");
            }

            Color32[] texels = new Color32[width * height];
            if (compression == CompressionFormat.Bgra)
            {
                for (int i = 0, p = offset; i < texels.Length; i++, p += 4)
                {
                    texels[i] = new Color32(data[p + 2], data[p + 1], data[p], data[p + 3]);
                }
                return texels;
            }

            byte[] level = new byte[size];
            Buffer.BlockCopy(data, offset, level, 0, size);
            ColorRgba32[] decoded = new BcDecoder().DecodeRaw(level, width, height, compression);
            for (int i = 0; i < texels.Length; i++)
            {
                texels[i] = new Color32(decoded[i].r, decoded[i].g, decoded[i].b, decoded[i].a);
            }
            return texels;
        }
    }
}

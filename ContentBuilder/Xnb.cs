// Content builder: writes uncompressed XNB files for MonoGame DesktopGL.
using System;
using System.IO;

namespace ContentBuilder
{
    static class Xnb
    {
        public const string TextureReader = "Microsoft.Xna.Framework.Content.Texture2DReader";

        // Writes an uncompressed DesktopGL ('d') XNB version 5: header with the file size, the
        // reader list (each name with version 0), no shared resources, then `root` writes the root
        // object, starting with its 7-bit reader index + 1 (use Object).
        public static void Write(string path, string[] readers, Action<BinaryWriter> root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            MemoryStream body = new MemoryStream();
            BinaryWriter w = new BinaryWriter(body);
            w.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                w.Write(reader);
                w.Write(0);
            }
            w.Write7BitEncodedInt(0);
            root(w);
            w.Flush();

            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                file.Write("XNBd"u8);
                file.Write((byte)5);
                file.Write((byte)0);
                file.Write((int)body.Length + 10);
                body.WriteTo(file.BaseStream);
            }
        }

        // 7-bit encoded (reader index + 1) that starts an object of the reader at that index.
        public static void Object(BinaryWriter w, int readerIndex)
        {
            w.Write7BitEncodedInt(readerIndex + 1);
        }

        // Texture2DReader payload: SurfaceFormat.Color, one level, RGBA bytes row after row.
        public static void Texture(BinaryWriter w, int width, int height, byte[] rgba)
        {
            w.Write(0);
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(rgba.Length);
            w.Write(rgba);
        }
    }
}

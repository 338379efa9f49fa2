// Content builder: the twist effect, written by hand as MonoGame's MGFX (version 10, OpenGL
// profile) since the effect compiler needs Windows. It has the parameters the game sets and one
// technique with one pass and no shaders, so SpriteBatch keeps its own shaders and draws the
// background through unchanged.
using System;
using System.IO;

namespace ContentBuilder
{
    static class Effect
    {
        public static void Write(string path)
        {
            MemoryStream code = new MemoryStream();
            BinaryWriter e = new BinaryWriter(code);
            e.Write("MGFX"u8);
            e.Write((byte)10);
            e.Write((byte)0);
            e.Write(0x54574953);
            // No constant buffers, no shaders.
            e.Write(0);
            e.Write(0);
            e.Write(6);
            Parameter(e, "RatioOutput", 1);
            Parameter(e, "RatioRadius", 2);
            Parameter(e, "MaxColor", 1);
            Parameter(e, "CurrentTime", 1);
            Parameter(e, "Position", 2);
            Parameter(e, "frozen", 0);
            e.Write(1);
            e.Write("Twist");
            e.Write(0);
            e.Write(1);
            e.Write("Pass1");
            e.Write(0);
            // Vertex and pixel shader indices, then no blend, depth or rasterizer state.
            e.Write(-1);
            e.Write(-1);
            e.Write(false);
            e.Write(false);
            e.Write(false);
            e.Write("MGFX"u8);
            e.Flush();

            Xnb.Write(path, new[] { "Microsoft.Xna.Framework.Content.EffectReader" }, w =>
            {
                Xnb.Object(w, 0);
                w.Write((int)code.Length);
                code.WriteTo(w.BaseStream);
            });
        }

        // A float of `columns` components (scalar or vector), or a bool when columns is 0; on
        // OpenGL a bool's value is stored as a float too.
        static void Parameter(BinaryWriter e, string name, int columns)
        {
            e.Write((byte)(columns > 1 ? 1 : 0));
            e.Write((byte)(columns == 0 ? 1 : 3));
            e.Write(name);
            e.Write("");
            e.Write(0);
            e.Write((byte)1);
            e.Write((byte)(columns == 0 ? 1 : columns));
            e.Write(0);
            e.Write(0);
            for (int i = 0; i < Math.Max(columns, 1); i++)
                e.Write(0f);
        }
    }
}

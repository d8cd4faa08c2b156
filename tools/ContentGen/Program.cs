// Content generator: writes the game's content into the folder named by its argument, in the forms
// that MonoGame 3.8 reads: XNB textures, effects and songs, and the XACT settings, wave bank and sound
// bank. The build runs it. Every texture is a blank placeholder of one flat opaque colour, and every
// wave is silence; the songs name the silent Ogg Vorbis file committed beside Data.dat.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGen
{
    static class Program
    {
        static string outputFolder;

        static void Main(string[] args)
        {
            outputFolder = args[0];
            Directory.CreateDirectory(outputFolder);

            // The sheets that Data.dat names, each as large as the frames cut from it.
            Texture("PlayerSheet", 192, 40, 60, 200, 60);
            Texture("PlayerShotSheet", 16, 16, 255, 255, 120);
            Texture("EnemyShotSheet", 16, 16, 255, 90, 40);
            Texture("Enemy01Sheet", 96, 32, 220, 80, 220);
            Texture("Enemy02Sheet", 96, 32, 80, 200, 255);
            Texture("Enemy03Sheet", 96, 32, 240, 200, 60);
            Texture("MotherShipSheet", 64, 32, 230, 30, 30);
            Texture("BunkerSheet", 96, 48, 40, 170, 40);
            Texture("StarSheet", 8, 3, 255, 255, 255);
            Texture("BlastSheet", 256, 64, 255, 160, 40);
            // The textures that SpaceInvaider.LoadContent loads by name.
            Texture("ExplosionsSheet", 320, 881, 255, 255, 255);
            Texture("BitmapFont", 256, 80, 200, 200, 200);
            Texture("G-Space-Logo", 512, 128, 40, 40, 110);
            Texture("Earth", 800, 150, 30, 60, 120);

            // BDestroyer: position (two floats, set with SetValue(float[])) and radius.
            Effect("BDestroyer", new[] { "position", "radius" }, new[] { 2, 0 });
            Effect("waveTex", new[] { "gametime" }, new[] { 0 });

            Song("Space Fighter Loop");
            Song("DST-FlyingAces");

            string[] cues = { "PlayerFire", "AlienFire", "BunkerHit" };
            XactSettings(new[] { "Global", "Default" });
            XactWaveBank(cues.Length, 22050 / 4 * 2);
            XactSoundBank(cues);
        }

        static void Write(string file, Action<BinaryWriter> content)
        {
            using (var writer = new BinaryWriter(File.Create(Path.Combine(outputFolder, file))))
                content(writer);
        }

        static byte[] Ascii(string text, int length = 0)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            Array.Resize(ref bytes, Math.Max(length, bytes.Length));
            return bytes;
        }

        /// <summary>
        /// An uncompressed XNB file: header, the type readers, no shared resources, then the asset,
        /// read by the first reader.
        /// </summary>
        static void Xnb(string asset, string[] readers, Action<BinaryWriter> content)
        {
            Write(asset + ".xnb", writer =>
            {
                writer.Write(Ascii("XNBd"));
                writer.Write((byte)5);
                writer.Write((byte)0);
                writer.Write(0);
                writer.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    writer.Write("Microsoft.Xna.Framework.Content." + reader);
                    writer.Write(0);
                }
                writer.Write7BitEncodedInt(0);
                writer.Write7BitEncodedInt(1);
                content(writer);
                writer.Seek(6, SeekOrigin.Begin);
                writer.Write((int)writer.BaseStream.Length);
            });
        }

        static void Texture(string asset, int width, int height, byte red, byte green, byte blue)
        {
            Xnb(asset, new[] { "Texture2DReader" }, writer =>
            {
                writer.Write(0); // SurfaceFormat.Color
                writer.Write(width);
                writer.Write(height);
                writer.Write(1); // one level
                writer.Write(width * height * 4);
                for (int i = 0; i < width * height; i++)
                    writer.Write(new byte[] { red, green, blue, 255 });
            });
        }

        /// <summary>
        /// An MGFX (version 10, OpenGL) effect with technique Technique1 and one pass that sets only
        /// the pixel shader read from asset.glsl, so SpriteBatch's vertex shader stays bound. Each
        /// float takes one register of the constant buffer ps_uniforms_vec4; a parameter of n
        /// elements is an array of n floats.
        /// </summary>
        static void Effect(string asset, string[] parameters, int[] elements)
        {
            byte[] glsl = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, asset + ".glsl"));
            int[] registers = elements.Select(n => Math.Max(n, 1)).ToArray();
            var effect = new MemoryStream();
            using (var writer = new BinaryWriter(effect))
            {
                writer.Write(Ascii("MGFX"));
                writer.Write((byte)10);
                writer.Write((byte)0);
                writer.Write(glsl.Aggregate(17, (key, b) => unchecked(key * 31 + b)));

                writer.Write(1);
                writer.Write("ps_uniforms_vec4");
                writer.Write((short)(registers.Sum() * 16));
                writer.Write(parameters.Length);
                for (int i = 0; i < parameters.Length; i++)
                {
                    writer.Write(i);
                    writer.Write((ushort)(registers.Take(i).Sum() * 16));
                }

                writer.Write(1);
                writer.Write(false); // pixel shader
                writer.Write(glsl.Length);
                writer.Write(glsl);
                writer.Write((byte)1); // sampler ps_s0: a 2D texture in slot 0, from the last parameter
                writer.Write(new byte[] { 0, 0, 0 });
                writer.Write(false);
                writer.Write("ps_s0");
                writer.Write((byte)parameters.Length);
                writer.Write(new byte[] { 1, 0 }); // constant buffer 0
                writer.Write((byte)0); // no vertex attributes

                writer.Write(parameters.Length + 1);
                for (int i = 0; i < parameters.Length; i++)
                    FloatParameter(writer, parameters[i], elements[i]);
                writer.Write(new byte[] { 3, 7 }); // EffectParameterClass.Object, EffectParameterType.Texture2D
                writer.Write("Texture");
                writer.Write("");
                writer.Write(0);
                writer.Write(new byte[] { 0, 0 });
                writer.Write(0);
                writer.Write(0);

                writer.Write(1);
                writer.Write("Technique1");
                writer.Write(0);
                writer.Write(1);
                writer.Write("Pass1");
                writer.Write(0);
                writer.Write(-1); // no vertex shader
                writer.Write(0);
                writer.Write(new byte[3]); // no blend, depth or rasterizer state
                writer.Write(Ascii("MGFX"));
            }
            byte[] code = effect.ToArray();
            Xnb(asset, new[] { "EffectReader" }, writer =>
            {
                writer.Write(code.Length);
                writer.Write(code);
            });
        }

        static void FloatParameter(BinaryWriter writer, string name, int elements)
        {
            writer.Write(new byte[] { 0, 3 }); // EffectParameterClass.Scalar, EffectParameterType.Single
            writer.Write(name);
            writer.Write("");
            writer.Write(0);
            writer.Write(new byte[] { 1, 1 });
            writer.Write(elements);
            for (int i = 0; i < elements; i++)
                FloatParameter(writer, "", 0);
            writer.Write(0);
            if (elements == 0)
                writer.Write(0f);
        }

        static void Song(string asset)
        {
            Xnb(asset, new[] { "SongReader", "Int32Reader" }, writer =>
            {
                writer.Write("Silence.ogg");
                writer.Write7BitEncodedInt(2);
                writer.Write(10000); // duration in milliseconds
            });
        }

        /// <summary>An XACT file's magic, tool version, format version, CRC, time stamp and platform.</summary>
        static void XactHeader(BinaryWriter writer, string magic, ushort version)
        {
            writer.Write(Ascii(magic));
            foreach (ushort value in new ushort[] { 0, version, 0 })
                writer.Write(value);
            writer.Write(0L);
            writer.Write((byte)1);
        }

        static void XactSettings(string[] categories)
        {
            const int categoriesOffset = 77;
            int namesOffset = categoriesOffset + categories.Length * 10;
            Write("MySounds.xgs", writer =>
            {
                XactHeader(writer, "XGSF", 42);
                // categories, no variables, no RPC curves, no DSP presets or parameters
                foreach (ushort value in new ushort[] { (ushort)categories.Length, 0, 0, 0, 0, 0, 0 })
                    writer.Write(value);
                foreach (int offset in new[] { categoriesOffset, namesOffset, 0, 0, 0, 0, namesOffset, namesOffset, 0, 0, 0 })
                    writer.Write(offset);
                foreach (string category in categories)
                {
                    writer.Write((byte)0xFF); // no instance limit
                    writer.Write(new byte[7]); // no fades, instance behaviour 0
                    writer.Write((byte)0xB4); // 0 dB
                    writer.Write((byte)2); // public
                }
                foreach (string category in categories)
                    writer.Write(Ascii(category + "\0"));
            });
        }

        /// <summary>
        /// An in-memory wave bank named "Wave Bank" of silent waves, 16-bit mono PCM at 22050 Hz.
        /// </summary>
        static void XactWaveBank(int waves, int bytesPerWave)
        {
            const int bankOffset = 52, bankLength = 96, entryLength = 24;
            int entriesOffset = bankOffset + bankLength;
            int dataOffset = entriesOffset + waves * entryLength;
            uint format = 1u << 2 | 22050u << 5 | 2u << 23 | 1u << 31; // PCM, mono, block align 2, 16-bit
            Write("Wave Bank.xwb", writer =>
            {
                writer.Write(Ascii("WBND"));
                writer.Write(46);
                writer.Write(44);
                // segments: bank data, entry metadata, seek tables, entry names, wave data
                foreach (int value in new[] { bankOffset, bankLength, entriesOffset, waves * entryLength, 0, 0, 0, 0, dataOffset, waves * bytesPerWave })
                    writer.Write(value);
                writer.Write(0); // flags
                writer.Write(waves);
                writer.Write(Ascii("Wave Bank", 64));
                writer.Write(entryLength);
                writer.Write(64);
                writer.Write(4);
                writer.Write(0);
                writer.Write(0L);
                for (int i = 0; i < waves; i++)
                {
                    writer.Write(0);
                    writer.Write(format);
                    writer.Write(i * bytesPerWave);
                    writer.Write(bytesPerWave);
                    writer.Write(0L);
                }
                writer.Write(new byte[waves * bytesPerWave]);
            });
        }

        /// <summary>
        /// A sound bank of simple cues, each playing the wave of its own index in "Wave Bank", in
        /// category Default.
        /// </summary>
        static void XactSoundBank(string[] cues)
        {
            byte[] names = Ascii(string.Join("\0", cues) + "\0");
            const int cuesOffset = 74 + 64;
            int namesOffset = cuesOffset + cues.Length * 5;
            int waveBanksOffset = namesOffset + names.Length;
            int soundsOffset = waveBanksOffset + 64;
            Write("Sound Bank.xsb", writer =>
            {
                XactHeader(writer, "SDBK", 43);
                // simple cues, no complex cues, all cues, one wave bank, sounds, the cue names' length
                foreach (ushort value in new ushort[] { (ushort)cues.Length, 0, 0, (ushort)cues.Length })
                    writer.Write(value);
                writer.Write((byte)1);
                foreach (ushort value in new ushort[] { (ushort)cues.Length, (ushort)names.Length, 0 })
                    writer.Write(value);
                foreach (int offset in new[] { cuesOffset, 0, namesOffset, 0, 0, 0, waveBanksOffset, 0, 0, soundsOffset })
                    writer.Write(offset);
                writer.Write(Ascii("Sound Bank", 64));
                for (int i = 0; i < cues.Length; i++)
                {
                    writer.Write((byte)0);
                    writer.Write(soundsOffset + i * 12);
                }
                writer.Write(names);
                writer.Write(Ascii("Wave Bank", 64));
                for (int i = 0; i < cues.Length; i++)
                {
                    writer.Write((byte)0); // a simple sound
                    writer.Write((ushort)1); // category Default
                    writer.Write((byte)0xB4); // 0 dB
                    writer.Write(new byte[5]); // pitch, priority, filter
                    writer.Write((ushort)i); // wave index
                    writer.Write((byte)0); // wave bank index
                }
            });
        }
    }
}

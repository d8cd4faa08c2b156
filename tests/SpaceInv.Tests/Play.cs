using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceInv.Tests
{
    /// <summary>
    /// Plays a real SpaceInvaider as Program does (Run, then Dispose), with its real content, on the
    /// one thread that owns MonoGame's window and device. The script runs at the end of the game's
    /// own Update: yield return n goes on at the first Update after n more frames are drawn (a drawn
    /// frame may follow several Updates when the game catches up). Keys go through SDL's event queue,
    /// which the game reads before each drawn frame's Updates, as a player's do.
    /// </summary>
    class Play : DrawableGameComponent
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
        static readonly BlockingCollection<Action> gameThread = new BlockingCollection<Action>();

        static Play()
        {
            new Thread(() => { foreach (Action work in gameThread.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
        }

        internal new readonly SpaceInvaider Game;
        internal double Now;
        readonly IEnumerator<int> script;
        readonly List<(int frame, Keys key)> releases = new List<(int, Keys)>();
        int frame, resume;
        ExceptionDispatchInfo failure;

        Play(SpaceInvaider game, Func<Play, IEnumerable<int>> script) : base(game)
        {
            Game = game;
            this.script = script(this).GetEnumerator();
        }

        internal static void Run(Func<Play, IEnumerable<int>> script)
        {
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                gameThread.Add(() =>
                {
                    try
                    {
                        Environment.CurrentDirectory = AppContext.BaseDirectory;
                        // Static state of one game a process, which a disposed game leaves behind:
                        // ObjectFactory's objects, and MonoGame's GL contexts to delete, whose display
                        // is closed.
                        ((IDictionary)typeof(ObjectFactory).GetField("textures", Members).GetValue(null)).Clear();
                        ((IDictionary)typeof(ObjectFactory).GetField("objects", Members).GetValue(null)).Clear();
                        ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", Members).GetValue(null)).Clear();
                        using (var game = new SpaceInvaider())
                        {
                            var play = new Play(game, script);
                            game.Components.Add(play);
                            game.Run();
                            failure = play.failure;
                            // The audio system lives as long as the process: the next game's sounds and
                            // the finalizers of this one's need it, so Dispose leaves it running.
                            MediaPlayer.Stop();
                            typeof(SoundEffect).GetField("_systemState", Members).SetValue(null, 0);
                        }
                    }
                    catch (Exception e)
                    {
                        failure = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }

        public override void Update(GameTime gameTime)
        {
            Now = gameTime.TotalGameTime.TotalMilliseconds;
            foreach (var release in releases.Where(r => r.frame <= frame).ToList())
            {
                Send(release.key, false);
                releases.Remove(release);
            }
            if (frame < resume || failure != null)
                return;
            try
            {
                if (script.MoveNext())
                    resume = frame + script.Current;
                else
                    Game.Exit();
            }
            catch (Exception e)
            {
                failure = ExceptionDispatchInfo.Capture(e);
                Game.Exit();
            }
        }

        public override void Draw(GameTime gameTime) => frame++;

        internal T Get<T>(string name) => (T)typeof(SpaceInvaider).GetField(name, Members).GetValue(Game);

        internal void Set(string name, object value) => typeof(SpaceInvaider).GetField(name, Members).SetValue(Game, value);

        internal object Call(string name, params object[] args) => typeof(SpaceInvaider).GetMethod(name, Members).Invoke(Game, args);

        internal string State => Get<object>("state").ToString();

        internal LinkedList<GameObject> List(string name) => Get<LinkedList<GameObject>>(name);

        /// <summary>The names of the cues that the game's audio engine is playing.</summary>
        internal IEnumerable<string> Cues =>
            ((List<Cue>)typeof(AudioEngine).GetField("ActiveCues", Members).GetValue(Get<AudioEngine>("audioEngine"))).Where(c => c.IsPlaying).Select(c => c.Name);

        internal static int Count(object explosionSystem) =>
            ((ICollection)typeof(ExplosionSystem).GetField("explosionsList", Members).GetValue(explosionSystem)).Count;

        /// <summary>
        /// Presses a key, releases it once the game has seen it down, and goes on once the game has
        /// seen it up.
        /// </summary>
        internal int Tap(Keys key)
        {
            Press(key);
            releases.Add((frame + 1, key));
            return 3;
        }

        internal void Press(Keys key) => Send(key, true);

        internal void Release(Keys key) => Send(key, false);

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(byte[] sdlEvent);

        /// <summary>An SDL_KeyboardEvent: type, timestamp, window, state, repeat, then the key symbol.</summary>
        static void Send(Keys key, bool down)
        {
            var sdlEvent = new byte[56];
            BitConverter.TryWriteBytes(sdlEvent.AsSpan(0), down ? 0x300 : 0x301);
            sdlEvent[12] = (byte)(down ? 1 : 0);
            BitConverter.TryWriteBytes(sdlEvent.AsSpan(20), SdlKeycode(key));
            Assert.Equal(1, SDL_PushEvent(sdlEvent));
        }

        static int SdlKeycode(Keys key)
        {
            if (key >= Keys.A && key <= Keys.Z)
                return (int)key + 32;
            if (key >= Keys.F1 && key <= Keys.F12)
                return 0x4000003A + (key - Keys.F1);
            switch (key)
            {
                case Keys.Left: return 0x40000050;
                case Keys.Right: return 0x4000004F;
                case Keys.Enter: return 13;
                default: return (int)key; // Space, Escape
            }
        }
    }
}

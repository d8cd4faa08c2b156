/*
 * Tests the rules behind the jobs and the content they rely on. HScore ordering, explosion
 * lifetime and hit-box collision are called directly; Collision runs on a SpaceInvaider made
 * without its constructor. The checks of Data.dat objects, bunker pixel hits and the waveTex
 * effect need a loaded device, so they run inside a live game through Play.Run scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SpaceInv.Tests
{
    /// <summary>The rules and the content that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void HighScoresSortWithTheHigherScoreFirst()
        {
            var table = new List<HScore> { new HScore { score = 200 }, new HScore { score = 500 }, new HScore { score = 300 } };
            // Sort uses HScore's own comparison, which puts the highest score first.
            table.Sort();
            Assert.Equal(new long[] { 500, 300, 200 }, table.Select(row => row.score));
        }

        [Fact]
        public void AnExplosionLeavesTheSystemOnceItsParticlesHaveExpired()
        {
            var system = new ExplosionSystem();
            var burst = new ExplosionData { nrParticals = 10, lifespanMin = 100, lifespanMax = 200, velocityMax = 2, angleMax = Math.PI };
            system.addExplosion(burst, At(0));
            // At 150 ms some particles, which live 100 to 200 ms, are still alive, so the
            // explosion stays.
            system.update(At(150));
            Assert.Equal(1, Play.Count(system));
            // The update that expires the last particle marks the explosion dead; the next drops it.
            system.update(At(201));
            system.update(At(217));
            Assert.Equal(0, Play.Count(system));
        }

        /// <summary>
        /// The game time is the given total time, with zero elapsed time.
        /// </summary>
        static GameTime At(double milliseconds) => new GameTime(TimeSpan.FromMilliseconds(milliseconds), TimeSpan.Zero);

        [Fact]
        public void HitBoxesCollideWhenTheyOverlapOrTouch()
        {
            // This creates a SpaceInvaider without running its constructor, so no window or
            // graphics device is made.
            var game = RuntimeHelpers.GetUninitializedObject(typeof(SpaceInvaider));
            var collision = typeof(SpaceInvaider).GetMethod("Collision", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            GameObject Box(float x, float y)
            {
                var go = new MultiFrameObject { position = new fVector2(x, y) };
                // The hit box starts 2 pixels into the frame and is 10 wide, so a box at x = 0
                // covers 2 to 12.
                go.addFrame(new Frame { hitBoundaryBox = new Rectangle(2, 2, 10, 10) });
                return go;
            }
            bool Collide(GameObject a, GameObject b) => (bool)collision.Invoke(game, new object[] { a, b });

            Assert.True(Collide(Box(0, 0), Box(5, 5)));
            // The boxes start at 2 and at 12, so the first one's right edge touches the second's
            // left edge, and touching counts as a collision.
            Assert.True(Collide(Box(0, 0), Box(10, 10)));
            // Starting at 12.5 leaves a gap of 0.5 pixels, so there is no collision.
            Assert.False(Collide(Box(0, 0), Box(10.5f, 0)));
            // The vertical spans are 22 to 32 and 11 to 21, a gap of 1 pixel.
            Assert.False(Collide(Box(0, 20), Box(0, 9)));
        }

        [Fact]
        public void DataDatGivesEveryObjectThatTheGameAsksFor()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return 1;
                var expected = new (string name, int frames, int points, double fps)[]
                {
                    ("Player", 3, 0, 0), ("PlayerShoot", 1, 0, 0), ("EnemyShoot", 1, 0, 0), ("Enemy01", 2, 30, 2),
                    ("Enemy02", 2, 20, 2), ("Enemy03", 2, 10, 2), ("MotherShip", 1, 250, 0), ("Bunker", 1, 0, 0),
                    ("Star01", 2, 0, 0), ("Star02", 2, 0, 0), ("EnemyExplosion", 4, 0, 16), ("BunkerExplosion", 4, 0, 16),
                };
                foreach (var (name, frames, points, fps) in expected)
                {
                    GameObject go = ObjectFactory.GetObject(name);
                    // The expected frame count is checked against both nrFrames and the number of
                    // frames actually loaded.
                    Assert.Equal((name, frames, frames, points), (name, go.nrFrames, go.frames.Count, go.Points));
                    // Objects that are not animated count as 0 frames per second.
                    Assert.Equal(fps, (go as AnimatedObject)?.fps ?? 0);
                    // Every frame must lie inside its texture, or cutting it out would read past
                    // the sheet.
                    Assert.All(go.frames, f => Assert.True(f.tex.Bounds.Contains(f.frameBoundaryBox), name));
                }
                Assert.Equal(64, ObjectFactory.GetObject("Player").frames[0].frameBoundaryBox.Width);
                // The bunker frame is the whole 96 by 48 bunker sheet.
                Assert.Equal(new Rectangle(0, 0, 96, 48), ObjectFactory.GetObject("Bunker").frames[0].frameBoundaryBox);
            }
        }

        [Fact]
        public void TheBunkerPixelTestFindsTheFirstSolidRowOnEachShotsSide()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                // A new game is started so that the bunkers exist.
                yield return play.Tap(Keys.N);
                GameObject bunker = play.List("Bunkers").First.Value;
                int Hit(string method, string shot, float x, float y)
                {
                    GameObject go = ObjectFactory.GetObject(shot);
                    go.position = new fVector2(bunker.position.Xposition + x, bunker.position.Yposition + y);
                    return (int)play.Call(method, 0, bunker, go);
                }
                // The row of the hit, counted in the bunker, plus 3.
                Assert.Equal(3, Hit("BunkerEnemyTexHit", "EnemyShoot", 40, -8));
                // A player shot 40 pixels down meets the bottom row, 47, and returns 47 + 3 = 50.
                Assert.Equal(50, Hit("BunkerPlayerTexHit", "PlayerShoot", 40, 40));
                // A shot 12 pixels left of the bunker meets no column, so the result is -1.
                Assert.Equal(-1, Hit("BunkerEnemyTexHit", "EnemyShoot", -12, 10));
                play.Call("UpdateBunkers", 0, 48, 3, true);
                // After UpdateBunkers changes the first bunker's image, a shot from 14 pixels
                // above finds no solid row.
                Assert.Equal(-1, Hit("BunkerEnemyTexHit", "EnemyShoot", 40, -14));
            }
        }

        [Fact]
        public void WaveTexMovesTheLogoWithTheGameTime()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return 1;
                GraphicsDevice device = play.Game.GraphicsDevice;
                var stripes = new Texture2D(device, 64, 64);
                // Since 64 is a multiple of 8, i % 8 is the column modulo 8, which gives vertical
                // stripes 4 pixels white and 4 pixels black.
                stripes.SetData(Enumerable.Range(0, 64 * 64).Select(i => i % 8 < 4 ? Color.White : Color.Black).ToArray());
                // This draws the stripes through waveLogo at the given gametime into a new render
                // target and reads every pixel back.
                Color[] Draw(float gametime)
                {
                    var image = new RenderTarget2D(device, 64, 64);
                    var spriteBatch = new SpriteBatch(device);
                    device.SetRenderTarget(image);
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    Effect wave = play.Get<Effect>("waveLogo");
                    wave.Parameters["gametime"].SetValue(gametime);
                    wave.CurrentTechnique.Passes[0].Apply();
                    spriteBatch.Draw(stripes, Vector2.Zero, Color.White);
                    spriteBatch.End();
                    device.SetRenderTarget(null);
                    var pixels = new Color[64 * 64];
                    image.GetData(pixels);
                    return pixels;
                }
                // Different times give different images, and the same time gives the same image,
                // so the output follows gametime alone.
                Assert.NotEqual(Draw(0), Draw(400));
                Assert.Equal(Draw(400), Draw(400));
            }
        }
    }
}

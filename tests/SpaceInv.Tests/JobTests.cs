/*
 * Each test starts a real game through Play.Run and drives it with an iterator script that runs at
 * the end of every game Update. Each yield return says how many drawn frames to wait before the
 * script goes on. The script reads and writes the game's private fields by name through Play's
 * Get, Set and List, and sends keys through Tap, Press and Release. A test passes only if the
 * script reaches its end without an assertion throwing. Play.Run rethrows any failure on the
 * test's own thread after the game has been disposed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace SpaceInv.Tests
{
    /// <summary>One test a job of shared/JOBS.md, played through the running game.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this delete runs before every test.
        /// </summary>
        public JobTests()
        {
            // With no saved table the game starts from its placeholder rows, which
            // HighScoreTableWithoutAFileHasTenPlaceholderRows expects. File.Delete does nothing
            // when the file is absent.
            File.Delete(Path.Combine(System.AppContext.BaseDirectory, "HighScore.txt"));
        }

        [Fact]
        public void StartOpensTheWindowAndShowsTheMenu()
        {
            // Run blocks until the game exits, either when the script ends or when it throws.
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                // Five drawn frames give LoadContent and the first menu draws time to run before
                // anything is read.
                yield return 5;
                var size = play.Game.GraphicsDevice.PresentationParameters;
                Assert.Equal((800, 600), (size.BackBufferWidth, size.BackBufferHeight));
                Assert.NotNull(play.Get<SoundBank>("soundBank"));
                Assert.NotNull(play.Get<Song>("gameSong"));
                Assert.NotNull(play.Get<Effect>("DBeffect"));
                Assert.Equal("Menu", play.State);
                Assert.Equal(100, play.Get<List<GameObject>>("Stars").Count);
                // The menu sprites list the mothership's 250 points first, then the three alien
                // kinds' points.
                Assert.Equal(new[] { 250, 10, 20, 30 }, play.List("mainMenuSprites").Select(s => s.Points));
                // DrawMenu drew the logo through waveTex at this frame's time.
                Assert.InRange(play.Get<Effect>("waveLogo").Parameters["gametime"].GetValueSingle(), play.Now - 100, play.Now);
            }
        }

        [Fact]
        public void MenuAndHighScoreScreenSwitchByTimeAndKeys()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return 2;
                // A MenuTime 9 s in the past is not yet long enough to leave the menu.
                play.Set("MenuTime", play.Now - 9000);
                yield return 1;
                Assert.Equal("Menu", play.State);
                // At 10.001 s in the past, the next Update switches to the high-score screen.
                play.Set("MenuTime", play.Now - 10001);
                yield return 1;
                Assert.Equal("HighScore", play.State);
                play.Set("HighScoreTime", play.Now - 10001);
                yield return 1;
                Assert.Equal("Menu", play.State);
                // Tap returns 3, so the script resumes only after the key has gone down and come
                // back up.
                yield return play.Tap(Keys.H);
                Assert.Equal("HighScore", play.State);
                yield return play.Tap(Keys.M);
                Assert.Equal("Menu", play.State);
                yield return play.Tap(Keys.N);
                Assert.Equal("Running", play.State);
            }
        }

        [Fact]
        public void HighScoreTableWithoutAFileHasTenPlaceholderRows()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.H);
                Assert.Equal("HighScore", play.State);
                var table = play.Get<List<HScore>>("HighScoreList");
                Assert.Equal(10, table.Count);
                // Each of the ten rows holds user "G-S", score 0 and level 1.
                Assert.All(table, row => Assert.Equal(("G-S", 0L, 1L), (row.User, row.score, row.Level)));
            }
        }

        [Fact]
        public void NewGameSetsUpTheRound()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.N);
                Assert.Equal("Running", play.State);
                var aliens = play.List("Enemies");
                // There are 33 aliens in three rows of 11, ordered 30-point, 20-point, then
                // 10-point.
                Assert.Equal(Enumerable.Repeat(30, 11).Concat(Enumerable.Repeat(20, 11)).Concat(Enumerable.Repeat(10, 11)), aliens.Select(a => a.Points));
                Assert.Equal(4, play.List("Bunkers").Count);
                Assert.Equal(536, play.Get<GameObject>("Player").position.Yposition);
                // The tuple compares the lives, level and score in one assertion.
                Assert.Equal((3, 1L, 0L), (play.Get<int>("hitsLeft"), play.Get<long>("level"), play.Get<long>("score")));
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // The playing song must be the game's own instance of gameSong, not just any song.
                Assert.Same(play.Get<Song>("gameSong"), MediaPlayer.Queue.ActiveSong);
            }
        }

        [Fact]
        public void PlayMovesTheCannonFiresAndMarchesTheAliens()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.N);
                var cannon = play.Get<GameObject>("Player");
                // Placing the cannon 6 pixels from the left edge lets two frames of Left reach the
                // edge and show that movement stops at 0.
                cannon.position.Xposition = 6;
                play.Press(Keys.Left);
                yield return 2;
                // Frame 2 is the cannon's frame while moving left.
                Assert.Equal((2, 0f), (cannon.frameIndex, cannon.position.Xposition));
                play.Release(Keys.Left);
                play.Press(Keys.Right);
                yield return 2;
                // Frame 1 is the cannon's frame while moving right.
                Assert.Equal(1, cannon.frameIndex);
                Assert.True(cannon.position.Xposition > 0);
                cannon.position.Xposition = 734;
                yield return 2;
                // The right edge stops the cannon at 736, which equals the 800-pixel screen width
                // minus the cannon's 64-pixel frame.
                Assert.Equal(736, cannon.position.Xposition);
                play.Release(Keys.Right);
                yield return 2;
                // After the key is released the cannon shows frame 0 again.
                Assert.Equal(0, cannon.frameIndex);
                cannon.position.Xposition = 0; // shots from here meet nothing for a while
                play.Press(Keys.Space);
                yield return 2;
                // Holding Space fires at once and plays the PlayerFire cue.
                Assert.Contains("PlayerFire", play.Cues);
                yield return 40;
                play.Release(Keys.Space);
                // Shots fly 6 pixels a frame of 1/60 s: shots 350 ms (21 frames) apart are 126 pixels apart.
                var shots = play.List("PShots").Select(s => s.position.Yposition).ToList();
                // At least two shots are needed so that the spacing check below compares
                // something.
                Assert.True(shots.Count > 1);
                // Skip(1).Zip pairs each shot with the one fired before it. Shots are listed in
                // firing order, so the later shot sits lower on screen and has the larger Y.
                Assert.All(shots.Skip(1).Zip(shots), pair => Assert.True(pair.First - pair.Second >= 126));

                var aliens = play.List("Enemies");
                float x = aliens.First.Value.position.Xposition, y = aliens.First.Value.position.Yposition;
                yield return 1;
                // A single frame is enough for the formation to move right.
                Assert.True(aliens.First.Value.position.Xposition > x);
                foreach (GameObject alien in aliens)
                    alien.position.Xposition += 750 - aliens.Last.Value.position.Xposition;
                yield return 2;
                Assert.True(play.Get<bool>("enemyDirection"));
                // On reaching the edge the formation turns around and drops 15 pixels.
                Assert.Equal(y + 15, aliens.First.Value.position.Yposition);

                // Alien fire does not come every frame, so the test waits up to 200 frames for the
                // cue.
                for (int i = 0; i < 200 && !play.Cues.Contains("AlienFire"); i++)
                    yield return 1;
                Assert.Contains("AlienFire", play.Cues);
                Assert.NotEmpty(play.List("EShots"));

                play.Set("MotherShipMoving", true);
                yield return 1;
                // Once MotherShipMoving is forced on, the mothership is right of -200 after one
                // frame.
                Assert.True(play.Get<GameObject>("MotherShip").position.Xposition > -200);
            }
        }

        [Fact]
        public void HitsScoreAliensAndTheMothershipAndCostTheCannon()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.N);
                // A speed of 0 freezes the formation so that the aimed column stays in place.
                play.Set("alienSpeed", 0f);
                play.Get<GameObject>("Player").position.Xposition = 187; // under the third column, between two bunkers
                yield return play.Tap(Keys.Space);
                // The test waits until the shot has either hit something or left the list.
                while (play.List("PShots").Count > 0)
                    yield return 1;
                Assert.Equal(32, play.List("Enemies").Count);
                // The first alien hit from below is worth 10 points, so exactly one bottom-row
                // alien fell.
                Assert.Equal(10, play.Get<long>("score"));
                Assert.NotEqual(0, Play.Count(play.Get<ExplosionSystem>("expSystem")));

                var mothership = play.Get<GameObject>("MotherShip");
                play.Set("MotherShipMoving", true);
                mothership.position = new fVector2(300, 35);
                // A shot planted at (320, 45) lies inside the mothership placed at (300, 35), so
                // the next frame scores 250: 10 + 250 = 260.
                Shoot(play, "PShots", "PlayerShoot", 320, 45);
                yield return 1;
                Assert.Equal(260, play.Get<long>("score"));

                var cannon = play.Get<GameObject>("Player");
                // Clearing the list removes the aliens' own shots, so only the planted shot can
                // cost a life.
                play.List("EShots").Clear();
                Shoot(play, "EShots", "EnemyShoot", cannon.position.Xposition + 24, cannon.position.Yposition);
                yield return 1;
                // One hit takes the lives from 3 to 2.
                Assert.Equal(2, play.Get<int>("hitsLeft"));
                // With no lives left, the next hit ends the game.
                play.Set("hitsLeft", 0);
                Shoot(play, "EShots", "EnemyShoot", cannon.position.Xposition + 24, cannon.position.Yposition);
                yield return 2;
                Assert.Equal("GameOver", play.State);
            }
        }

        /// <summary>
        /// This makes a fresh object from the factory by name, places it and appends it to the
        /// named game list. The game's next Update moves it and tests it for collisions like any
        /// other shot.
        /// </summary>
        static void Shoot(Play play, string list, string shot, float x, float y)
        {
            GameObject go = ObjectFactory.GetObject(shot);
            go.position = new fVector2(x, y);
            play.List(list).AddLast(go);
        }

        [Fact]
        public void ShotsCarveHolesIntoBunkersThatLaterShotsPassThrough()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.N);
                play.Set("alienSpeed", 0f);
                // The first render target is the bunker image that the first bunker's hits are
                // carved into.
                RenderTarget2D image = play.Get<RenderTarget2D[]>("BunkerB")[0];
                // Before the shot, the pixel at column 48, row 47 is fully opaque.
                Assert.Equal(255, Alpha(image, 48, 47));
                // The shot's hit box is 4 pixels wide from x + 30, so it meets the bunker's columns 46 to 49.
                play.Get<GameObject>("Player").position.Xposition = play.List("Bunkers").First.Value.position.Xposition + 16;
                yield return play.Tap(Keys.Space);
                // The shot is already gone within the tap's three frames, because the bunker
                // stopped it.
                Assert.Empty(play.List("PShots"));
                Assert.Contains("BunkerHit", play.Cues);
                Assert.NotEqual(0, Play.Count(play.Get<ExplosionSystem>("expSystem")));
                // The hit clears the pixel where the shot met the bunker. The pixel two rows above
                // and the one 14 columns to the side stay solid.
                Assert.Equal(0, Alpha(image, 48, 47));
                Assert.Equal(255, Alpha(image, 48, 45));
                Assert.Equal(255, Alpha(image, 34, 47));

                // Twenty-five frames is more than the 21 frames between shots, so the next tap can
                // fire.
                yield return 25;
                yield return play.Tap(Keys.Space);
                Assert.Empty(play.List("PShots"));
                // The second shot passes through the first hole and carves the row above it, while
                // row 40 is still solid.
                Assert.Equal(0, Alpha(image, 48, 45));
                Assert.Equal(255, Alpha(image, 48, 40));
            }
        }

        /// <summary>
        /// This reads the alpha value of one pixel from mip level 0 of the render target.
        /// </summary>
        static byte Alpha(RenderTarget2D image, int x, int y)
        {
            var pixel = new Microsoft.Xna.Framework.Color[1];
            image.GetData(0, new Microsoft.Xna.Framework.Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0].A;
        }

        [Fact]
        public void ClearingTheAliensStartsAFasterLevelAndRaisesTheScore()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.N);
                play.Set("score", 1000L);
                var aliens = play.List("Enemies");
                // Only the first alien, from the 30-point top row, is left.
                while (aliens.Count > 1)
                    aliens.RemoveLast();
                // The shot is placed inside the last alien, so the next frame clears the
                // formation.
                Shoot(play, "PShots", "PlayerShoot", aliens.First.Value.position.Xposition + 16, aliens.First.Value.position.Yposition + 10);
                yield return 2;
                Assert.Equal("Running", play.State);
                // The new level is 2 and the alien speed is 1.25. The score of 1184 is 1000 plus
                // 184, of which the top-row alien gives 30.
                Assert.Equal((2L, 1.25f, 1184L), (play.Get<long>("level"), play.Get<float>("alienSpeed"), play.Get<long>("score")));
                // The next level starts with a full formation of 33 aliens.
                Assert.Equal(33, play.List("Enemies").Count);
            }
        }

        [Fact]
        public void PauseVolumeAndMute()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.N);
                yield return play.Tap(Keys.P);
                Assert.Equal("Paused", play.State);
                GameObject alien = play.List("Enemies").First.Value;
                float x = alien.position.Xposition;
                yield return 5;
                // While paused, five frames pass without the aliens moving.
                Assert.Equal(x, alien.position.Xposition);
                yield return play.Tap(Keys.P);
                Assert.Equal("Running", play.State);
                // After resuming, the aliens move again.
                Assert.NotEqual(x, alien.position.Xposition);

                play.Press(Keys.F1);
                yield return 5;
                play.Release(Keys.F1);
                yield return 2;
                float lowered = MediaPlayer.Volume;
                // Holding F1 for five frames brings the music volume below 0.11.
                Assert.True(lowered < 0.11f);
                play.Press(Keys.F2);
                yield return 5;
                play.Release(Keys.F2);
                yield return 2;
                // Holding F2 for the same time raises the volume by more than 0.04.
                Assert.True(MediaPlayer.Volume > lowered + 0.04f);
                yield return play.Tap(Keys.M);
                Assert.Equal(0, MediaPlayer.Volume);
                yield return play.Tap(Keys.M);
                // Unmuting restores the stored music volume, not a fixed level.
                Assert.Equal(play.Get<float>("MusicVolumen"), MediaPlayer.Volume);
            }
        }

        [Fact]
        public void GameOverTakesANameForAHighScoreAndGoesToTheMenu()
        {
            Play.Run(Script);
            IEnumerable<int> Script(Play play)
            {
                yield return play.Tap(Keys.N);
                play.Set("score", 500L);
                play.Set("MenuTime", play.Now - 20000); // the menu was left 20 s ago
                // Q ends the running game and opens the game-over screen.
                yield return play.Tap(Keys.Q);
                Assert.Equal("GameOver", play.State);
                Assert.Same(play.Get<Song>("highScoreSong"), MediaPlayer.Queue.ActiveSong);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // Q itself, released on the game-over screen, is the first letter.
                yield return play.Tap(Keys.B);
                yield return play.Tap(Keys.Space);
                Assert.Equal(0, play.Get<int>("playerNameIndex"));
                yield return play.Tap(Keys.Left);
                yield return play.Tap(Keys.C);
                // After Space and Left, C is taken as the third letter. The name is read back from
                // its ASCII bytes.
                Assert.Equal("QBC", System.Text.Encoding.ASCII.GetString(play.Get<byte[]>("playerName")));
                yield return play.Tap(Keys.Enter);
                var table = play.Get<List<HScore>>("HighScoreList");
                Assert.Equal(10, table.Count);
                // A score of 500 beats all the placeholder rows, so it goes to the top and the
                // table stays at ten rows.
                Assert.Equal(("QBC", 500L, 1L), (table[0].User, table[0].score, table[0].Level));
                yield return 5;
                // Five frames after Enter, the game is back in the menu.
                Assert.Equal("Menu", play.State);

                yield return play.Tap(Keys.N);
                yield return play.Tap(Keys.Q);
                // With a score of 0, the second Q leads back to the menu within the tap, and the
                // table still has ten rows.
                Assert.Equal("Menu", play.State);
                Assert.Equal(10, table.Count);
            }
        }

        [Fact]
        public void EscapeSavesTheTableThatTheNextStartShows()
        {
            string file = Path.Combine(System.AppContext.BaseDirectory, "HighScore.txt");
            Play.Run(Save);
            // Each saved line holds the user, score and level separated by "|".
            Assert.Equal("ZZZ|900|4", File.ReadLines(file).First());
            Assert.Equal(10, File.ReadLines(file).Count());
            // No .tmp file is left beside the saved table.
            Assert.False(File.Exists(Path.ChangeExtension(file, "tmp")));
            // A second game starts from the same folder, so it loads the file that the first game
            // wrote.
            Play.Run(Load);

            IEnumerable<int> Save(Play play)
            {
                yield return 2;
                play.Get<List<HScore>>("HighScoreList")[0] = new HScore { User = "ZZZ", score = 900, Level = 4 };
                yield return play.Tap(Keys.Escape);
                // Escape closes the game, so this line runs only if the game kept updating after
                // the tap.
                Assert.Fail("the window is still open");
            }
            IEnumerable<int> Load(Play play)
            {
                yield return 2;
                HScore top = play.Get<List<HScore>>("HighScoreList")[0];
                Assert.Equal(("ZZZ", 900L, 4L), (top.User, top.score, top.Level));
            }
        }
    }
}

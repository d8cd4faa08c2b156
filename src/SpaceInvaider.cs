using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace SpaceInv
{
    public class SpaceInvaider : Game
    {
        enum GameStates { ExitGame, Menu, StartNewGame, Running, Paused, GameOver, HighScore, NextLevel }
        enum ExplosionType { Small, Medium, Large, Bunker }

        private static Random rnd = new Random();

        GameStates state = GameStates.Menu;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        GameObject Player;
        GameObject MotherShip;
        bool MotherShipMoving = false;
        bool PlayerDead = false;
        double shotinterval = 350;
        double lastshot = double.MinValue;
        bool Firstrun = true;
        KeyboardState oldKeyState, keyState;

        List<HScore> HighScoreList = new List<HScore>();
        double HighScoreTime = 0;
        double HighScoreInterval = 10000;

        double MenuTime = 0;
        double MenuInterval = 10000;
        float alienSpeed = 1;
        float alienAcc = 0.25f;
        bool enemyDirection = false;

        LinkedList<GameObject> Enemies = new LinkedList<GameObject>();
        LinkedList<GameObject> PShots = new LinkedList<GameObject>();
        LinkedList<GameObject> EShots = new LinkedList<GameObject>();
        LinkedList<GameObject> Explosions = new LinkedList<GameObject>();
        LinkedList<GameObject> Bunkers = new LinkedList<GameObject>();
        LinkedList<GameObject> mainMenuSprites = new LinkedList<GameObject>();

        Effect DBeffect;
        Effect waveLogo;

        RenderTarget2D[] BunkerA = new RenderTarget2D[4];
        RenderTarget2D[] BunkerB = new RenderTarget2D[4];

        List<GameObject> Stars = new List<GameObject>();
        List<float> StarSpeeds = new List<float>();

        private long score = 0;
        private long level = 1;
        private int hitsLeft = 5;
        private double playerNameLastUpdate = double.MinValue;

        AudioEngine audioEngine;
        WaveBank wavebank;
        SoundBank soundBank;

        byte[] playerName = new byte[3];
        int playerNameIndex = 0;

        ExplosionSystem expSystem = new ExplosionSystem();
        ExplosionData EnemyShotVSBUnkerExpData;
        ExplosionData PlayerShotVSBUnkerExpData;
        ExplosionData PlayerShotVSMotherExpData;
        ExplosionData EnemyShotVSPlayerData;
        ExplosionData PlayerShotVSEnemyExpData;

        BitmapFont bmFont = new BitmapFont();
        Texture2D GSpaceLogoTex;

        Song gameSong;
        Song highScoreSong;
        bool MuteMusic = false;
        float MusicVolumen = 0.15f;

        Texture2D earthTex;
        string navigationString = "Press H for Highscore : Press M for Main Menu : Press N for New game : PRESS ESC TO QUIT".ToUpper();

        public SpaceInvaider()
        {

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;

            Content.RootDirectory = "Content";
        }
        protected override void Initialize()
        {
            audioEngine = new AudioEngine("Content\\MySounds.xgs");
            wavebank = new WaveBank(audioEngine, "Content\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Sound Bank.xsb");
            playerName[0] = playerName[1] = playerName[2] = (byte)'A';
            oldKeyState = Keyboard.GetState();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            ObjectFactory.loadObjects(GraphicsDevice, Content);
            LoadHighScoreList();


            DBeffect = Content.Load<Effect>("BDestroyer");
            waveLogo = Content.Load<Effect>("waveTex");

            for (int i = 0; i < 4; i++)
            {
                BunkerA[i] = new RenderTarget2D(GraphicsDevice, 96, 48);
                BunkerB[i] = new RenderTarget2D(GraphicsDevice, 96, 48);
            }

            EnemyShotVSBUnkerExpData = new ExplosionData();
            EnemyShotVSBUnkerExpData.lifespanMin = 25;
            EnemyShotVSBUnkerExpData.lifespanMax = 350;
            EnemyShotVSBUnkerExpData.angleMin = -1.9707963267948965;
            EnemyShotVSBUnkerExpData.angleMax = -1.1707963267948966;
            EnemyShotVSBUnkerExpData.scaleMin = 0.05f;
            EnemyShotVSBUnkerExpData.scaleMax = 0.4f;
            EnemyShotVSBUnkerExpData.velocityMin = 1;
            EnemyShotVSBUnkerExpData.velocityMax = 5;
            EnemyShotVSBUnkerExpData.position = new Vector2(400, 300);
            EnemyShotVSBUnkerExpData.nrParticals = 55;
            EnemyShotVSBUnkerExpData.spritesheet = Content.Load<Texture2D>("ExplosionsSheet");
            EnemyShotVSBUnkerExpData.boundingbox = new Rectangle(256, 576, 64, 64);
            EnemyShotVSBUnkerExpData.color = Color.White;

            PlayerShotVSBUnkerExpData = new ExplosionData();
            PlayerShotVSBUnkerExpData.lifespanMin = 25;
            PlayerShotVSBUnkerExpData.lifespanMax = 350;
            PlayerShotVSBUnkerExpData.angleMin = 1.1707963267948966;
            PlayerShotVSBUnkerExpData.angleMax = 1.9707963267948965;
            PlayerShotVSBUnkerExpData.scaleMin = 0.05f;
            PlayerShotVSBUnkerExpData.scaleMax = 0.4f;
            PlayerShotVSBUnkerExpData.velocityMin = 1;
            PlayerShotVSBUnkerExpData.velocityMax = 5;
            PlayerShotVSBUnkerExpData.position = new Vector2(400, 300);
            PlayerShotVSBUnkerExpData.nrParticals = 55;
            PlayerShotVSBUnkerExpData.spritesheet = Content.Load<Texture2D>("ExplosionsSheet");
            PlayerShotVSBUnkerExpData.boundingbox = new Rectangle(256, 576, 64, 64);
            PlayerShotVSBUnkerExpData.color = Color.White;

            PlayerShotVSMotherExpData = new ExplosionData();
            PlayerShotVSMotherExpData.lifespanMin = 500;
            PlayerShotVSMotherExpData.lifespanMax = 1500;
            PlayerShotVSMotherExpData.angleMin = 0;
            PlayerShotVSMotherExpData.angleMax = Math.PI * 2;
            PlayerShotVSMotherExpData.scaleMin = 0.05f;
            PlayerShotVSMotherExpData.scaleMax = 0.4f;
            PlayerShotVSMotherExpData.velocityMin = 1;
            PlayerShotVSMotherExpData.velocityMax = 4;
            PlayerShotVSMotherExpData.position = new Vector2(400, 300);
            PlayerShotVSMotherExpData.nrParticals = 250;
            PlayerShotVSMotherExpData.spritesheet = Content.Load<Texture2D>("ExplosionsSheet");
            PlayerShotVSMotherExpData.boundingbox = new Rectangle(256, 576, 64, 64);
            PlayerShotVSMotherExpData.color = Color.Blue;

            EnemyShotVSPlayerData = new ExplosionData();
            EnemyShotVSPlayerData.lifespanMin = 500;
            EnemyShotVSPlayerData.lifespanMax = 1500;
            EnemyShotVSPlayerData.angleMin = 0;
            EnemyShotVSPlayerData.angleMax = Math.PI * 2;
            EnemyShotVSPlayerData.scaleMin = 0.05f;
            EnemyShotVSPlayerData.scaleMax = 0.2f;
            EnemyShotVSPlayerData.velocityMin = 0;
            EnemyShotVSPlayerData.velocityMax = 2;
            EnemyShotVSPlayerData.position = new Vector2(400, 300);
            EnemyShotVSPlayerData.nrParticals = 50;
            EnemyShotVSPlayerData.spritesheet = Content.Load<Texture2D>("ExplosionsSheet");
            EnemyShotVSPlayerData.boundingbox = new Rectangle(256, 576, 64, 64);
            EnemyShotVSPlayerData.color = Color.Red;

            PlayerShotVSEnemyExpData = new ExplosionData();
            PlayerShotVSEnemyExpData.lifespanMin = 50;
            PlayerShotVSEnemyExpData.lifespanMax = 500;
            PlayerShotVSEnemyExpData.angleMin = 0;
            PlayerShotVSEnemyExpData.angleMax = Math.PI * 2;
            PlayerShotVSEnemyExpData.scaleMin = 0.1f;
            PlayerShotVSEnemyExpData.scaleMax = 0.4f;
            PlayerShotVSEnemyExpData.velocityMin = 0.1;
            PlayerShotVSEnemyExpData.velocityMax = 2;
            PlayerShotVSEnemyExpData.position = new Vector2(400, 300);
            PlayerShotVSEnemyExpData.nrParticals = 100;
            PlayerShotVSEnemyExpData.spritesheet = Content.Load<Texture2D>("ExplosionsSheet");
            PlayerShotVSEnemyExpData.boundingbox = new Rectangle(82, 851, 30, 30);
            PlayerShotVSEnemyExpData.color = Color.PaleTurquoise;

            bmFont.tex = Content.Load<Texture2D>("BitmapFont");
            GSpaceLogoTex = Content.Load<Texture2D>("G-Space-Logo");

            earthTex = Content.Load<Texture2D>("Earth");

            gameSong = Content.Load<Song>("Space Fighter Loop");
            highScoreSong = Content.Load<Song>("DST-FlyingAces");

            GameObject go = ObjectFactory.GetObject("Enemy01");
            go.position = new fVector2(140, 360);
            mainMenuSprites.AddFirst(go);
            go = ObjectFactory.GetObject("Enemy02");
            go.position = new fVector2(140, 408);
            mainMenuSprites.AddFirst(go);
            go = ObjectFactory.GetObject("Enemy03");
            go.position = new fVector2(140, 440);
            mainMenuSprites.AddFirst(go);
            go = ObjectFactory.GetObject("MotherShip");
            go.position = new fVector2(132, 496);
            mainMenuSprites.AddFirst(go);
        }
        /// <summary>
        /// Copies each bunker sprite into its BunkerB render target, which from then on is the
        /// bunker that is drawn and damaged. Bunkers must already hold four entries.
        /// </summary>
        void LoadBunkers()
        {
            for (int i = 0; i < 4; i++)
            {
                GraphicsDevice.SetRenderTarget(BunkerB[i]);
                GraphicsDevice.Clear(Color.Transparent);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                spriteBatch.Draw(Bunkers.ElementAt(i).frames[0].tex, Vector2.Zero, Bunkers.ElementAt(i).frames[0].frameBoundaryBox,Color.White);
                spriteBatch.End();

                GraphicsDevice.SetRenderTarget(null);
            }
        }
        /// <summary>
        /// Reads "name|score|level" lines. A malformed line throws. With no file, ten placeholder
        /// entries are made so the table always has a last entry to compare against.
        /// </summary>
        void LoadHighScoreList()
        {
            if (File.Exists("HighScore.txt"))
            {
                using StreamReader sr = new StreamReader("HighScore.txt");
                HighScoreList.Clear();
                while (!sr.EndOfStream)
                {
                    HScore hs = new HScore();
                    string line = sr.ReadLine();
                    hs.User = line.Split('|')[0];
                    hs.score = Convert.ToInt32(line.Split('|')[1]);
                    hs.Level = Convert.ToInt32(line.Split('|')[2]);
                    HighScoreList.Add(hs);

                }
                sr.Close();
            }
            else
            {

                for (int i = 0; i < 10; i++)
                {
                    HScore hs = new HScore();
                    hs.User = "G-S";
                    hs.score = 0;
                    hs.Level = 1;
                    HighScoreList.Add(hs);
                }
            }
        }

        protected override void UnloadContent()
        {
        }
        protected override void Update(GameTime gameTime)
        {
            // The menu timer starts on the first Update instead of at 0, so that time spent
            // loading does not switch screens at once.
            if (Firstrun)
            {
                MenuTime = gameTime.TotalGameTime.TotalMilliseconds;
                Firstrun = false;
            }
            switch (state)
            {
                case GameStates.Menu:
                    UpdateMenu(gameTime);
                    break;
                case GameStates.StartNewGame:
                    StartNewGame(gameTime);
                    break;
                case GameStates.Running:
                case GameStates.Paused:
                    UpdateGame(gameTime);
                    break;
                case GameStates.HighScore:
                    UpdateHighScore(gameTime);
                    break;
                case GameStates.GameOver:
                    UpdateGameOver(gameTime);
                    break;
                case GameStates.ExitGame:
                    ExitGame(gameTime);
                    break;
                case GameStates.NextLevel:
                    NextLevel(gameTime);
                    break;
            }

            audioEngine.Update();
            base.Update(gameTime);
        }
        /// <summary>
        /// Builds the next level over one Update: speed and level go up, the 3x11 formation is
        /// rebuilt, and the score is multiplied. Bunkers and their damage carry over from the
        /// previous level.
        /// </summary>
        private void NextLevel(GameTime gameTime)
        {
            alienSpeed += alienAcc;
            level++;
            Enemies.Clear();
            PShots.Clear();
            EShots.Clear();
            Explosions.Clear();
            expSystem.Clear();
            for (int j = 0; j < 11; j++)
            {
                GameObject go = ObjectFactory.GetObject("Enemy01");
                go.position = new fVector2(75 + j * 60, 96);
                go.frameIndex = rnd.Next(go.NumberOfFrames);
                Enemies.AddLast(go);
            }
            for (int j = 0; j < 11; j++)
            {
                GameObject go = ObjectFactory.GetObject("Enemy02");
                go.position = new fVector2(75 + j * 60, 168);
                go.frameIndex = rnd.Next(go.NumberOfFrames);
                Enemies.AddLast(go);
            }
            for (int j = 0; j < 11; j++)
            {
                GameObject go = ObjectFactory.GetObject("Enemy03");
                go.position = new fVector2(75 + j * 60, 224);
                go.frameIndex = rnd.Next(go.NumberOfFrames);
                Enemies.AddLast(go);
            }
            MotherShipMoving = false;
            MotherShip.position = new fVector2(-200, 35);
            // The level bonus multiplies the score by 1.15 and truncates. For example 1000 becomes
            // 1150, and 15 becomes 17.
            score = (int)(score * 1.15);
            state = GameStates.Running;
        }
        private void UpdateHighScore(GameTime gameTime)
        {
            // After 10 seconds on the high-score screen, the game goes back to the menu. The two
            // screens alternate on these timers.
            if (HighScoreTime + HighScoreInterval < gameTime.TotalGameTime.TotalMilliseconds)
            {
                HighScoreTime = gameTime.TotalGameTime.TotalMilliseconds;
                MenuTime = HighScoreTime;
                state = GameStates.Menu;
            }
            keyState = Keyboard.GetState();
            if (keyState.IsKeyDown(Keys.N))
            {
                state = GameStates.StartNewGame;
            }
            if (keyState.IsKeyDown(Keys.M))
            {
                MenuTime = gameTime.TotalGameTime.TotalMilliseconds;
                state = GameStates.Menu;
            }
            if (keyState.IsKeyDown(Keys.Escape))
            {
                state = GameStates.ExitGame;
            }
        }
        private void UpdateMenu(GameTime gameTime)
        {
            if (MenuTime + MenuInterval < gameTime.TotalGameTime.TotalMilliseconds)
            {
                MenuTime = gameTime.TotalGameTime.TotalMilliseconds;
                HighScoreTime = MenuTime;
                state = GameStates.HighScore;
            }
            keyState = Keyboard.GetState();
            if (keyState.IsKeyDown(Keys.N))
            {
                state = GameStates.StartNewGame;
            }
            if (keyState.IsKeyDown(Keys.H))
            {
                HighScoreTime = gameTime.TotalGameTime.TotalMilliseconds;
                state = GameStates.HighScore;
            }
            if (keyState.IsKeyDown(Keys.Escape))
            {
                state = GameStates.ExitGame;
            }
            // Stars are made lazily the first time the menu runs, and StartNewGame makes them
            // again.
            if (Stars.Count == 0)
            {
                for (int i = 0; i < 100; i++)
                {
                    GameObject go;
                    if (rnd.NextDouble() > 0.5)
                    {
                        go = ObjectFactory.GetObject("Star01");
                    }
                    else
                    {
                        go = ObjectFactory.GetObject("Star02");
                    }
                    go.frameIndex = rnd.Next(go.nrFrames);
                    go.position = new fVector2((float)rnd.NextDouble() * 800, (float)rnd.NextDouble() * 600);
                    Stars.Add(go);
                    StarSpeeds.Add((float)(rnd.NextDouble() * 0.5 + 0.03f));
                }
            }
            UpdateStars(gameTime);
        }
        /// <summary>
        /// Entry of a high-score name. A key counts when every key has been released, and the first
        /// key of the previous frame's set is taken.
        /// </summary>
        private void UpdateGameOver(GameTime gameTime)
        {
            oldKeyState = keyState;
            // The menu's timer starts when this screen goes to the menu, as it does from the high scores.
            MenuTime = gameTime.TotalGameTime.TotalMilliseconds;
            // This assumes HighScoreList is sorted in descending order, so its last entry is the
            // lowest score. Only a score above it gets to enter a name.
            if (score > HighScoreList.Last().score)
            {
                if (MediaPlayer.State == MediaState.Stopped)
                {
                    MediaPlayer.Play(highScoreSong);
                }
                keyState = Keyboard.GetState();
                Keys[] pressedKeys = keyState.GetPressedKeys();
                if (pressedKeys.Length == 0 && oldKeyState.GetPressedKeys().Length != 0)
                {

                    // Letter keys in the Keys enum share their values with the capital ASCII
                    // letters, so the cast gives the letter directly.
                    char letter = (char)oldKeyState.GetPressedKeys().ElementAt(0);
                    // 0xFF marks that the key gave no character, so only cursor movement applies.
                    byte[] bytes = new byte[] { 0xFF };
                    if (char.IsLetter(letter))
                    {
                        UTF8Encoding encoding = new UTF8Encoding();
                        bytes = encoding.GetBytes(oldKeyState.GetPressedKeys().ElementAt(0).ToString());
                    }
                    if (char.IsWhiteSpace(letter))
                    {
                        bytes = new byte[] { 0x20 };
                    }
                    if (oldKeyState.GetPressedKeys().ElementAt(0) == Keys.Left)
                    {
                        playerNameIndex--;
                    }
                    if (oldKeyState.GetPressedKeys().ElementAt(0) == Keys.Right)
                    {
                        playerNameIndex++;
                    }
                    if (bytes[0] != 0xFF)
                    {
                        // The cursor advances after each typed character and wraps from 3 back to
                        // 0, so the name is always exactly three bytes.
                        playerName[playerNameIndex++] = bytes[0];
                    }
                    if (playerNameIndex >= 3)
                    {
                        playerNameIndex = 0;
                    }
                    if (playerNameIndex < 0)
                    {
                        playerNameIndex = 2;
                    }
                }
                if (keyState.IsKeyDown(Keys.Enter))
                {
                    HScore hs = new HScore();
                    hs.score = score;
                    hs.User = Encoding.ASCII.GetString(playerName);
                    hs.Level = level;
                    HighScoreList.Add(hs);
                    // HScore must define an ordering that places higher scores first, for the trim
                    // below and the Last() check above to work.
                    HighScoreList.Sort();
                    if (HighScoreList.Count > 10)
                    {
                        HighScoreList.RemoveAt(HighScoreList.Count - 1);
                    }
                    MediaPlayer.Stop();
                    state = GameStates.Menu;
                }

            }
            else
            {
                state = GameStates.Menu;
            }


        }
        /// <summary>
        /// Writes the table to a temporary file first and only then replaces HighScore.txt, so a
        /// failed write leaves the old file in place.
        /// </summary>
        private void ExitGame(GameTime gameTime)
        {
            StreamWriter sw = new StreamWriter("HighScore.tmp", false);
            foreach (var hs in HighScoreList)
            {
                sw.WriteLine(hs.User + "|" + hs.score + "|" + hs.Level);
            }
            sw.Close();
            if (File.Exists("HighScore.txt"))
            {
                File.Delete("HighScore.txt");
            }
            File.Move("HighScore.tmp", "HighScore.txt");
            this.Exit();
        }
        /// <summary>
        /// Runs both the Running and Paused states. Pause is toggled on P release, so holding P
        /// flips it only once.
        /// </summary>
        private void UpdateGame(GameTime gameTime)
        {
            oldKeyState = keyState;
            keyState = Keyboard.GetState();
            if (keyState.IsKeyUp(Keys.P) && oldKeyState.IsKeyDown(Keys.P))
            {
                if (state == GameStates.Paused)
                {
                    state = GameStates.Running;
                }
                else
                {
                    state = GameStates.Paused;
                }
            }

            // While paused, nothing below runs, including music volume, the mute toggle and star
            // movement.
            if (state == GameStates.Paused)
            {
                return;
            }
            if (keyState.IsKeyDown(Keys.F1))
            {
                MusicVolumen -= 0.01f;
                if (MusicVolumen < 0) MusicVolumen = 0;
                MediaPlayer.Volume = MusicVolumen;
            }
            if (keyState.IsKeyDown(Keys.F2))
            {
                MusicVolumen += 0.01f;
                if (MusicVolumen > 1) MusicVolumen = 1;
                MediaPlayer.Volume = MusicVolumen;

            }
            if (keyState.IsKeyUp(Keys.M) && oldKeyState.IsKeyDown(Keys.M))
            {
                if (MuteMusic)
                {
                    MuteMusic = false;
                    MediaPlayer.Volume = MusicVolumen;
                }
                else
                {
                    MuteMusic = true;
                    MediaPlayer.Volume = 0;
                }
            }



            // The round goes on while the player is alive and hitsLeft has not gone below 0.
            // Otherwise every list is emptied and the game moves to GameOver.
            if (!PlayerDead && hitsLeft >= 0)
            {
                if (MediaPlayer.State == MediaState.Stopped)
                {
                    MediaPlayer.Play(gameSong);
                }
                bool PlayerMoved = false;
                RemoveFinishedExplosions(gameTime);
                fVector2 curPlayerPos = Player.position;
                if (keyState.IsKeyDown(Keys.Q))
                {
                    state = GameStates.GameOver;
                    MediaPlayer.Stop();
                }
                if (keyState.IsKeyDown(Keys.Left))
                {
                    Player.frameIndex = 2;
                    PlayerMoved = true;
                    curPlayerPos.Xposition -= 4;
                    if (curPlayerPos.Xposition < 0)
                    {
                        curPlayerPos.Xposition = 0;
                    }
                }
                if (keyState.IsKeyDown(Keys.Right))
                {
                    Player.frameIndex = 1;
                    PlayerMoved = true;
                    curPlayerPos.Xposition += 4;
                    // The cannon is kept inside the window, assuming a 64-pixel-wide sprite.
                    if (curPlayerPos.Xposition > (graphics.PreferredBackBufferWidth - 64))
                    {
                        curPlayerPos.Xposition = graphics.PreferredBackBufferWidth - 64;
                    }
                }
                if (keyState.IsKeyDown(Keys.Space))
                {
                    if (lastshot + shotinterval < gameTime.TotalGameTime.TotalMilliseconds)
                    {
                        lastshot = gameTime.TotalGameTime.TotalMilliseconds;
                        GameObject go = ObjectFactory.GetObject("PlayerShoot");
                        fVector2 fv = new fVector2(curPlayerPos);
                        // The shot starts 24 pixels right of and 16 above the cannon's top-left
                        // corner.
                        fv.Xposition += (1.5f * 16);
                        fv.Yposition -= 16;
                        go.position = fv;
                        PShots.AddLast(go);

                        soundBank.PlayCue("PlayerFire");
                    }

                }
                // Shots are walked by node so they can be removed while iterating, which a foreach
                // over the LinkedList would not allow.
                LinkedListNode<GameObject> curNode = PShots.First;
                while (curNode != null)
                {

                    curNode.Value.position.Yposition -= 6;

                    if (curNode.Value.position.Yposition <= 0)
                    {
                        LinkedListNode<GameObject> tempNode = curNode.Next;
                        PShots.Remove(curNode);
                        curNode = tempNode;
                    }
                    else
                    {
                        curNode = curNode.Next;
                    }



                }
                // All aliens move first, then the bounds are checked. A formation that crosses an
                // edge is turned back on the next frame.
                foreach (GameObject go in Enemies)
                {
                    if (!enemyDirection)
                    {
                        go.position.Xposition += 1 * alienSpeed;
                    }
                    else
                    {
                        go.position.Xposition += -1 * alienSpeed;
                    }
                }
                bool changeDirection = false;
                bool hitBlock = false;

                foreach (GameObject go in Enemies)
                {
                    // The loop stops at the first alien past a side edge, so the floor check below
                    // is skipped for the aliens after it in that frame.
                    if (go.position.Xposition > 750)
                    {
                        enemyDirection = true;
                        changeDirection = true;
                        break;

                    }
                    if (go.position.Xposition < 5)
                    {
                        enemyDirection = false;
                        changeDirection = true;
                        break;
                    }
                    // An alien reaching the row just above 450 costs a hit and pushes the whole
                    // formation 226 pixels back up, instead of ending the game.
                    if (go.position.Yposition > 450 - go.frames[go.frameIndex].hitBoundaryBox.Height)
                    {
                        hitBlock = true;

                    }

                }
                if (hitBlock)
                {
                    hitsLeft--;
                    foreach (GameObject go in Enemies)
                    {
                        go.position.Yposition -= 226;
                    }
                }
                if (changeDirection)
                {
                    foreach (GameObject go in Enemies)
                    {
                        go.position.Yposition += 15;
                    }
                }


                if (PlayerMoved == false)
                {
                    Player.frameIndex = 0;
                }

                // There is about a 10% chance per frame of an alien shot, from a random live
                // alien. Enemies is never empty here, because an empty list already switched the
                // state to NextLevel.
                if (rnd.NextDouble() > 0.9)
                {
                    soundBank.PlayCue("AlienFire");
                    GameObject go = ObjectFactory.GetObject("EnemyShoot");
                    fVector2 fv = new fVector2(Enemies.ElementAt(rnd.Next(Enemies.Count)).position);
                    fv.Xposition += 16;
                    fv.Yposition += 16;
                    go.position = fv;
                    EShots.AddLast(go);
                }
                curNode = EShots.First;
                while (curNode != null)
                {

                    curNode.Value.position.Yposition += 3;

                    if (curNode.Value.position.Yposition >= graphics.PreferredBackBufferHeight)
                    {
                        LinkedListNode<GameObject> tempNode = curNode.Next;
                        EShots.Remove(curNode);
                        curNode = tempNode;
                    }
                    else
                    {
                        curNode = curNode.Next;
                    }



                }


                if (MotherShipMoving)
                {
                    MotherShip.position.Xposition += 3;
                    if (MotherShip.position.Xposition > 1000)
                    {
                        MotherShipMoving = false;
                        MotherShip.position.Xposition = -200;
                    }

                }
                else
                {
                    MotherShip.position.Xposition = -200;
                    // A 0.1% chance per frame starts a mothership pass. It then flies right at 3
                    // px per frame from -200 until it passes x 1000.
                    if (rnd.NextDouble() < 0.001)
                    {
                        MotherShipMoving = true;
                    }
                }
                HitTest(gameTime);
                expSystem.update(gameTime);
                UpdateStars(gameTime);
            }
            else
            {
                Enemies.Clear();
                PShots.Clear();
                EShots.Clear();
                Explosions.Clear();
                Bunkers.Clear();
                MediaPlayer.Stop();
                state = GameStates.GameOver;
            }

        }
        private void RemoveFinishedExplosions(GameTime gt)
        {
            LinkedListNode<GameObject> curNode = Explosions.First;
            while (curNode != null)
            {
                if (curNode.Value.frameIndex == curNode.Value.nrFrames - 1)
                {
                    LinkedListNode<GameObject> tempNode = curNode.Next;
                    Explosions.Remove(curNode);
                    curNode = tempNode;
                }
                else
                {
                    curNode = curNode.Next;
                }
            }
        }
        private void UpdateStars(GameTime gameTime)
        {
            int index = 0;
            foreach (GameObject go in Stars)
            {
                go.position.Yposition += StarSpeeds[index++];
                if (go.position.Yposition > graphics.PreferredBackBufferHeight)
                {
                    go.position.Xposition = (float)(rnd.NextDouble() * graphics.PreferredBackBufferWidth);
                    go.position.Yposition = 0;
                }
            }
        }
        /// <summary>
        /// Resets all round state. The hitsLeft value of 3 here replaces the field's initial 5 for
        /// every game.
        /// </summary>
        private void StartNewGame(GameTime gameTime)
        {

            MediaPlayer.Volume = MusicVolumen;
            score = 0;
            level = 1;
            hitsLeft = 3;
            alienSpeed = 1;
            PlayerDead = false;
            Player = ObjectFactory.GetObject("Player");
            Player.position = new fVector2(100, graphics.PreferredBackBufferHeight - 64);
            Enemies.Clear();
            PShots.Clear();
            EShots.Clear();
            Explosions.Clear();
            // Stars are cleared, but StarSpeeds is not. New speeds are appended after the old
            // ones, and UpdateStars reads them by index from the start.
            Stars.Clear();
            for (int j = 0; j < 11; j++)
            {
                GameObject go = ObjectFactory.GetObject("Enemy01");
                go.position = new fVector2(75 + j * 60, 96);
                go.frameIndex = rnd.Next(go.NumberOfFrames);
                Enemies.AddLast(go);
            }
            for (int j = 0; j < 11; j++)
            {
                GameObject go = ObjectFactory.GetObject("Enemy02");
                go.position = new fVector2(75 + j * 60, 168);
                go.frameIndex = rnd.Next(go.NumberOfFrames);
                Enemies.AddLast(go);
            }
            for (int j = 0; j < 11; j++)
            {
                GameObject go = ObjectFactory.GetObject("Enemy03");
                go.position = new fVector2(75 + j * 60, 224);
                go.frameIndex = rnd.Next(go.NumberOfFrames);
                Enemies.AddLast(go);
            }
            MotherShip = ObjectFactory.GetObject("MotherShip");
            MotherShip.position = new fVector2(-200, 35);
            Bunkers.Clear();
            for (int j = 0; j < 4; j++)
            {
                GameObject go = ObjectFactory.GetObject("Bunker");
                go.position = new fVector2(83 + j * 179, 475);
                Bunkers.AddLast(go);
            }
            // The bunker targets must be redrawn from the clean sprite after Bunkers is filled,
            // because LoadBunkers reads Bunkers by index. This also wipes damage from the previous
            // game.
            LoadBunkers();

            for (int i = 0; i < 100; i++)
            {
                GameObject go;
                if (rnd.NextDouble() > 0.5)
                {
                    go = ObjectFactory.GetObject("Star01");
                }
                else
                {
                    go = ObjectFactory.GetObject("Star02");
                }
                go.frameIndex = rnd.Next(go.nrFrames);
                go.position = new fVector2((float)rnd.NextDouble() * 800, (float)rnd.NextDouble() * 600);
                Stars.Add(go);
                StarSpeeds.Add((float)(rnd.NextDouble() * 0.5 + 0.03f));
            }
            state = GameStates.Running;
        }
        /// <summary>
        /// Resolves all collisions for one frame in a fixed order: player shots against enemies,
        /// enemy shots against the player, player shots against the mothership, then shots of both
        /// sides against bunkers. A player shot removed by an earlier check is no longer in the
        /// list for the later ones.
        /// </summary>
        private void HitTest(GameTime gt)
        {

            LinkedListNode<GameObject> myNode = PShots.First;
            LinkedListNode<GameObject> enemyNode = Enemies.First;
            LinkedListNode<GameObject> tempNode;
            while (myNode != null)
            {
                enemyNode = Enemies.First;
                // Once a shot has destroyed an enemy, myNode already points at the next shot, and
                // that shot is tested against the remaining enemies from the first one again.
                while (enemyNode != null && myNode != null)
                {
                    if (Collision(enemyNode.Value, myNode.Value))
                    {
                        expSystem.addExplosion(new Vector2(myNode.Value.position.Xposition - 2, myNode.Value.position.Yposition + 2), PlayerShotVSEnemyExpData, gt);
                        score += enemyNode.Value.points;
                        // The next shot is saved before its Remove below, because a removed
                        // LinkedListNode no longer links to its list.
                        Enemies.Remove(enemyNode);
                        enemyNode = Enemies.First;
                        tempNode = myNode.Next;
                        PShots.Remove(myNode.Value);
                        myNode = tempNode;
                    }
                    else
                    {
                        enemyNode = enemyNode.Next;
                    }
                }
                // This is null-checked because the removal above may have moved myNode past the
                // last shot.
                if (myNode != null)
                {
                    myNode = myNode.Next;
                }
            }
            myNode = EShots.First;

            while (myNode != null)
            {
                if (Collision(myNode.Value, Player))
                {
                    // Death is checked before the decrement, so the player dies on the hit taken
                    // when hitsLeft is already 0 or less. UpdateGame also stops the round once
                    // hitsLeft drops below 0.
                    if (hitsLeft <= 0)
                    {   
                        PlayerDead = true;
                    }
                    expSystem.addExplosion(new Vector2(myNode.Value.position.Xposition - 2, myNode.Value.position.Yposition + 2), EnemyShotVSPlayerData, gt);
                    tempNode = myNode.Next;
                    EShots.Remove(myNode.Value);
                    myNode = tempNode;
                    hitsLeft--;
                }
                else
                {
                    myNode = myNode.Next;
                }
            }
            myNode = PShots.First;

            while (myNode != null)
            {
                // A hit moves the mothership off screen at once, so no later shot in this frame
                // can hit it again.
                if (Collision(myNode.Value, MotherShip))
                {
                    expSystem.addExplosion(new Vector2(myNode.Value.position.Xposition - 2, myNode.Value.position.Yposition - 2), PlayerShotVSMotherExpData, gt);
                    MotherShipMoving = false;
                    MotherShip.position.Xposition = -200;
                    score += MotherShip.points;
                    tempNode = myNode.Next;
                    PShots.Remove(myNode.Value);
                    myNode = tempNode;
                }
                // After a hit, myNode already points at the next shot, so it is not advanced.
                else
                {
                    myNode = myNode.Next;
                }

            }

            myNode = PShots.First;
            LinkedListNode<GameObject> barrierNode;
            int texHitYPos = -1;
            while (myNode != null)
            {
                int index = 0;
                barrierNode = Bunkers.First;
                while (barrierNode != null && myNode != null)
                {
                    if (Collision(barrierNode.Value, myNode.Value))
                    {
                        // The box test only shows that the bounding boxes overlap. The per-pixel
                        // check decides whether solid bunker was actually hit, so shots pass
                        // through holes already carved.
                        texHitYPos = BunkerPlayerTexHit(index, barrierNode.Value, myNode.Value);
                        if (texHitYPos != -1)
                        {
                            soundBank.PlayCue("BunkerHit");
                            // The damage centre is the horizontal middle of the shot's hit box, in
                            // bunker-local pixels.
                            float x = myNode.Value.position.Xposition - barrierNode.Value.position.Xposition;
                            x += myNode.Value.frames[myNode.Value.frameIndex].hitBoundaryBox.Left;
                            x += myNode.Value.frames[myNode.Value.frameIndex].hitBoundaryBox.Width / 2f;
                            UpdateBunkers(index, (int)x, texHitYPos, true);
                            expSystem.addExplosion(new Vector2(myNode.Value.position.Xposition - 2, myNode.Value.position.Yposition - 2), PlayerShotVSBUnkerExpData, gt);
                            tempNode = myNode.Next;
                            PShots.Remove(myNode.Value);
                            myNode = tempNode;
                            // myNode already points at the next shot, so the bunker scan starts
                            // again from the first bunker for it.
                            barrierNode = Bunkers.First;
                            index = 0;
                            continue;
                        }
                    }
                    barrierNode = barrierNode.Next;
                    index++;
                }
                if (myNode != null)
                {
                    myNode = myNode.Next;
                }

            }
            myNode = EShots.First;

            texHitYPos = -1;
            while (myNode != null)
            {
                int index = 0;
                barrierNode = Bunkers.First;
                while (barrierNode != null && myNode != null)
                {
                    if (Collision(barrierNode.Value, myNode.Value))
                    {
                        texHitYPos = BunkerEnemyTexHit(index, barrierNode.Value, myNode.Value);
                        if (texHitYPos != -1)
                        {
                            soundBank.PlayCue("BunkerHit");
                            float x = myNode.Value.position.Xposition - barrierNode.Value.position.Xposition;
                            x += myNode.Value.frames[myNode.Value.frameIndex].hitBoundaryBox.Left;
                            x += myNode.Value.frames[myNode.Value.frameIndex].hitBoundaryBox.Width / 2f;
                            UpdateBunkers(index, (int)x, texHitYPos, false);
                            // The offset of +18 places the debris lower than the player-shot
                            // debris at -2, so it matches a shot coming down.
                            expSystem.addExplosion(new Vector2(myNode.Value.position.Xposition - 2, myNode.Value.position.Yposition + 18), EnemyShotVSBUnkerExpData, gt);
                            tempNode = myNode.Next;
                            EShots.Remove(myNode.Value);
                            myNode = tempNode;
                            barrierNode = Bunkers.First;
                            index = 0;
                            continue;
                        }
                    }
                    barrierNode = barrierNode.Next;
                    index++;
                }
                if (myNode != null)
                {
                    myNode = myNode.Next;
                }

            }
            // Clearing every enemy ends the level. NextLevel then runs on the next Update.
            if (Enemies.Count == 0)
            {
                state = GameStates.NextLevel;
            }
        }
        /// <summary>
        /// Finds where an enemy shot first meets solid bunker pixels. It returns -1 when the shot's
        /// hit box lies outside the 96x48 bunker or covers only transparent pixels. Otherwise it
        /// returns the bunker-local row of the hit, plus 3.
        /// </summary>
        private int BunkerEnemyTexHit(int boIndex, GameObject bo, GameObject so)
        {
            Rectangle rec1 = new Rectangle();
            // The shot's hit box is moved into bunker-local coordinates so it can be clipped
            // against the texture rectangle.
            rec1.X = (int)(so.position.Xposition + so.frames[so.frameIndex].hitBoundaryBox.X - bo.position.Xposition);
            rec1.Y = (int)(so.position.Yposition + so.frames[so.frameIndex].hitBoundaryBox.Y - bo.position.Yposition);
            rec1.Width = so.frames[so.frameIndex].hitBoundaryBox.Width;
            rec1.Height = so.frames[so.frameIndex].hitBoundaryBox.Height;
            Rectangle rec2 = new Rectangle(0, 0, 96, 48);
            Rectangle intersect = Rectangle.Intersect(rec1, rec2);
            // A zero area means the boxes overlapped in screen space but not inside the bunker
            // texture. Calling GetData with an empty rectangle is avoided this way.
            if (intersect.Width * intersect.Height == 0)
            {
                return -1;
            }
            Color[] data = new Color[intersect.Width * intersect.Height];
            BunkerB[boIndex].GetData<Color>(0, intersect, data, 0, data.Length);
            // The scan runs top row first because enemy shots fall from above, so the first opaque
            // pixel found is the upper edge of the damage.
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].A != 0)//hit
                {
                    // Integer-style division of the pixel index by the row width gives the row
                    // within the intersect. For example, i = 25 with width 4 gives row 6, and with
                    // intersect.Y = 10 the result is 6 + 10 + 3 = 19.
                    return (int)((float)i / (float)intersect.Width + intersect.Y + 3);
                }
            }
            return -1;
        }
        /// <summary>
        /// This is the mirror of BunkerEnemyTexHit for shots rising from below. The scan runs from
        /// the last pixel back, so the lowest opaque row is the one reported.
        /// </summary>
        private int BunkerPlayerTexHit(int boIndex, GameObject bo, GameObject so)
        {
            Rectangle rec1 = new Rectangle();
            rec1.X = (int)(so.position.Xposition + so.frames[so.frameIndex].hitBoundaryBox.X - bo.position.Xposition);
            rec1.Y = (int)(so.position.Yposition + so.frames[so.frameIndex].hitBoundaryBox.Y - bo.position.Yposition);
            rec1.Width = so.frames[so.frameIndex].hitBoundaryBox.Width;
            rec1.Height = so.frames[so.frameIndex].hitBoundaryBox.Height;
            Rectangle rec2 = new Rectangle(0, 0, 96, 48);
            Rectangle intersect = Rectangle.Intersect(rec1, rec2);
            if (intersect.Width * intersect.Height == 0)
            {
                return -1;
            }
            Color[] data = new Color[intersect.Width * intersect.Height];
            BunkerB[boIndex].GetData<Color>(0, intersect, data, 0, data.Length);
            for (int i = data.Length - 1; i >= 0; i--)
            {
                if (data[i].A != 0)//hit
                {
                    return (int)((float)i / (float)intersect.Width + (float)intersect.Y + 3);
                }
            }
            return -1;
        }
        private void addExplosion(GameObject gameObject, ExplosionType explosionType)
        {
            float xPos = gameObject.position.Xposition + gameObject.frames[gameObject.frameIndex].hitBoundaryBox.X + gameObject.frames[gameObject.frameIndex].hitBoundaryBox.Width / 2f;
            xPos -= 32;
            float yPos = gameObject.position.Yposition + gameObject.frames[gameObject.frameIndex].hitBoundaryBox.Y + gameObject.frames[gameObject.frameIndex].hitBoundaryBox.Height / 2f;
            yPos -= 32;
            if (explosionType == ExplosionType.Small)
            {
                GameObject go = ObjectFactory.GetObject("EnemyExplosion");
                go.position = new fVector2(xPos, yPos);
                Explosions.AddLast(go);
            }
            if (explosionType == ExplosionType.Medium)
            {
                GameObject go = ObjectFactory.GetObject("EnemyExplosion");
                go.position = new fVector2(xPos, yPos);
                Explosions.AddLast(go);
            }
            if (explosionType == ExplosionType.Large)
            {
                GameObject go = ObjectFactory.GetObject("EnemyExplosion");
                go.position = new fVector2(xPos, yPos);
                Explosions.AddLast(go);
            }
            if (explosionType == ExplosionType.Bunker)
            {
                GameObject go = ObjectFactory.GetObject("BunkerExplosion");
                go.position = new fVector2(xPos + 16, yPos + 10);
                Explosions.AddLast(go);
            }
        }
        private float Distance(fVector2 v1, fVector2 v2)
        {
            return (float)Math.Sqrt(Math.Pow(v1.Xposition - v2.Xposition, 2) + Math.Pow(v1.Yposition - v2.Yposition, 2));
        }
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            switch (state)
            {

                case GameStates.Menu:
                    DrawMenu(gameTime);
                    break;
                case GameStates.Running:
                case GameStates.Paused:
                    DrawGame(gameTime);
                    break;
                case GameStates.HighScore:
                    DrawHighScore(gameTime);
                    break;
                case GameStates.GameOver:
                    DrawGameOver(gameTime);
                    break;

            }

            base.Draw(gameTime);
        }
        private void DrawGameOver(GameTime gt)
        {
            GraphicsDevice.SetRenderTarget(null);
            spriteBatch.Begin();
            bmFont.DrawString(spriteBatch, "GameOver", new Vector2(75,200), 5);
            bmFont.DrawString(spriteBatch, Encoding.ASCII.GetString(playerName), new Vector2(300, 400), 3);
            bmFont.DrawString(spriteBatch, "-", new Vector2(300 + playerNameIndex * 50, 440), 3);
            spriteBatch.End();
        }
        private void DrawHighScore(GameTime gt)
        {
            int y = 125;
            spriteBatch.Begin();
            bmFont.DrawString(spriteBatch, "HIGHSCORE", new Vector2(220, 50), 2.5f);
            int index = 1;
            foreach (HScore hs in HighScoreList)
            {
                string lineToPrint = index++.ToString("d2") + "." + hs.User.ToUpper() + " - "
                        + hs.score.ToString("d8") + " - LVL:" + hs.Level.ToString("d3");
                bmFont.DrawString(spriteBatch, lineToPrint, new Vector2(75, y), 1.5f);
                y += 35;
            }
            bmFont.DrawString(spriteBatch, navigationString, new Vector2(5, 580), 0.56f);
            spriteBatch.End();
        }
        private void DrawMenu(GameTime gt)
        {
           
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            bmFont.DrawString(spriteBatch, navigationString, new Vector2(5, 580), 0.56f);
          
            foreach (GameObject go in Stars)
            {
                go.Draw(spriteBatch, gt);
            }
            foreach (GameObject go in mainMenuSprites)
            {
                go.Draw(spriteBatch, gt);
            }
            
            bmFont.DrawString(spriteBatch, "new level    : score times 1.15", new Vector2(210, 327), 1);
            bmFont.DrawString(spriteBatch, "Alien Type 1 : 30 points", new Vector2(210, 370), 1);
            bmFont.DrawString(spriteBatch, "Alien Type 2 : 20 points", new Vector2(210, 413), 1);
            bmFont.DrawString(spriteBatch, "Alien Type 3 : 10 points", new Vector2(210, 456), 1);
            bmFont.DrawString(spriteBatch, "Mothership   : 250 points", new Vector2(210, 500), 1);
            

            spriteBatch.End();



            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // The logo is drawn in its own batch because the wave effect must apply only to this
            // sprite.
            waveLogo.CurrentTechnique = waveLogo.Techniques["Technique1"];
            waveLogo.Parameters["gametime"].SetValue((float)gt.TotalGameTime.TotalMilliseconds);
            waveLogo.CurrentTechnique.Passes[0].Apply();
            
            spriteBatch.Draw(GSpaceLogoTex, new Vector2(-100, 50), new Rectangle(0, 0, 512, 128), Color.White, 0, new Vector2(0, 0), 2.0f, SpriteEffects.None, 0);
            spriteBatch.End();
        }
        private void DrawGame(GameTime gt)
        {
             GraphicsDevice.SetRenderTarget(null);

            GraphicsDevice.Clear(Color.Black);
            // NonPremultiplied blending here differs from the AlphaBlend used when the bunker
            // targets were built.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            foreach (GameObject go in Stars)
            {
                go.Draw(spriteBatch, gt);
            }
            spriteBatch.Draw(earthTex, new Rectangle(0, 450, 800, 150), new Rectangle(0, 0, 800, 150), Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
            for (int i = 0; i < 4; i++)
            {
                // Bunker positions are rounded to whole pixels so that the render-target image
                // lines up with the integer coordinates used in the per-pixel hit test.
                spriteBatch.Draw(BunkerB[i], new Vector2((int)Bunkers.ElementAt(i).position.Xposition, (int)Bunkers.ElementAt(i).position.Yposition), Color.White);
            }
            expSystem.Draw(spriteBatch);
            Player.Draw(spriteBatch, gt);
            MotherShip.Draw(spriteBatch, gt);
            foreach (GameObject go in PShots)
            {
                go.Draw(spriteBatch, gt);
            }
            foreach (GameObject go in EShots)
            {
                go.Draw(spriteBatch, gt);
            }
            foreach (GameObject go in Enemies)
            {
                go.Draw(spriteBatch, gt);
            }
            foreach (GameObject go in Explosions)
            {
                go.Draw(spriteBatch, gt);
            }
            bmFont.DrawString(spriteBatch, "Hits:" + hitsLeft.ToString("d2") + " Score : ".ToUpper() + score.ToString("d8") + " Level : " + level.ToString("d3"), new Vector2(15, 5), 1.25f);
            spriteBatch.End();
        }
        /// <summary>
        /// Axis-aligned overlap of the current frames' hit boxes. Edges that only touch count as a
        /// collision.
        /// </summary>
        private bool Collision(GameObject go1, GameObject go2)
        {
            float r1MinX = go1.currentPosition.Xposition + go1.frames[go1.frameIndex].hitBoundaryBox.X;
            float r2MinX;

            float r1MaxX = r1MinX + go1.frames[go1.frameIndex].hitBoundaryBox.Width;
            float r2MaxX;


            float r1MinY = go1.currentPosition.Yposition + go1.frames[go1.frameIndex].hitBoundaryBox.Y;
            float r2MinY;

            float r1MaxY = r1MinY + go1.frames[go1.frameIndex].hitBoundaryBox.Height;
            float r2MaxY;
            r2MinX = go2.currentPosition.Xposition + go2.frames[go2.frameIndex].hitBoundaryBox.X;
            r2MaxX = r2MinX + go2.frames[go2.frameIndex].hitBoundaryBox.Width;

            r2MinY = go2.currentPosition.Yposition + go2.frames[go2.frameIndex].hitBoundaryBox.Y;
            r2MaxY = r2MinY + go2.frames[go2.frameIndex].hitBoundaryBox.Height;

            if (r1MaxY < r2MinY) return false;
            if (r1MinY > r2MaxY) return false;

            if (r1MaxX < r2MinX) return false;
            if (r1MinX > r2MaxX) return false;


            return true;
        }
        /// <summary>
        /// Bunker damage is applied with two render targets: the shader reads BunkerB and writes
        /// the holed image into BunkerA, then BunkerA is copied back into BunkerB. A target cannot
        /// be sampled while it is bound for output, so the copy-back is what lets BunkerB stay the
        /// one image that is drawn and hit-tested.
        /// </summary>
        private void UpdateBunkers(int index, int xHit, int yHit, bool playerShot)
        {
            // The hit point is normalised to the 96x48 bunker texture for the shader. For example
            // xHit 48 and yHit 24 give (0.5, 0.5), the centre.
            float x = ((float)xHit / 96.0f);
            float y = ((float)yHit / 48.0f);
            GraphicsDevice.SetRenderTarget(BunkerA[index]);
            GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            DBeffect.CurrentTechnique = DBeffect.Techniques["Technique1"];
            DBeffect.Parameters["position"].SetValue(new float[] { x, y });
            if (playerShot)
            {
                DBeffect.Parameters["radius"].SetValue(0.075f);
            }
            else
            {
                // Enemy shots carve a random radius between 0.0375 and 0.075 in texture units,
                // while player shots always use the full 0.075.
                DBeffect.Parameters["radius"].SetValue((float)rnd.NextDouble() * 0.0375f + 0.0375f);
            }

            DBeffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(BunkerB[index], new Vector2(0, 0), Color.White);
            spriteBatch.End();
            GraphicsDevice.SetRenderTarget(BunkerB[index]);
            GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(BunkerA[index], new Vector2(0, 0), Color.White);
            spriteBatch.End();
            // Rendering goes back to the back buffer so that later drawing in this frame does not
            // land in a bunker texture.
            GraphicsDevice.SetRenderTarget(null);
        }
    }

}

/*
 * Loads sprite definitions from a text data file and hands out drawable game objects built from
 * them. loadObjects must run first: it reads Content/Data.dat, loads named textures through the
 * content manager, and builds prototype objects whose frames are rectangles on those textures.
 * GetObject then makes a fresh object of the prototype's type that shares its Frame instances,
 * points and frame count. MultiFrameObject draws whatever frame index the caller selects,
 * AnimatedObject steps through its frames at a set rate as it is drawn, and BitmapFont draws text
 * from a grid of glyph cells.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Text;

namespace SpaceInv
{
    class fVector2
    { // float VECTOR2
        public float Xposition;
        public float Yposition;

        //returns a vector2 class where x and y have been cast from float to int (rounds down)
        public static Vector2 getVector2(fVector2 fv2)
        { 
            // Example: (3.7, 9.2) gives (3, 9).
            return new Vector2((int)fv2.Xposition, (int)fv2.Yposition);
        }

        public fVector2(int x, int y)
        {
            Xposition = x;
            Yposition = y;
        }

        public fVector2(float x, float y)
        {
            Xposition = x;
            Yposition = y;
        }

        public fVector2(double x, double y)
        {
            Xposition = (float)x;
            Yposition = (float)y;
        }

        /// <summary>
        /// Copies the two values, so moving the copy leaves the source where it was.
        /// </summary>
        public fVector2(fVector2 fv2)
        {
            Xposition = (float)fv2.Xposition;
            Yposition = (float)fv2.Yposition;
        }
    }

    /// <summary>
    /// Holds two shared registries keyed by the Name entries in the data file: loaded textures, and
    /// prototype objects that GetObject copies.
    /// </summary>
    static class ObjectFactory
    {
        private static string DataFileName = "Content/Data.dat";
        private static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private static Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
        private static GraphicsDevice GraphicsDev;

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name. The new object gets the prototype's
        /// Frame references, not copies, and no position, so currentPosition stays null until the
        /// caller assigns one before Draw.
        /// </summary>
        public static GameObject GetObject(string s)
        {
            // copy of an object from the library given string. Needed since strings are equal for two types!?

            System.Type type = objects[s].GetType(); // MultiFrameObject or Animated
            System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[0]);

            // copy of the correct type using reflection
            GameObject returnObject = null;
            // Two subclasses are handled here. For AnimatedObject the rate is copied too, because
            // the parameterless constructor leaves fps at 1.
            if (type.Name.Equals("MultiFrameObject"))
                returnObject = (MultiFrameObject)ctor.Invoke(null);
            if (type.Name.Equals("AnimatedObject"))
            {
                returnObject = (AnimatedObject)ctor.Invoke(null);
                ((AnimatedObject)returnObject).fps = ((AnimatedObject)objects[s]).fps; // some information needs to be copied
            }

            // copy objects properties 
            foreach (Frame frame in objects[s].frames)
                returnObject.addFrame(frame);

            returnObject.nrFrames = objects[s].nrFrames;
            returnObject.Points = objects[s].Points;

            return returnObject;
        }

        /// <summary>
        /// Entries are processed in file order and object loaders look textures up by name, so each
        /// Texture entry must come before any object that names it.
        /// </summary>
        public static void loadObjects(GraphicsDevice GD, ContentManager content)
        {
            GraphicsDev = GD;
            
            using StreamReader dataFile = new StreamReader(DataFileName);

            while (!dataFile.EndOfStream)
            {
                String s = dataFile.ReadLine();
                
                // if a datastring does not start with "\\" or is empty 
                if (!s.StartsWith(@"\\") && s != "" && s.StartsWith("ObjectType"))
                {
                    if (s.Split(':')[1].Equals("Texture"))
                        loadTexture(ref textures, dataFile, content);

                    if (s.Split(':')[1].Equals("MultiFrame"))
                        loadMultiFrame(ref objects, dataFile);

                    if (s.Split(':')[1].Equals("Animated"))
                        loadAnimated(ref objects, dataFile);
                }
            }
            dataFile.Close();
        }

        /// <summary>
        /// Expected entry lines are Name:..., Texture=..., FPS:..., Points=..., then
        /// FramesAndBoundaryBox, one line per frame and an End line. Keys match by prefix, with a
        /// colon after Name and FPS but an equals sign after Texture and Points.
        /// </summary>
        private static void loadAnimated(ref Dictionary<string, GameObject> objects, StreamReader dataFile)
        {
            AnimatedObject o = new AnimatedObject();

            String name = "";
            String line = "";
            int numberOfFrames = 0;
            String textureName = "";
            Texture2D t2D = null;
            double fpsAnim = 0;

            do
            {
                line = dataFile.ReadLine();
                if (line.StartsWith("Name"))
                    name = line.Split(':')[1];
                if (line.StartsWith("Texture"))
                {
                    // Texture must come before FramesAndBoundaryBox, since each frame takes t2D as
                    // it is parsed and earlier frames would get null.
                    textureName = line.Split('=')[1];
                    t2D = textures[textureName];
                }
                if (line.StartsWith("FPS"))
                    fpsAnim = Convert.ToDouble(line.Split(':')[1]);
                if(line.StartsWith("Points"))
                    o.Points = Convert.ToInt32(line.Split('=')[1]);
                // The End line that closes the frame list also meets the outer loop's test, so it
                // ends the whole entry, and keys written after the frame list are never read.
                if (line.StartsWith("FramesAndBoundaryBox"))
                {
                    line = dataFile.ReadLine();
                    // Example: 00,00,21,8|01,02,03,04 gives a drawing rectangle at (0,0) sized
                    // 21x8 and a hit rectangle at (1,2) sized 3x4.
                    while (!line.Contains("End"))
                    { // start parsing frame boundary and hit boundary. Parsing: 00,00,21,8|01,02,03,04
                        string[] fbb = line.Split('|')[0].Split(',');
                        string[] hibb = line.Split('|')[1].Split(',');
                        Frame f = new Frame();
                        f.frameBoundaryBox = new Microsoft.Xna.Framework.Rectangle(
                            Convert.ToInt32(fbb[0]),
                            Convert.ToInt32(fbb[1]),
                            Convert.ToInt32(fbb[2]),
                            Convert.ToInt32(fbb[3]));
                        f.hitBoundaryBox = new Microsoft.Xna.Framework.Rectangle(
                            Convert.ToInt32(hibb[0]),
                            Convert.ToInt32(hibb[1]),
                            Convert.ToInt32(hibb[2]),
                            Convert.ToInt32(hibb[3]));
                        f.tex = t2D;
                        o.addFrame(f);
                        numberOfFrames++;

                        line = dataFile.ReadLine();
                    }
                }

            } while (!line.Contains("End"));
            o.fps = fpsAnim;
            o.nrFrames = numberOfFrames;
            // Dictionary.Add throws if the name is already present, so names must be unique across
            // MultiFrame and Animated entries.
            objects.Add(name, o);
        }

        /// <summary>
        /// Same format and parsing as loadAnimated, minus the FPS key.
        /// </summary>
        private static void loadMultiFrame(ref Dictionary<string, GameObject> objects, StreamReader dataFile)
        {
            MultiFrameObject o = new MultiFrameObject();
            String name = "";
            String line = "";
            int numberOfFrames = 0;
            String textureName = "";
            Texture2D t2D = null;

            do
            {
                line = dataFile.ReadLine();
                if (line.StartsWith("Name"))
                    name = line.Split(':')[1];
                if (line.StartsWith("Texture"))
                {
                    textureName = line.Split('=')[1];
                    t2D = textures[textureName];
                }
                if (line.StartsWith("Points"))
                    o.Points = Convert.ToInt32(line.Split('=')[1]);
                if (line.StartsWith("FramesAndBoundaryBox"))
                {
                    line = dataFile.ReadLine();
                    while (!line.Contains("End"))
                    { // start parsing frame boundary and hit boundary. Parsing: 00,00,21,8|01,02,03,04
                        string[] fbb = line.Split('|')[0].Split(',');
                        string[] hibb = line.Split('|')[1].Split(',');
                        Frame f = new Frame();
                        f.frameBoundaryBox = new Microsoft.Xna.Framework.Rectangle(
                            Convert.ToInt32(fbb[0]),
                            Convert.ToInt32(fbb[1]),
                            Convert.ToInt32(fbb[2]),
                            Convert.ToInt32(fbb[3]));
                        f.hitBoundaryBox = new Microsoft.Xna.Framework.Rectangle(
                            Convert.ToInt32(hibb[0]),
                            Convert.ToInt32(hibb[1]),
                            Convert.ToInt32(hibb[2]),
                            Convert.ToInt32(hibb[3]));
                        f.tex = t2D;
                        o.addFrame(f);
                        numberOfFrames++;

                        line = dataFile.ReadLine();
                    }
                }

            } while (!line.Contains("End"));
            o.nrFrames = numberOfFrames;
            objects.Add(name, o);
        }

        /// <summary>
        /// Expects Name:... and File:..., where File is an asset name passed to
        /// ContentManager.Load. Unlike the object loaders, the terminator must be a line exactly
        /// equal to End.
        /// </summary>
        private static void loadTexture(ref Dictionary<string, Texture2D> textures, StreamReader dataFile, ContentManager content)
        {
            String name = "";
            String line = "";
            String textureFile = "";
            do
            {
                line = dataFile.ReadLine();
                if(line.StartsWith("Name"))
                    name = line.Split(':')[1];
                if (line.StartsWith("File"))
                    textureFile = line.Split(':')[1];
            } while (!line.Equals("End"));

            textures.Add(name, content.Load<Texture2D>(textureFile));
        }
    }

    /// <summary>
    /// Base for drawable sprites: frames holds the rectangles to draw, CurrentFrameIndex selects
    /// one, and NumberOfFrames bounds it. The loaders set NumberOfFrames to the frame count, but
    /// addFrame alone leaves it unchanged.
    /// </summary>
    class GameObject
    {
        public GameObject()
        { }

        internal fVector2 currentPosition;
        internal List<Frame> frames = new List<Frame>();
        internal int CurrentFrameIndex;
        internal int NumberOfFrames;
        internal int points; // points the object is worth
        /// <summary>
        /// Game time in milliseconds of the last frame step, read and written by AnimatedObject.
        /// </summary>
        internal double LastUpdated;

        /// <summary>
        /// Draws nothing here; the subclasses override it.
        /// </summary>
        public virtual void Draw(SpriteBatch SB, GameTime gameTime)
        {
        }

        public fVector2 position
        {
            get { return currentPosition; }
            set { this.currentPosition = value; }
        }

        public void addFrame(Frame f)
        {
            frames.Add(f);
        }

        public Frame GetFrame(int index)
        {
            return frames[index];
        }

        public int frameIndex
        {
            get { return CurrentFrameIndex; }
            set { this.CurrentFrameIndex = value; }
        }

        public int nrFrames
        {
            get { return NumberOfFrames; }
            set { this.NumberOfFrames = value; }
        }

        public int Points
        {
            get { return points; }
            set { this.points = value; }
        }
    }

    /// <summary>
    /// Shows the single frame the caller chooses through frameIndex, and never changes that index
    /// itself.
    /// </summary>
    class MultiFrameObject : GameObject
    {

        public override void Draw(SpriteBatch SB, GameTime gameTime)
        {
            // Position is truncated to whole pixels, and frameIndex must be within frames.
            SB.Draw(
                frames[frameIndex].tex,
                fVector2.getVector2(currentPosition),
                frames[frameIndex].frameBoundaryBox,
                Color.White);
        }
    }

    class AnimatedObject : GameObject
    {
        public double fps = 1;

        /// <summary>
        /// Steps at most one frame per call. With fps 4 the interval is 250 ms, so with LastUpdated
        /// 1000 the frame advances on the first call after 1250 ms, and LastUpdated becomes that
        /// call's time. LastUpdated starts at 0, so the first step comes as soon as the clock
        /// passes one interval. With fps 0, 1000/fps is double infinity and the frame never
        /// advances.
        /// </summary>
        private void Update(GameTime gameTime)
        {
            if ((LastUpdated + (1000 / fps)) < gameTime.TotalGameTime.TotalMilliseconds) // how long to wait until "next frame"
            {
                LastUpdated = gameTime.TotalGameTime.TotalMilliseconds; // install when last updated to know when to update next.
                frameIndex++;
                // Wraps to the first frame: with 3 frames the index goes 0, 1, 2, 0.
                if (frameIndex >= nrFrames)
                { // cant have indexes > nrFrames
                    frameIndex = 0;
                }
            }
        }

        public override void Draw(SpriteBatch SB, GameTime gameTime)
        {
            // The animation advances only while the object is being drawn.
            Update(gameTime);
            SB.Draw(
                frames[frameIndex].tex,
                fVector2.getVector2(currentPosition),
                frames[frameIndex].frameBoundaryBox,
                Color.White); // no rotation and scale
        }
    }

    /// <summary>
    /// frameBoundaryBox is the source rectangle drawn from tex; hitBoundaryBox is parsed alongside
    /// it but plays no part in drawing.
    /// </summary>
    class Frame
    {
        public Texture2D tex;
        public Rectangle frameBoundaryBox;
        public Rectangle hitBoundaryBox;
    }

    /// <summary>
    /// Draws text from a sprite sheet of four rows of sixteen 16x20 cells, and tex must be assigned
    /// before DrawString.
    /// </summary>
    class BitmapFont
    {
        public Texture2D tex;
        float space = 16;
        Dictionary<Int32, Rectangle> charBoundingBoxes = new Dictionary<Int32, Rectangle>();

        public BitmapFont()
        {
            // Each loop maps sixteen consecutive character codes to one row, so the rows cover
            // codes 32-47, 48-63, 64-79 and 80-95: space through underscore, with digits and
            // capital letters. Example: 'A' is 65, the second cell of the third row, Rectangle(16,
            // 40, 16, 20).
            int charIndex = 32; // start bounding box for bitmap font at char 32 - space char
            for (int i = 0; i < 256; i += 16)
            {
                charBoundingBoxes.Add(charIndex++, new Rectangle(i, 0, 16, 20));
            }

            charIndex = 48;
            for (int i = 0; i < 256; i += 16)
            {
                charBoundingBoxes.Add(charIndex++, new Rectangle(i, 20, 16, 20));
            }

            charIndex = 64;
            for (int i = 0; i < 256; i += 16)
            {
                charBoundingBoxes.Add(charIndex++, new Rectangle(i, 40, 16, 20));
            }

            charIndex = 80;
            for (int i = 0; i < 256; i += 16)
            {
                charBoundingBoxes.Add(charIndex++, new Rectangle(i, 60, 16, 20));
            }
        }

        public void DrawString(SpriteBatch sb, String text, Vector2 position, float scale)
        {
            // Uppercasing lets lowercase letters use the capital glyphs, and codes outside 32-95
            // are skipped without moving the pen.
            byte[] str = strToByteArray(text.ToUpper());
            foreach (byte b in str)
            {
                if (charBoundingBoxes.ContainsKey(b))
                {
                    sb.Draw(tex, position, charBoundingBoxes[b], Color.White, 0, new Vector2(0, 0), scale, SpriteEffects.None, 0f);
                    // Every glyph moves the pen 16 pixels times scale, e.g. 32 pixels at scale 2.
                    // position is a copy of the caller's Vector2, so the caller's value is
                    // unchanged.
                    position.X += space * scale;
                }
            }
        }

        internal byte[] strToByteArray(String str)
        {
            // ASCIIEncoding turns characters outside ASCII into '?', which falls in the mapped
            // range and is drawn as that glyph.
            ASCIIEncoding enc = new ASCIIEncoding();
            return enc.GetBytes(str);
        }
    }
}

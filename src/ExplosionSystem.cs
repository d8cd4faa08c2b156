/*
 * Spawns and runs short-lived particle bursts: ExplosionSystem keeps a list of Explosion objects,
 * and each is built from an ExplosionData recipe into particles with random lifespan, direction,
 * speed and scale. On each tick the caller runs update, which moves live particles and then drops
 * explosions whose particles have all expired. Draw renders only the particles that are still
 * alive. A particle moves by its velocity once per update call and dies once the game clock passes
 * its creation time plus its lifespan in milliseconds.
 */
namespace SpaceInv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Recipe for one burst, where each min/max pair is the range a per-particle value is drawn
    /// from. Angles are radians because they feed Math.Cos and Math.Sin, and lifespans are
    /// milliseconds compared with the game clock.
    /// </summary>
    public class ExplosionData
    {
        public int nrParticals;
        public double velocityMin;
        public double velocityMax;
        public double angleMin;
        public double angleMax;
        public Vector2 position;
        public Texture2D spritesheet;
        public Rectangle boundingbox;
        public float scaleMin;
        public float scaleMax;
        public int lifespanMin;
        public int lifespanMax;
        public Color color; 
    }
    public class ExplosionSystem
    {
        LinkedList<Explosion> explosionsList = new LinkedList<Explosion>();

        /// <summary>
        /// Updates every explosion first and then removes those whose allDead flag that update set,
        /// so an explosion with zero particles goes on its first update.
        /// </summary>
        public void update(GameTime gt)
        {
            foreach (Explosion e in explosionsList)
            {
                e.Update(gt);
            }

            for (int i = 0; i < explosionsList.Count; i++)
            {
                if (explosionsList.ElementAt(i).allDead)
                {
                    explosionsList.Remove(explosionsList.ElementAt(i));
                }
            }
        }

        public void Draw(SpriteBatch sb)
        {
            foreach (Explosion e in explosionsList)
            {
                e.Draw(sb);
            }
        }

        /// <summary>
        /// Emits particles from expData.position, while the overload below uses pos, so one recipe
        /// can be reused at different places.
        /// </summary>
        public void addExplosion(ExplosionData expData, GameTime gt)
        {
            explosionsList.AddFirst(new Explosion(expData, gt));
        }

        public void addExplosion(Vector2 pos, ExplosionData expData, GameTime gt)
        {
            explosionsList.AddFirst(new Explosion(pos, expData, gt));
        }

        internal void Clear()
        {
            explosionsList.Clear();
        }
    }

    public class Explosion
    {
        Random rnd = new Random();
        LinkedList<Particle> particals = new LinkedList<Particle>();

        /// <summary>
        /// False until the first Update, and afterwards true only when that Update found no live
        /// particle.
        /// </summary>
        internal bool allDead;

        public Explosion(Vector2 pos, ExplosionData exdata, GameTime gt)
        {
            particals.Clear();
            for (int i = 0; i < exdata.nrParticals; i++)
            {
                // install some information in the particle 
                Particle p = new Particle();
                p.Color = exdata.color;
                // Each draw maps NextDouble's [0,1) onto [min,max). With lifespanMin 200,
                // lifespanMax 600 and a draw of 0.5 the lifespan is 0.5*400+200 = 400 ms, and the
                // int cast drops any fraction.
                p.Lifespan = (int)(rnd.NextDouble() * (exdata.lifespanMax - exdata.lifespanMin) + exdata.lifespanMin);
                double angle = rnd.NextDouble() * (exdata.angleMax - exdata.angleMin) + exdata.angleMin;
                double velocity = rnd.NextDouble() * (exdata.velocityMax - exdata.velocityMin) + exdata.velocityMin;

                // Polar to Cartesian: angle 0 with velocity 3 gives (3, 0), and angle π/2 gives
                // about (0, 3).
                float velocityX = (float)(Math.Cos(angle) * velocity);
                float velocityY = (float)(Math.Sin(angle) * velocity);
                //particle velocity vector

                p.Velocity = new Vector2(velocityX, velocityY);
                p.Position = pos;
                p.Texture = exdata.spritesheet;
                p.TextureBox = exdata.boundingbox;
                p.Scale = (float)(rnd.NextDouble() * (exdata.scaleMax - exdata.scaleMin) + exdata.scaleMin);
                // All particles of one explosion share this creation time, so each expires by its
                // own lifespan alone.
                p.Inception = (float)gt.TotalGameTime.TotalMilliseconds;
                p.IsAlive = true;

                particals.AddLast(p); // add this new particle ot the explosion
            }
        }

        /// <summary>
        /// Same as the other constructor, except the start point comes from exdata.position.
        /// </summary>
        public Explosion(ExplosionData exdata, GameTime gt)
        {
            particals.Clear();
            for (int i = 0; i < exdata.nrParticals; i++)
            {
                // install some information in the particle 
                Particle p = new Particle();
                p.Color = exdata.color;
                p.Lifespan = (int)(rnd.NextDouble() * (exdata.lifespanMax - exdata.lifespanMin) + exdata.lifespanMin);
                double angle = rnd.NextDouble() * (exdata.angleMax - exdata.angleMin) + exdata.angleMin;
                double velocity = rnd.NextDouble() * (exdata.velocityMax - exdata.velocityMin) + exdata.velocityMin;

                float velocityX = (float)(Math.Cos(angle) * velocity);
                float velocityY = (float)(Math.Sin(angle) * velocity);
                //particle velocity vector

                p.Velocity = new Vector2(velocityX, velocityY);
                p.Position = exdata.position;
                p.Texture = exdata.spritesheet;
                p.TextureBox = exdata.boundingbox;
                p.Scale = (float)(rnd.NextDouble() * (exdata.scaleMax - exdata.scaleMin) + exdata.scaleMin);
                p.Inception = (float)gt.TotalGameTime.TotalMilliseconds;
                p.IsAlive = true;

                particals.AddLast(p); // add this new particle ot the explosion
            }
        }

        public void Update(GameTime gt)
        {
            // Assume dead, then clear the flag on finding any live particle; dead particles are
            // never moved or checked again.
            allDead = true;

            foreach (Particle p in particals)
            {
                if (p.IsAlive)
                {
                    p.Update(gt);
                    allDead = false;
                }
            }
        }

        public void Draw(SpriteBatch SB)
        {
            foreach (Particle p in particals)
            {
                if (p.IsAlive)
                {
                    p.Draw(SB);
                }
            }
        }
    }

    /// <summary>
    /// Single sprite moving in a straight line, where Velocity is position units per Update call,
    /// not per second.
    /// </summary>
    public class Particle
    {
        internal Texture2D Texture { get; set; }
        internal Rectangle TextureBox;

        internal float Inception { get; set; }
        internal int Lifespan { get; set; }

        internal bool IsAlive { get; set; }
        internal Color Color { get; set; }
        internal Vector2 Position { get; set; }
        internal float Rotation { get; set; }
        internal float Scale { get; set; }
        internal Vector2 Velocity { get; set; }

        internal Vector2 ProjectedPosition
        {
            get
            {
                return Position + Velocity;
            }
        }

        Vector2 origin = Vector2.Zero;

        public Particle()
        {
            Position = Vector2.Zero;
            Scale = 1.0f;
            Color = Color.White;
            Velocity = Vector2.Zero;
            IsAlive = true;
        }

        internal void Update(GameTime gt)
        {
            Position += Velocity;
            // The particle moves before the age check, so it also moves on the update that kills
            // it. With Inception 1000 and Lifespan 500 it dies on the first update after 1500 ms.
            if (Lifespan < (gt.TotalGameTime.TotalMilliseconds - Inception))
            {
                IsAlive = false;
            }
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            // A zero origin makes Position the top-left corner, so scaling grows the sprite right
            // and down; Rotation is never set here, so it stays 0.
            spriteBatch.Draw(Texture, Position, TextureBox, Color, Rotation, origin, Scale, SpriteEffects.None, 0f);
        }
    }
}

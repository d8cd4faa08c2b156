/*
 * Holds a player's name, score and level, and orders entries by score from highest to lowest.
 */
namespace SpaceInv
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Content;
	class HScore : IComparable
    {
        internal string User;
        internal long score;
        internal long Level;

        /// <summary>
        /// Reverses the usual order: with this at 50 and the other at 80 it returns 1, so a sort
        /// places this after the other.
        /// </summary>
        public int CompareTo(object obj)
        {
            HScore a = (HScore)obj;
            if (a.score > score)
                return 1;
            if (a.score < score)
                return -1;
            if (a.score == score)
                return 0;
            return 0;
        }
    }
}

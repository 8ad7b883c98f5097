/*
 * Fixed platform described by its centre position and width. It provides its edges, the X where a
 * jump starts, and a grade for where a landing X falls.
 */
using System;
using Microsoft.Xna.Framework;
using Quasar.Global;
using Quasar.Shaders;
using Microsoft.Xna.Framework.Graphics;

namespace AvatAAAH.Logic.Stage
{
    class Platform
    {
        private Stage stage;
        private float width;
        private Vector2 position;

        public Stage Stage
        {
            get { return stage; }
        }

        public Platform(Stage stage, Vector2 position, float width)
        {
            this.stage = stage;
            this.position = position;
            this.width = width;
        }

        public float Width
        {
            get { return width; }
        }

        public float JumpPoint
        {
            // The right edge, moved back inward by the jump-point border distance.
            get { return position.X + width * 0.5f - GameGlobals.JumpPointDistanceToBorder; }
        }

        public float Left
        {
            // Position is the centre: X = 10 and width 4 give Left 8 and Right 12.
            get { return position.X - width * 0.5f; }
        }

        public float Right
        {
            get { return position.X + width * 0.5f; }
        }

        public Vector2 Position
        {
            get { return position; }
        }

        public LandLevels LandLevel(float positionX)
        {
            float offset = Math.Abs(positionX - position.X);
            // Grades by distance from the centre. The edge band is checked first, so a landing
            // within Land_PoorBorderDistance of either edge is Poor even if a tighter radius would
            // also match. Anything between the good radius and that band is Ok.
            if (offset >= width * 0.5f - GameGlobals.Land_PoorBorderDistance)
                return LandLevels.Poor;
            if (offset <= GameGlobals.Land_PerfectDistance)
                return LandLevels.Perfect;
            if (offset <= GameGlobals.Land_GoodDistance)
                return LandLevels.Good;
            return LandLevels.Ok;
        }
    }
}

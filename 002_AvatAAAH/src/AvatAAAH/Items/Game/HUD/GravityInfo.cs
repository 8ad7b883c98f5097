/*
 * Shows the jump manager's gravity level as a HUD value: hidden at zero, otherwise its magnitude,
 * with arrow colour graded against 20 and the arrow up for negative levels, down for positive.
 */
using System;
using Quasar.Global;
using Microsoft.Xna.Framework;
using AvatAAAH.Logic.Stage;

namespace AvatAAAH.Items.Game.HUD
{
    class GravityInfo : HUDValue
    {
        private Stage stage;
        /// <summary>
        /// Changes are tracked only while visible. The first non-zero level blinks because this
        /// starts at 0, but returning to the same level after a hidden spell does not blink.
        /// </summary>
        private int lastValue;

        public GravityInfo(Vector2 size, Stage stage)
            : base(size)
        {
            this.stage = stage;
            icon.SetTile(1, 1, 4);
        }

        protected override void DoUpdate()
        {
            this.Visible = stage.JumpManager.GravityLevel != 0;

            if (this.Visible)
            {
                int value = stage.JumpManager.GravityLevel;
                if (lastValue != value)
                    Blink();
                lastValue = value;

                this.Value = Math.Abs(value);
                SetArrowColor(GetValueColor(Math.Abs(value), 20));
                if (value < 0)
                    SetArrowDirection(ArrowDirection.UP);
                else
                    SetArrowDirection(ArrowDirection.DOWN);
            }
            base.DoUpdate();
        }
    }
}

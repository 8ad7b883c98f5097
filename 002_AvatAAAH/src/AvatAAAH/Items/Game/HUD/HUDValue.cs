/*
 * Extends HUDLabel with an icon drawn at the panel's left end and a child arrow item beside it,
 * both taken from the HUD/HUDIcons texture and drawn with the GUI shader. Blink only stamps the
 * current time. Each DoUpdate turns the time since that stamp into a scale and a value alpha that
 * ease back to rest over BLINK_TIME. Callers colour values with GetValueColor and set the arrow's
 * colour and direction separately.
 */
using Microsoft.Xna.Framework;
using Quasar;
using Quasar.Global;
using Quasar.Meshes;
using Quasar.Shaders;
using Quasar.Textures;

namespace AvatAAAH.Items.Game.HUD
{
    /// <summary>
    /// HUD panel with an icon in place of the label, a value and a coloured up/down arrow.
    /// </summary>
    class HUDValue : HUDLabel
    {
        public enum ArrowDirection { UP, DOWN }

        private const float BLINK_TIME = 400;

        protected Sized2DRectangleMesh icon;
        private Sized2DRectangleMesh arrow;
        private RenderItem arrowItem;
        /// <summary>
        /// One BLINK_TIME before zero, so from a timer total of zero onward a new panel starts at
        /// rest rather than mid-blink.
        /// </summary>
        private long blinkTime = -(long)BLINK_TIME;

        public HUDValue(Vector2 size)
            : base(size)
        {
            icon = new Sized2DRectangleMesh(new Vector2(size.Y), TextureManager.Textures["HUD/HUDIcons"]);
            icon.Shader = ShaderManager.Shaders["GUI"];
            // A square icon one panel height wide, centred half a height plus 8 inside the left
            // edge. For 220x48: -110 + 24 + 8 = -78.
            icon.Offset = new Vector2(-size.X * 0.5f + size.Y * 0.5f + 8, 0);
            addMesh(icon);

            arrow = new Sized2DRectangleMesh(new Vector2(size.Y * 0.6f), TextureManager.Textures["HUD/HUDIcons"]);
            arrow.SetTile(3, 1, 4);
            arrow.Shader = ShaderManager.Shaders["GUI"];
            arrowItem = new RenderItem(arrow);
            // The arrow sits one height right of the icon. For 220x48: -110 + 72 + 8 = -30.
            arrowItem.Transform.Translation = new Vector3(-size.X * 0.5f + size.Y * 1.5f + 8, 0, 0);
            addChild(arrowItem);
        }

        /// <summary>
        /// Flashes the panel (on a change of the value).
        /// </summary>
        public void Blink()
        {
            blinkTime = Timer.DefaultTimer.TotalTime;
        }

        /// <summary>
        /// Colour of a value from green (0) over yellow to red (max).
        /// </summary>
        public Vector3 GetValueColor(int value, int max)
        {
            // The hue runs from 1/3 (green) at 0 to 0 (red) at max, and the value is clamped
            // beyond max. Example: 5 of 10 gives t = 0.5 and hue 1/6, which is yellow.
            float t = GameMath.Saturate((float)value / max);
            return GameMath.HSVtoRGB(new Vector3((1 - t) / 3f, 1, 1));
        }

        public void SetArrowColor(Vector3 color)
        {
            arrow.Diffuse = color;
        }

        public void SetArrowDirection(ArrowDirection direction)
        {
            // The tile points up, and DOWN turns the arrow half a turn about Z.
            if (direction == ArrowDirection.UP)
                arrowItem.Transform.Rotation = Quaternion.Identity;
            else
                arrowItem.Transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.Pi);
        }

        protected override void DoUpdate()
        {
            // t climbs from 0 at the blink to 1 after BLINK_TIME (400) time units and then stays
            // at 1.
            float t = GameMath.Saturate(Timer.DefaultTimer.TimeSince(blinkTime) / BLINK_TIME);
            // The scale falls from 1.25 to 1, for example 1.125 at 200 units. Over the same span
            // the value's alpha falls from 1.0 to 0.8.
            Transform.Scale = new Vector3(1 + (1 - t) * 0.25f);
            value.Alpha = 0.8f + (1 - t) * 0.2f;

            base.DoUpdate();
        }
    }
}

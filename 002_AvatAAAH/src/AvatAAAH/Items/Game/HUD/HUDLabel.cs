/*
 * Builds a HUD panel with a left-aligned black caption and a right-aligned blue number over a
 * bordered, patterned background. Subclasses may write the protected text meshes directly, while
 * callers set the caption through Info and the number through Value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quasar;
using Quasar.GameUtils.Template;
using Quasar.Global;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.Shaders;
using Quasar.Textures;

namespace AvatAAAH.Items.Game.HUD
{
    class HUDLabel : RenderItem
    {
        private BorderedRectangle bg;        
        protected TextMesh info;
        protected TextMesh value;
        private Vector2 size;

        public Vector2 Size
        {
            get { return size; }
        }

        public HUDLabel(Vector2 size)
        {
            this.size = size;

            // The 16-unit border is used again below to inset both texts from the panel edges.
            float[] BORDER=new float[]{16,16,16,16};

            // The background is 20% taller than the given size and is drawn 4 units lower than the
            // texts.
            bg = new BorderedRectangle(TextureManager.Textures["HUD/HUDSmall"], size*new Vector2(1f,1.2f), BORDER);
            bg.FirstMaterial.SetTexture(1, TextureManager.Textures["HUD/HUDPattern2"]);
            bg.FirstMaterial.AddFloatParameter(40);
            bg.FirstMaterial.AddFloatParameter(40);
            bg.Shader = ShaderManager.Shaders["HUDRectangle"];
            bg.Offset = new Vector2(0, -4);
            addMesh(bg);

            info = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(1f, HorizontalAlignment.Left), 30, false);
            // The caption starts 16 units inside the left edge; for a width of 200 its offset is
            // -84, and the number mirrors it at +84.
            info.Offset = new Vector2(-size.X * 0.5f+BORDER[0], 0);
            info.Alpha = 0.8f;
            addMesh(info);
            info.Diffuse=Vector3.Zero;

            value = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(1f, HorizontalAlignment.Right), 5, true);
            value.Offset = new Vector2(size.X * 0.5f-BORDER[0], 0);
            value.Diffuse = new Vector3(0, 0, 1);
            value.Alpha = 0.8f;
            addMesh(value);
        }

        public string Info
        {
            set { info.Text = value; }
        }

        public int Value
        {
            set
            {
                // Clears and refills the existing builder instead of assigning a new string.
                this.value.StringBuilder.Length=0;
                this.value.StringBuilder.AppendNumber(value);
            }
        }

    }
}

/*
 * Visual element for a menu button. The constructor attaches a dark shadow rectangle directly to
 * the element. It places a patterned background and the label inside a child render item, so only
 * the child moves. DoUpdate recolours the background and label according to focus and eases the
 * child sideways each frame. The element removes itself from its parent when the button is
 * removed, and plays the interaction sound on click.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quasar.GUI;
using Quasar.GUI.Controls.GroupControls;
using Quasar.Global;
using Quasar.Input;
using Quasar.Meshes.Text;
using Quasar.Textures;
using Quasar.Meshes;
using Quasar.Shaders;
using Quasar.Scenes;
using Quasar;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Template;
using Quasar.Language;

namespace AvatAAAH.Template
{
    public class MenuButtonItem : GroupControlElement
    {

        private Button button;
        protected TextMesh text;
        private BorderedRectangle bgMesh, shadowMesh;

        private RenderItem item;

        public MenuButtonItem(Button button)
            : base(button)
        {
            item =  new RenderItem();
            // Both rectangles use a border width of 16 on all four sides.
            float[] b = new float[] { 16, 16, 16, 16 };
            shadowMesh = new BorderedRectangle(TextureManager.Textures["HUD/HUDSmall"], new Vector2(button.Size.X, button.Size.Y), b);
            // The offset is (-20, half height + 0.5), so a 300×60 button gives (-20, 30.5). The
            // background reuses this offset and size.
            shadowMesh.Offset = (button.Size * new Vector2(0,0.5f)) + new Vector2(-20,0.5f);
            shadowMesh.Shader = ShaderManager.Shaders["GUI"];
            shadowMesh.Diffuse = Vector3.Zero;
            addMesh(shadowMesh);
            bgMesh = new BorderedRectangle(TextureManager.Textures["HUD/HUDSmall"], shadowMesh.Size, b);
            bgMesh.Offset = shadowMesh.Offset;
            bgMesh.FirstMaterial.SetTexture(1, TextureManager.Textures["HUD/HUDPattern2"]);
            bgMesh.FirstMaterial.AddFloatParameter(40);
            bgMesh.FirstMaterial.AddFloatParameter(40);
            bgMesh.Shader = ShaderManager.Shaders["HUDRectangle"];
            item.addMesh(bgMesh);
            text = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(1, Vector2.Zero, HorizontalAlignment.Left), 30, true);
            // The label sits at (-half width, half height + 6), so a 300×60 button gives (-150,
            // 36).
            text.Offset = new Vector2(-button.Size.X * .5f, (button.Size.Y * .5f)+6);
            text.Text = button.Text;
            text.Alpha = 0.8f;
            text.Scale = 1;
            item.addMesh(text);
            addChild(item);

            this.button = button;
            button.OnInteraction += OnInteraction;
            button.OnRemoved += OnRemoved;
        }

        private void OnRemoved(Control c)
        {
            if (Parent != null)
            {
                Parent.removeChild(this);
            }
        }
        protected virtual void OnInteraction(Button buttonPressed, PlayerIndex whoPressed)
        {
            //Control the button click
            GameTemplate.InteractionAudio.Start();
        }

        protected override void DoUpdate()
        {
            
            // Unfocused: grey background, white label, and the child eases back to the origin.
            if (!button.Focused)
            {
                bgMesh.Diffuse = new Vector3(.5f);
                text.FirstMaterial.Diffuse = Vector3.One;
                // A Lerp factor of 0.15 closes 15% of the remaining gap per update. When focused
                // and starting from 0, the x offset goes 2.25, then 4.16, approaching 15.
                item.Transform.Translation = Vector3.Lerp(item.Transform.Translation, Vector3.Zero, 0.15f);
            }
            else
            {
                // Focused: cyan-tinted background and black label.
                bgMesh.Diffuse = new Vector3(.7f,1f,1f);
                text.FirstMaterial.Diffuse = Vector3.Zero;
                item.Transform.Translation = Vector3.Lerp(item.Transform.Translation, new Vector3(15,0,0), 0.15f);

            }
            base.DoUpdate();
        }

        public Element Element
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Unhooking stops the button's events from calling into a disposed element. The null check
        /// lets Dispose run more than once.
        /// </summary>
        public override void Dispose()
        {
            if (button != null)
            {
                button.OnInteraction -= OnInteraction;
                button.OnRemoved -= OnRemoved;
            }
            button = null;
            base.Dispose();
        }
    }
}

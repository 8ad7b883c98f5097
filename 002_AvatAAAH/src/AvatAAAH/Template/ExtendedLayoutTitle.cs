using Microsoft.Xna.Framework;
using Quasar;
using Quasar.GameUtils.Template;
using Quasar.GUI;
using Quasar.Meshes.Text;
using Quasar.Global;
using Quasar.Meshes;

namespace AvatAAAH.Template
{
    /// <summary>
    /// A title item showing the title of a layout on a dark bar, sliding into place.
    /// </summary>
    class ExtendedLayoutTitle : RenderItem
    {
        private TextMesh text;
        private BorderedRectangle bg;
        private Layout layout;
        private Vector3 targetPos;

        public ExtendedLayoutTitle(Layout layout)
        {
            float[] enslargements = new float[] { 16f, 16f, 16f, 16f };
            bg = new BorderedRectangle(TextureManager.Textures["HUD/HUD"], new Vector2(512,
                GameTemplate.TitleFont.FontInfo.LineHeight*0.65f), enslargements);
            bg.Diffuse = Vector3.Zero;
            bg.Offset = new Vector2(bg.Size.X*0.47f, -GameTemplate.TitleFont.FontInfo.LineHeight*0.25f);
            addMesh(bg);
            text = new TextMesh(GameTemplate.TitleFont,
                new TextDrawProperties(1, Vector2.Zero, HorizontalAlignment.Left), 50, true);
            // Slides the title of a layout in from the left and holds it near the top-left of the
            // screen. The title sits on a dark 512-wide bar offset to the right of the item's
            // origin, so the text starts at the bar's left side. The item starts 5% of the GUI
            // width left of its target. Each update then closes 10% of the remaining gap, so it
            // eases into place.
            targetPos = new Vector3(-Engine.GUIWidth * 0.45f + 0.5f, Engine.GUIHeight*0.35f + 0.5f, 0);
            Transform.Translation = targetPos - new Vector3(Engine.GUIWidth*0.05f, 0, 0);
            this.layout = layout;
            // The title is read once here, so later changes to layout.Title are not shown.
            text.Text = layout.Title;
            addMesh(text);
            text.Diffuse = GameTemplate.TitleColor;
        }

        protected override void DoUpdate()
        {
            Transform.Translation = Vector3.Lerp(Transform.Translation, targetPos, 0.1f);
            base.DoUpdate();
        }
    }
}

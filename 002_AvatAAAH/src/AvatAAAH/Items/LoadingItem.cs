/*
 * Makes one render item from two meshes: a bordered HUD rectangle, 320 wide and 80% of the title
 * font's line height tall, and the centred, translated title-font text over it. The item is placed
 * right of and below the GUI centre, and each update only changes the text's alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Quasar;
using Quasar.Global;
using Quasar.GameUtils.Template;
using Quasar.Language;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.Shaders;
using Quasar.Textures;

namespace AvatAAAH.Items {
    // The loading screen: "LOADING" on a HUD panel in the lower right corner, pulsing while the stage loads.
    class LoadingItem : RenderItem {
        private TextMesh text;
        private BorderedRectangle bg;

        public LoadingItem() {
            // 16-unit borders on all four sides of the panel texture.
            float[] border = new float[] { 16, 16, 16, 16 };
            bg = new BorderedRectangle(TextureManager.Textures["HUD/HUDSmall"], new Vector2(320, GameTemplate.TitleFont.FontInfo.LineHeight * 0.8f), border);
            bg.FirstMaterial.SetTexture(1, TextureManager.Textures["HUD/HUDPattern2"]);
            bg.FirstMaterial.AddFloatParameter(40);
            bg.FirstMaterial.AddFloatParameter(40);
            bg.Shader = ShaderManager.Shaders["HUDRectangle"];
            bg.Diffuse = new Vector3(.5f);
            addMesh(bg);

            text = new TextMesh(GameTemplate.TitleFont, new TextDrawProperties(1, HorizontalAlignment.Center), 32, false);
            text.Text = "LOADING".Translate();
            text.Diffuse = GameTemplate.TitleColor;
            addMesh(text);

            // On a 1280x720 GUI this is (409.6, -273.6), since the origin is the screen centre.
            Transform.Translation = new Vector3(Engine.GUIWidth * 0.32f, -Engine.GUIHeight * 0.38f, 0);
        }

        protected override void DoUpdate() {
            // The alpha swings between 0.5 and 1.0; sin of 6 * seconds repeats about every 1.05 s.
            text.Alpha = 0.75f + 0.25f * (float)Math.Sin(Timer.DefaultTimer.TotalTimeSeconds * 6f);
            base.DoUpdate();
        }
    }
}

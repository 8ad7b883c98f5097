/*
 * Builds a bordered HUD panel from a layout rectangle. It uses the HUDSmall texture with borders
 * of 16 on each side, takes its size and offset from the layout, and adds a second pattern texture
 * in slot 1, two float parameters of 40 and the HUDRectangle shader.
 */
using Quasar;
using Quasar.Global;
using Quasar.Meshes;
using Quasar.Shaders;

namespace AvatAAAH.Template.Controls {
    // The HUD panel (as HUDLabel's background) filling a layout rectangle; LobbyItem's player slots.
    class HUDDetailRectangle : BorderedRectangle {
        private static readonly float[] Border = new float[] { 16, 16, 16, 16 };

        public HUDDetailRectangle(LayoutData layout)
            : base(TextureManager.Textures["HUD/HUDSmall"], layout.Size, Border) {
            Offset = layout.Position;
            FirstMaterial.SetTexture(1, TextureManager.Textures["HUD/HUDPattern2"]);
            FirstMaterial.AddFloatParameter(40);
            FirstMaterial.AddFloatParameter(40);
            Shader = ShaderManager.Shaders["HUDRectangle"];
        }
    }
}

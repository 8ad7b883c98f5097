/*
 * Shows the status of joining an invited game. JoinGameStatus is a control with the type name
 * JoinGame that adds no input handling of its own. JoinGameStatusItem draws a fixed translated
 * JOINING text, right- and bottom-aligned in a box whose width is 30% of the GUI width plus the
 * template's button width.
 */
using Microsoft.Xna.Framework;
using Quasar;
using Quasar.Global;
using Quasar.GUI;
using Quasar.GameUtils.Template;
using Quasar.Language;
using Quasar.Meshes.Text;

namespace AvatAAAH.Template.Controls {
    // Status of the join to an invited game (MultiplayerJoinGameSection does the joining).
    class JoinGameStatus : Control {
        public const string Type = "JoinGame";
        public override string ControlType { get { return Type; } }
        public JoinGameStatus(Layout layout) : base(layout) { }
    }

    class JoinGameStatusItem : RenderItem {
        TextBoxMesh statusText;
        JoinGameStatus status;
        public JoinGameStatusItem(JoinGameStatus status) {
            this.status = status;
            // Box offset is 0 across and -2.5% of the GUI width down; its height is half the GUI
            // height less 10.
            LayoutData ld = new LayoutData(new Vector2(0, -Engine.GUIWidth * 0.025f), new Vector2(Engine.GUIWidth * 0.3f + GameTemplate.Instance.GetButtonSize(null).X, Engine.GUIHeight * 0.5f - 10));
            statusText = new TextBoxMesh(GameTemplate.TitleFont, new TextBoxDrawProperties(HorizontalAlignment.Right, ld, 1, VerticalAlignment.Bottom), 64);
            statusText.Diffuse = GameTemplate.TitleColor;
            statusText.Text = "JOINING".Translate();
            addMesh(statusText);
        }
    }
}

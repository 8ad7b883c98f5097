/*
 * Shows quick-join progress as a single line of title-styled text. QuickJoinStatus is a bare
 * control identified by the "QuickJoin" type. QuickJoinStatusItem renders it and rewrites its text
 * on every update from the Online object's QuickJoinState.
 */
using AvatAAAH.Logic.Mode.Multiplayer;
using static AvatAAAH.Logic.Mode.Multiplayer.Online;
using Quasar;
using Quasar.GUI;
using Quasar.GameUtils.Logic.Mode;
using Quasar.Meshes.Text;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Quasar.Global;
using Quasar.GUI.Controls.GroupControls;
using Quasar.GameUtils.Game;
using Quasar.Language;
using Quasar.GameUtils.Template;

namespace AvatAAAH.Template.Controls {
    class QuickJoinStatus : Control {
        public const string Type = "QuickJoin";
        public override string ControlType { get { return Type; } }
        public QuickJoinStatus(Layout layout) : base(layout) { }
    }

    class QuickJoinStatusItem : RenderItem {
        TextBoxMesh statusText;
        QuickJoinStatus status;
        public QuickJoinStatusItem(QuickJoinStatus status) {
            this.status = status;
            // The text box is placed relative to the GUI size and the template's button width, and
            // is right- and bottom-aligned.
            LayoutData ld = new LayoutData(new Vector2(0, -Engine.GUIWidth * 0.025f), new Vector2(Engine.GUIWidth * 0.3f + GameTemplate.Instance.GetButtonSize(null).X, Engine.GUIHeight * 0.5f-10));
            statusText = new TextBoxMesh(GameTemplate.TitleFont, new TextBoxDrawProperties(HorizontalAlignment.Right, ld, 1, VerticalAlignment.Bottom), 64);
            statusText.Diffuse = GameTemplate.TitleColor;
            addMesh(statusText);
        }

        /// <summary>
        /// Nothing changes while Online is null. A state not listed here leaves the last text
        /// shown.
        /// </summary>
        protected override void DoUpdate() {
            MultiplayerPersistentGameData pd = GameManager.PersistentData as MultiplayerPersistentGameData;
            if (pd.Online != null) {
                switch (pd.Online.QuickJoinState) {
                    case QuickJoinStates.SearchingGames:
                        statusText.Text = "SEARCHING".Translate();
                        break;
                    case QuickJoinStates.TryingToJoin:
                        // The attempt count is shown one-based, so zero past attempts displays as
                        // attempt 1.
                        statusText.Text = string.Format("FOUND_{0}_JOINING_{1}".Translate(), pd.Online.QuickJoinFoundGames, pd.Online.QuickJoinAttempts + 1);
                        break;
                    case QuickJoinStates.CreatingGame:
                        statusText.Text = "CREATING_GAME".Translate();
                        break;
                }
            }
            base.DoUpdate();
        }
    }
}

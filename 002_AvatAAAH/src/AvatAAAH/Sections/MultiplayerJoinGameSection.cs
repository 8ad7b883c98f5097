/*
 * Shows a joining status screen and joins the session from an accepted invite through TaskManager.
 * JoinInvited stores the outcome in success and error, and JoinFinished reads them afterwards. On
 * success the game moves to the multiplayer lobby. On failure it shows a translated error dialog;
 * confirming it resets Online and returns to multiplayer mode select. MainLoop sets the gamer's
 * presence on every frame.
 */
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Network;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Tasks;
using Quasar.GUI;
using Quasar.Language;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Template;
using AvatAAAH.Template.Controls;

namespace AvatAAAH.Sections {
    class MultiplayerJoinGameSection: GUISection {
        /// <summary>
        /// Status control added to the layout while the join runs.
        /// </summary>
        private JoinGameStatus joinGameStatus;
        private bool success;
        /// <summary>
        /// Filled as an out value by JoinInvited and read only when success is false.
        /// </summary>
        private SessionJoinError error;

        public MultiplayerJoinGameSection():base(ExtendedGameState.MultiplayerJoinInvited,new Layout("Garage",LanguageManager.Texts["MULTIPLAYER_TITLE"],ExtendedGameTemplate.Template)) {
            joinGameStatus=new JoinGameStatus(Layout);
            Layout.AddControl(joinGameStatus);
            // The join is posted as a task, and JoinFinished is given as the callback that reacts
            // to its result.
            TaskManager.Post(JoinInvited,null,JoinFinished);
        }

        private void JoinInvited(object parameters) {
            MultiplayerPersistentGameData persistentData=(MultiplayerPersistentGameData)GameManager.PersistentData;
            success=persistentData.Online.JoinInvited(out error);
        }

        private void JoinFinished(object parameters) {
            if(success) {
                BaseGame.Instance.NextGameSection=new MultiplayerLobbySection();
                return;
            }
            string errorText;
            // Any error other than SessionFull or SessionNotJoinable, including SessionNotFound,
            // shows the not-found text through the default label.
            switch(error) {
                case SessionJoinError.SessionFull:
                    errorText="ERROR_SESSION_FULL".Translate();
                    break;
                default:
                case SessionJoinError.SessionNotFound:
                    errorText="ERROR_SESSION_NOT_FOUND".Translate();
                    break;
                case SessionJoinError.SessionNotJoinable:
                    errorText="ERROR_SESSION_NOT_JOINABLE".Translate();
                    break;
            }
            Layout.ShowDialog("ERROR".Translate(),errorText,DialogOptions.Ok,OnErrorConfirm);
        }

        private void OnErrorConfirm(DialogResult result,PlayerIndex whoPressed) {
            MultiplayerPersistentGameData persistentData=(MultiplayerPersistentGameData)GameManager.PersistentData;
            // Online is reset before going back to mode select, so the failed join attempt does
            // not stay in the persistent data.
            persistentData.Online.Reset();
            BaseGame.Instance.NextGameSection=new MultiplayerModeSelectSection();
        }

        public override void MainLoop() {
            Player.SetPresence(GamerPresenceMode.AdventureMode);
            base.MainLoop();
        }
    }
}

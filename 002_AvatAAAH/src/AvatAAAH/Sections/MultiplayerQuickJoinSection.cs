/*
 * Shows a status screen while a quick join runs as a TaskManager task. Search saves the result of
 * Online.QuickJoin in success, and SearchFinished reads it. On success the game moves to the
 * multiplayer lobby. On failure an error dialog appears; confirming it resets Online and returns
 * to mode select. Presence is set on every frame.
 */
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Tasks;
using Quasar.GUI;
using Quasar.Language;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Template;
using AvatAAAH.Template.Controls;

namespace AvatAAAH.Sections {
    class MultiplayerQuickJoinSection: GUISection {
        private QuickJoinStatus quickJoinStatus;
        /// <summary>
        /// Written by Search and read by SearchFinished, so the join has to finish before the
        /// callback runs.
        /// </summary>
        private bool success;

        public MultiplayerQuickJoinSection():base(ExtendedGameState.MultiplayerQuickJoin,new Layout("Garage",LanguageManager.Texts["MULTIPLAYER_TITLE"],ExtendedGameTemplate.Template)) {
            quickJoinStatus=new QuickJoinStatus(Layout);
            Layout.AddControl(quickJoinStatus);
            TaskManager.Post(Search,null,SearchFinished);
        }

        private void Search(object parameters) {
            MultiplayerPersistentGameData persistentData=(MultiplayerPersistentGameData)GameManager.PersistentData;
            success=persistentData.Online.QuickJoin();
        }

        private void SearchFinished(object parameters) {
            if(success) {
                BaseGame.Instance.NextGameSection=new MultiplayerLobbySection();
                return;
            }
            // Quick join gives only a yes or no result, so a single generic error text is shown.
            Layout.ShowDialog("ERROR".Translate(),"ERROR_QUICK_JOIN".Translate(),DialogOptions.Ok,OnErrorConfirm);
        }

        private void OnErrorConfirm(DialogResult result,PlayerIndex whoPressed) {
            MultiplayerPersistentGameData persistentData=(MultiplayerPersistentGameData)GameManager.PersistentData;
            persistentData.Online.Reset();
            BaseGame.Instance.NextGameSection=new MultiplayerModeSelectSection();
        }

        public override void MainLoop() {
            Player.SetPresence(GamerPresenceMode.AdventureMode);
            base.MainLoop();
        }
    }
}

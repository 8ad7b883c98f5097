/*
 * Holds the state that lasts across rounds of a multiplayer game, including an optional online
 * session object. InitOnline replaces any existing session, disposing the old one first.
 * DisposeOnline drops the session. Update forwards to the session each frame after the base
 * update. Each new round gets a fresh MultiplayerGameData built from this object.
 */
using Quasar.GameUtils.Logic.Mode;
using Microsoft.Xna.Framework;
using Quasar.Meshes.Text;
using Quasar.GameUtils.Template;
using Quasar.Audios;
using AvatAAAH.Scenes;
using Quasar.Particles;
using Quasar;
using Quasar.Elements;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;
using Microsoft.Xna.Framework.Graphics;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Game;
using Quasar.Input;
using Quasar.Language;
using Quasar.GameUtils.Logic;
using Quasar.GameUtils.Network;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Items.Game;

namespace AvatAAAH.Logic.Mode.Multiplayer {
    class MultiplayerPersistentGameData : SimplePersistentGameData<MultiplayerGameSetup> {
        Online online;

        public MultiplayerPersistentGameData(MultiplayerGameSetup setup) : base(setup) {
        }

        public Online Online {
            get{ return online; }
        }

        public bool IsOnline {
            // Being online needs both a session object and that session reporting itself Active.
            get { return online != null && online.Active; }
        }

        public void InitOnline(SessionType networkType) {
            if (online != null) {
                online.Dispose();
            }
            online = new Online(this, networkType);
        }

        public void DisposeOnline() {
            if (online != null) {
                online.Dispose();
                online = null;
            }
        }

        protected override GameData DoPrepareNextRound() {
            return new MultiplayerGameData(this);
        }

        public override void Update() {
            base.Update();
            if (online != null) {
                online.Update();
            }
        }

        public override void Dispose() {
            // The online session is released before the base class's own cleanup.
            DisposeOnline();
            base.Dispose();
        }
    }
}

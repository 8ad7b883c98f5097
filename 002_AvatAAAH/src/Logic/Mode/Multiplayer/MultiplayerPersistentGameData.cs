using Quasar.GameUtils.Logic.Mode;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Menu.GUI;
using Quasar.Behaviors;
using Quasar.Meshes.Text;
using Quasar.GameUtils.Template;
using Quasar.Graphs;
using Quasar.Graphs.Animators;
using Quasar.Graphs.Resolvers;
using Quasar.Audios;
using AvatAAAH.Scenes;
using Quasar.Particles;
using Quasar;
using Quasar.Audios.EventAudio;
using Quasar.Elements;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;
using Microsoft.Xna.Framework.Graphics;
using Quasar.GameUtils.Templates.Eagle.System;
using Quasar.GameUtils.Shared.Player;
using Quasar.GameUtils.XLive.Achievements;
using Quasar.GameUtils.GUI;
using Quasar.Exceptions;
using Quasar.GameUtils.Player;
using Quasar.XLive.Player;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Player.Local;
using Quasar.Input;
using Quasar.Language;
using Quasar.GameUtils.Logic;
using Quasar.Prefab;
using Quasar.GameUtils.Display;
using Quasar.Structures;
using Quasar.Meshes.Text.DynamicText;
using Quasar.Meshes.Text.FormattedText;
using Quasar.GameUtils.Prefab;
using Quasar.GameUtils.Network;
using Quasar.Network;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Items.Game;
using Quasar.GameUtils.Network.LevelStreaming.Static;

namespace AvatAAAH.Logic.Mode.Multiplayer {
    class MultiplayerPersistentGameData : SimplePersistentGameData<MultiplayerGameSetup> {
        Online online;

        public MultiplayerPersistentGameData(MultiplayerGameSetup setup) : base(setup) {
        }

        public Online Online {
            get{ return online; }
        }

        public bool IsOnline {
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
            DisposeOnline();
            base.Dispose();
        }
    }
}

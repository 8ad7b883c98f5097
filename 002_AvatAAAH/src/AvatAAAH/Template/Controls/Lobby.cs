/*
 * Runs the online lobby as a menu control. Each Update marks every local gamer ready while the
 * session is in the lobby and keeps the selected index within the player count. It also drives a
 * countdown of CountdownTime that calls Online.BeginLoad when it runs out. On the first stage only
 * a START press starts the countdown, and CanStart requires the host. On later stages the
 * countdown starts by itself once CanStart holds. It is dropped whenever CanStart stops holding or
 * the data is no longer online.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;
using Quasar.GUI;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Network;
using Quasar.Input;
using AvatAAAH.Logic.Mode.Multiplayer;

namespace AvatAAAH.Template.Controls {
    // The online lobby: lists the session's gamers, marks this machine's gamers ready, lets the host start the first
    // stage with START (a countdown, then Online.BeginLoad); the next stages start by the same countdown as soon as
    // everyone is back in the lobby and ready. Up/Down select a gamer, X sends party invites, B cancels.
    class Lobby : Control {
        public const string Type = "Lobby";
        public override string ControlType { get { return Type; } }

        /// <summary>
        /// Countdown length, in the same units as Timer.DefaultTimer.LastInterval, which Update
        /// subtracts from it.
        /// </summary>
        public const int CountdownTime = 3000;

        private int currentIndex;
        private bool onCountdown;
        private int countdownTimeLeft;

        public Lobby(Layout layout) : base(layout) { }

        public event Action OnCancel;

        public int CurrentIndex { get { return currentIndex; } }
        public bool IsOnCountdown { get { return onCountdown; } }
        public int CountdownTimeLeft { get { return countdownTimeLeft; } }

        private Online Online {
            get {
                MultiplayerPersistentGameData data = GameManager.PersistentData as MultiplayerPersistentGameData;
                // Null when the persistent data is not multiplayer data or is not online; Update
                // and HandleInput treat null as no lobby.
                return data != null && data.IsOnline ? data.Online : null;
            }
        }

        public INetworkGamer GetGamer(int index) {
            Online online = Online;
            // Returns null for an out-of-range index instead of asking Online.
            if (online == null || index < 0 || index >= online.PlayerNumber) return null;
            return online.GetNetworkGamer(index);
        }

        private bool CanStart(Online online) {
            // All four must hold: this machine hosts, the session is in the lobby, more than one
            // player is present and everyone is ready.
            return online.IsHost && online.SessionState == SessionState.Lobby && online.PlayerNumber > 1 && online.EveryoneReady;
        }

        public override void Update() {
            Online online = Online;
            if (online == null) {
                onCountdown = false;
                return;
            }
            if (online.SessionState == SessionState.Lobby) {
                for (int i = 0; i < online.LocalGamerCount; i++) {
                    ILocalNetworkGamer gamer = online.GetLocalGamer(i);
                    // Local readiness is set automatically, so EveryoneReady only waits on the
                    // other machines' gamers.
                    if (!gamer.IsReady) gamer.IsReady = true;
                }
            }
            if (currentIndex >= online.PlayerNumber) {
                // Clamps after players leave: with 3 players and index 4 the index becomes 2, and
                // with no players it becomes 0.
                currentIndex = Math.Max(0, online.PlayerNumber - 1);
            }
            if (!onCountdown) {
                // Later stages need no START press: the countdown begins as soon as everyone is
                // back in the lobby and ready.
                if (!online.IsFirstStage && CanStart(online)) {
                    StartCountdown();
                }
                return;
            }
            // Checked every frame, so a gamer leaving or losing readiness cancels the countdown;
            // any later start begins again from the full CountdownTime.
            if (!CanStart(online)) {
                onCountdown = false;
                return;
            }
            countdownTimeLeft -= Timer.DefaultTimer.LastInterval;
            if (countdownTimeLeft <= 0) {
                // Cleared before BeginLoad so the load is requested only once.
                onCountdown = false;
                online.BeginLoad();
            }
        }

        private void StartCountdown() {
            onCountdown = true;
            countdownTimeLeft = CountdownTime;
        }

        public override bool HandleInput() {
            Online online = Online;
            PlayerIndex who;
            if (InputManager.MenuCancel(out who)) {
                if (OnCancel != null) OnCancel();
                return true;
            }
            // Navigation, invites and START need an online session; cancel works without one.
            if (online == null) return false;
            if (InputManager.MenuPressed(Buttons.DPadUp, out who)) {
                // Wraps like the selection in FindGames: with 4 players, index 0 moves to 3.
                currentIndex = (currentIndex + online.PlayerNumber - 1) % online.PlayerNumber;
                return true;
            }
            if (InputManager.MenuPressed(Buttons.DPadDown, out who)) {
                currentIndex = (currentIndex + 1) % online.PlayerNumber;
                return true;
            }
            if (InputManager.MenuPressed(InputManager.MenuInputCodes.FriendRequest, out who)) {
                online.SendPartyInvites(who);
                return true;
            }
            if (InputManager.MenuPressed(InputManager.MenuInputCodes.MenuStart, out who)) {
                // START is consumed even when it cannot start the countdown, for example on a
                // client or on a later stage.
                if (!onCountdown && online.IsFirstStage && CanStart(online)) {
                    StartCountdown();
                }
                return true;
            }
            return false;
        }
    }
}

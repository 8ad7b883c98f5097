/*
 * Provides a menu control that searches for open online sessions and joins one, plus the render
 * item that lists them. FindGames posts each search and join through TaskManager with a work
 * method and a completion callback. The work method fills sessions or the join result, and the
 * callback sets the state that HandleInput and FindGamesItem read. A successful join raises
 * OnJoined, while a failed one switches to ErrorJoining and shows a translated error message.
 * FindGamesItem shows a status line for the current state and up to eight rows of host gamertag
 * and player count, marking the selected session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar;
using Quasar.Global;
using Quasar.GUI;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Network;
using Quasar.GameUtils.Tasks;
using Quasar.GameUtils.Template;
using Quasar.Input;
using Quasar.Language;
using Quasar.Meshes.Text;
using AvatAAAH.Logic.Mode.Multiplayer;

namespace AvatAAAH.Template.Controls {
    // The list of open games: searches on creation and on X, Up/Down select, A joins the selected game, B cancels.
    class FindGames : Control {
        public const string Type = "FindGames";
        public override string ControlType { get { return Type; } }

        public enum FindGamesState {
            Searching,
            Found,
            NotFound,
            Joining,
            ErrorJoining
        }

        private FindGamesState state;
        /// <summary>
        /// Replaced by a new list on each search; empty when Online.FindGames returns null.
        /// </summary>
        private List<IAvailableSession> sessions = new List<IAvailableSession>();
        /// <summary>
        /// Index into sessions of the highlighted game; reset to 0 whenever a search finishes.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Session captured by Join for DoJoin to use.
        /// </summary>
        private IAvailableSession joining;
        /// <summary>
        /// Written by DoJoin together with joinError and read by JoinFinished.
        /// </summary>
        private bool joined;
        private SessionJoinError joinError;

        public FindGames(Layout layout) : base(layout) {
            // A search starts as soon as the control is created, so the first state is Searching.
            Search();
        }

        public event Action<FindGames> OnJoined;
        public event Action<FindGames, PlayerIndex> OnCancel;

        public FindGamesState State { get { return state; } }
        public IList<IAvailableSession> Sessions { get { return sessions; } }
        public int CurrentIndex { get { return currentIndex; } }

        private Online Online {
            // The cast throws if the current persistent data is not multiplayer data.
            get { return ((MultiplayerPersistentGameData)GameManager.PersistentData).Online; }
        }

        private void Search() {
            state = FindGamesState.Searching;
            TaskManager.Post(DoSearch, null, SearchFinished);
        }

        private void DoSearch(object parameters) {
            IAvailableSessionCollection found = Online.FindGames();
            // A null result is turned into an empty list, so the rest of the code can rely on
            // sessions being non-null.
            sessions = found != null ? new List<IAvailableSession>(found.Sessions) : new List<IAvailableSession>();
        }

        private void SearchFinished(object parameters) {
            currentIndex = 0;
            // With 3 games found the state becomes Found and the first game is highlighted; with
            // none it becomes NotFound.
            state = sessions.Count > 0 ? FindGamesState.Found : FindGamesState.NotFound;
        }

        private void Join() {
            // Only reached from HandleInput after the sessions.Count check, so currentIndex is in
            // range.
            joining = sessions[currentIndex];
            state = FindGamesState.Joining;
            TaskManager.Post(DoJoin, null, JoinFinished);
        }

        private void DoJoin(object parameters) {
            joined = Online.TryJoin(joining, out joinError);
        }

        private void JoinFinished(object parameters) {
            // On success the state stays Joining and HandleInput stays blocked; OnJoined handlers
            // take over from here.
            if (joined) {
                if (OnJoined != null) OnJoined(this);
                return;
            }
            state = FindGamesState.ErrorJoining;
            string errorText;
            switch (joinError) {
                case SessionJoinError.SessionFull:
                    errorText = "ERROR_SESSION_FULL".Translate();
                    break;
                case SessionJoinError.SessionNotJoinable:
                    errorText = "ERROR_SESSION_NOT_JOINABLE".Translate();
                    break;
                // Any other error value shows the not-found text.
                default:
                    errorText = "ERROR_SESSION_NOT_FOUND".Translate();
                    break;
            }
            Layout.ShowMessage("ERROR".Translate(), errorText);
        }

        public override bool HandleInput() {
            PlayerIndex who;
            // Cancel is checked first, so it works even while searching or joining.
            if (InputManager.MenuPressed(InputManager.MenuInputCodes.MI_CANCEL, out who)) {
                if (OnCancel != null) OnCancel(this, who);
                return true;
            }
            // While a task runs, search, navigation and join are ignored, so HandleInput never
            // posts a second task before the first finishes.
            if (state == FindGamesState.Searching || state == FindGamesState.Joining) return false;
            // A new search is allowed in the Found, NotFound and ErrorJoining states.
            if (InputManager.MenuPressed(InputManager.MenuInputCodes.MI_ATTACK, out who)) {
                Search();
                return true;
            }
            if (sessions.Count == 0) return false;
            if (InputManager.MenuPressed(Buttons.DPadUp, out who)) {
                // Adding Count - 1 before the modulo wraps upward without going negative: with 5
                // sessions, index 0 moves to 4.
                currentIndex = (currentIndex + sessions.Count - 1) % sessions.Count;
                return true;
            }
            if (InputManager.MenuPressed(Buttons.DPadDown, out who)) {
                currentIndex = (currentIndex + 1) % sessions.Count;
                return true;
            }
            if (InputManager.MenuPressed(InputManager.MenuInputCodes.MI_CONFIRM, out who)) {
                Join();
                return true;
            }
            return false;
        }
    }

    // The search state and one line per open game: host gamertag and players; the selected one is marked.
    class FindGamesItem : RenderItem {
        /// <summary>
        /// Rows are created once, so sessions past the eighth have no row.
        /// </summary>
        private const int MaxRows = 8;

        class SessionRow : RenderItem {
            public TextMesh Text;
            public bool Selected;
            public SessionRow(float y) {
                Text = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(1, new Vector2(0, y), HorizontalAlignment.Left), 64, true);
                addMesh(Text);
            }
            /// <summary>
            /// Adds "&gt; " before the selected row's text; a hidden row adds nothing.
            /// </summary>
            public override void CollectText(List<string> lines) {
                if (!Visible) return;
                lines.Add((Selected ? "> " : "") + Text.Text);
            }
        }

        private FindGames findGames;
        private TextMesh status;
        private List<SessionRow> rows = new List<SessionRow>();

        public FindGamesItem(FindGames findGames) {
            this.findGames = findGames;
            Transform.Translation = new Vector3(-Engine.GUIWidth * 0.3f, Engine.GUIHeight * 0.2f, 0);
            status = new TextMesh(GameTemplate.TitleFont, new TextDrawProperties(1, HorizontalAlignment.Left), 64, true);
            status.Diffuse = GameTemplate.TitleColor;
            addMesh(status);
            float lineHeight = GameTemplate.StandardFont.FontInfo.LineHeight;
            for (int i = 0; i < MaxRows; i++) {
                // Rows start 1.5 lines below the status line and step down one line each: row 0 at
                // -1.5 line heights, row 1 at -2.5.
                SessionRow row = new SessionRow(-(i + 1.5f) * lineHeight);
                row.Visible = false;
                addChild(row);
                rows.Add(row);
            }
        }

        protected override void DoUpdate() {
            switch (findGames.State) {
                case FindGames.FindGamesState.Searching:
                    status.Text = "SEARCHING".Translate();
                    break;
                case FindGames.FindGamesState.NotFound:
                    status.Text = "NO_GAMES_FOUND".Translate();
                    break;
                case FindGames.FindGamesState.Joining:
                    status.Text = "JOINING".Translate();
                    break;
                // Found and ErrorJoining both show the found status; the error itself comes from
                // the message JoinFinished shows.
                default:
                    status.Text = "GAMES_FOUND".Translate();
                    break;
            }
            // Rows stay hidden during a search, while sessions may still hold the previous result.
            bool listed = findGames.State != FindGames.FindGamesState.Searching;
            for (int i = 0; i < rows.Count; i++) {
                SessionRow row = rows[i];
                row.Visible = listed && i < findGames.Sessions.Count;
                if (!row.Visible) continue;
                IAvailableSession session = findGames.Sessions[i];
                int players = session.CurrentGamerCount;
                // Capacity is current gamers plus open public and private slots: 2 gamers with 2
                // public and 0 private open slots show as 2/4.
                int total = players + session.OpenPublicGamerSlots + session.OpenPrivateGamerSlots;
                StringBuilder sb = row.Text.StringBuilder;
                // Clears the mesh's StringBuilder and rebuilds the text in place on every update.
                sb.Length = 0;
                sb.Append(session.HostGamertag);
                sb.Append("   ");
                sb.AppendNumber(players);
                sb.Append('/');
                sb.AppendNumber(total);
                sb.Append(' ');
                sb.Append("PLAYERS".Translate());
                row.Selected = i == findGames.CurrentIndex;
                row.Text.Diffuse = row.Selected ? GameTemplate.DialogTitleColor : Vector3.One;
            }
            base.DoUpdate();
        }
    }
}

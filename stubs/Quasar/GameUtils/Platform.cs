// Stand-in for the Quasar engine's platform services (not served) and for the Xbox LIVE sign-in, guide and
// billing services: players One..Four are signed in as Player1..Player4 (online allowed), the guide is never
// visible, pictures are blank. Billing: the game is a trial; TryBuy buys nothing; only a test's own call
// (XBLIGPlatformInterface.SetPurchasedForTests) switches it to paid.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quasar.GUI;

namespace Quasar.GameUtils.Game {
    public enum GamerPresenceMode {
        AtMenu,
        InGarage, Loading, AdventureMode
    }

    // A gamer with a gamertag (signed-in or network gamer).
    public interface IGamer {
        string Gamertag { get; }
    }

    public interface ISignedInGamer : IGamer {
        PlayerIndex PlayerIndex { get; }
    }

    public abstract class PlatformInterface {
        private static PlatformInterface instance;
        public static PlatformInterface Instance {
            get { return instance ?? (instance = new Quasar.GameUtils.XBLIG.Game.XBLIGPlatformInterface()); }
            protected set { instance = value; }
        }
        public abstract bool IsTrial { get; }
        public abstract bool IsGuideVisible { get; }
        public abstract void TryBuy(PlayerIndex playerIndex, Layout layout);
        public abstract void ShowSignIn(int panes, bool onlineOnly);
        public abstract void SendToFriends(PlayerIndex playerIndex, string message);
        public abstract ISignedInGamer GetGamer(PlayerIndex playerIndex);
    }
}

namespace Quasar.GameUtils.XBLIG.Game {
    using Quasar.GameUtils.Game;

    public class XBLIGPlatformInterface : PlatformInterface {
        private class SignedInGamer : ISignedInGamer {
            public SignedInGamer(PlayerIndex index) { PlayerIndex = index; }
            public PlayerIndex PlayerIndex { get; private set; }
            public string Gamertag { get { return Quasar.GameUtils.Player.Player.GetPlayerName(PlayerIndex); } }
        }

        private static bool purchased;
        private readonly Dictionary<PlayerIndex, ISignedInGamer> gamers = new Dictionary<PlayerIndex, ISignedInGamer>();

        public static void Init(XNAGame game) { Instance = new XBLIGPlatformInterface(); }

        // Tests only: switch the billing stand-in between trial (false, the default) and paid (true).
        public static void SetPurchasedForTests(bool isPurchased) { purchased = isPurchased; }

        public override bool IsTrial { get { return !purchased; } }
        public override bool IsGuideVisible { get { return false; } }
        /// <summary>
        /// TryBuy, ShowSignIn and SendToFriends ignore their arguments and do nothing here, whereas
        /// the Xbox guide would open the purchase, sign-in or message screen, so the trial never
        /// ends through TryBuy.
        /// </summary>
        public override void TryBuy(PlayerIndex playerIndex, Layout layout) { }
        public override void ShowSignIn(int panes, bool onlineOnly) { }
        public override void SendToFriends(PlayerIndex playerIndex, string message) { }
        public override ISignedInGamer GetGamer(PlayerIndex playerIndex) {
            ISignedInGamer gamer;
            if (!gamers.TryGetValue(playerIndex, out gamer)) gamers[playerIndex] = gamer = new SignedInGamer(playerIndex);
            return gamer;
        }
    }
}

namespace Quasar.GameUtils.Player {
    using Quasar.GameUtils.Game;

    public static class Player {
        private static Texture2D picture;
        public static GamerPresenceMode Presence { get; private set; }
        public static string GuestName { get { return "Guest"; } }

        public static void SetPresence(GamerPresenceMode mode) { Presence = mode; }
        /// <summary>
        /// Every index counts as signed in and is named "Player" plus its index plus one (One gives
        /// Player1), whereas a real sign-in check reports false for an empty slot and the real name
        /// is the gamertag.
        /// </summary>
        public static bool IsSignedIn(PlayerIndex playerIndex) { return true; }
        public static string GetPlayerName(PlayerIndex playerIndex) { return "Player" + ((int)playerIndex + 1); }
        public static Vector3 GetPlayerColor(PlayerIndex playerIndex) {
            switch (playerIndex) {
                case PlayerIndex.One: return new Vector3(0.2f, 0.8f, 0.2f);
                case PlayerIndex.Two: return new Vector3(0.2f, 0.4f, 1f);
                case PlayerIndex.Three: return new Vector3(1f, 0.3f, 0.2f);
                default: return new Vector3(1f, 0.85f, 0.2f);
            }
        }
        public static Texture2D GetPlayerPicture(PlayerIndex playerIndex) { return Picture(); }
        public static Texture2D GetPlayerPicture(IGamer gamer) { return Picture(); }
        private static Texture2D Picture() { return picture ?? (picture = Quasar.Global.Engine.BlankTexture()); }
    }
}

/*
 * Adds section ids to those of the base GameState enum, and numbers 17 and 19 are left out. These
 * values sit in the same switch statements as the cast GameState values, and C# rejects duplicate
 * case labels, so new ids must not match any GameState value used there.
 */
namespace AvatAAAH {
    static class ExtendedGameState {
        public const int Playing=11;
        public const int Loading=12;
        public const int Settings=13;
        public const int Extras=14;
        public const int HowToPlay=15;
        public const int OtherGames=16;

        public const int Credits=18;

        public const int Graphics=20;
        public const int GraphicsSettings=21;
        public const int WorldSelect=22;
        public const int Results=23;
        public const int PlayerSelect=24;

        public const int MultiplayerTypeSelect=25;
        public const int MultiplayerModeSelect=26;
        public const int MultiplayerFind=27;
        public const int MultiplayerQuickJoin=28;
        public const int MultiplayerLobby=29;
        public const int MultiplayerResults=30;

        public const int SinglePlayerResults=31;

        public const int HighScores=32;

        public const int MultiplayerJoinInvited=33;
    }
}

/*
 * Holds the game's tuning constants and small formulas that turn difficulty levels, landing grades
 * and lane indices into physics values, scores, screen offsets and colors.
 */
using AvatAAAH.Logic.Stage;
using Microsoft.Xna.Framework;

namespace AvatAAAH.Logic
{
    /// <summary>
    /// Describes different aspects of the game to use globally.
    /// </summary>
    static class GameGlobals
    {
        public const float PlatformHeight = 6.75f;
        public const int PlayerReappearTime = 500;
        public const float PlayerApproachBorderSpeed = 0.05f;
        public const int PlayerLaunchRopeTime = 500;

        public const float JumpPointDistanceToBorder = 0.25f;
        public const float SplatGravity = 2.5f;
        public const float RopeSpeed = 1.5f;

        public const int SinglePlayerWorldCount = 30;
        public const int JumpsPerWorld = 5;

        public const int ForcedJumpTime = 18000;

        public const float PlayerAirCorrectionSpeed = 7;

        public const float Land_PerfectDistance = 0.175f;
        public const float Land_GoodDistance = 0.5f;
        public const float Land_PoorBorderDistance = 0.15f;

        public const int SinglePlayerLives=3;
        public const int MaxExtraLives = 10;

        public const int MultiplayerInitialScore = 5;
        public const int MultiplayerTargetScore = 10;

        public static float Gravity(int gravityLevel)
        {
            // Grows linearly from 30: level 0 gives 30, and level 5 gives 35.5.
            return 30+1.1f*gravityLevel;
        }

        public static float Wind(int windLevel)
        {
            // Each level adds 0.275: level 4 gives 1.1, and a negative level gives negative wind.
            return 1.1f/4 * windLevel;
        }

        public static int LandScore(LandLevels landLevels)
        {
            switch (landLevels)
            {
                case LandLevels.Ok:
                    return 100;
                case LandLevels.Good:
                    return 250;
                case LandLevels.Perfect:
                    return 500;
                case LandLevels.Poor:
                    return 25;
                default:
                    // Failed, and any grade not listed, scores nothing.
                    return 0;
            }
        }

        public static float LaneOffset(int lane, int totalLanes)
        {
            // Centers the lanes around 0 at 5.5 units apart, with lane 0 on the positive side:
            // with 4 lanes, lane 0 is at 8.25 and lane 3 at -8.25, and a single lane sits at 0.
            return ((totalLanes - 1) / 2.0f - lane) * 5.5f;
        }

        public static Vector3 LaneColor(int lane)
        {
            switch (lane)
            {
                case 0:
                    return Vector3.UnitX;
                case 1:
                    return new Vector3(1, 1, 0);
                case 2:
                    return Vector3.UnitY;
                case 3:
                    return new Vector3(0, 0.375f, 1);
            }
            // Any lane number other than 0 to 3 reuses lane 0's red.
            return Vector3.UnitX;
        }

        public static int SinglePlayerNextLiveScore(int extraLivesObtained)
        {
            // With no extra lives obtained, the next one comes at 20000; after one it comes at
            // 40000.
            return 20000*(extraLivesObtained+1);
        }
    }
}

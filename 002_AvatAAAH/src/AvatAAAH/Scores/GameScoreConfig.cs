/*
 * Config section "Game_P2P" holding one boolean, P2P_Scores_Enabled, which defaults to true.
 * Gather copies GameScoreManager.EnableP2P into the item and Apply writes the item back, so the
 * setting round-trips between stored config and the score manager.
 */
using Quasar.GameUtils.Config;

namespace AvatAAAH.Scores
{
    public class GameScoreConfig : ConfigSection
    {
        private const string GAME_P2P = "Game_P2P";

        private const string P2P_SCORES_ENABLED = "P2P_Scores_Enabled";

        public bool P2PEnabled
        {
            get { return GetItem<bool>(P2P_SCORES_ENABLED).Value; }
            set { GetItem<bool>(P2P_SCORES_ENABLED).Value = value; }
        }

        public GameScoreConfig()
            : base(GAME_P2P)
        {
            AddItem(ConfigParameter.CreateBoolParameter(P2P_SCORES_ENABLED, true));
        }

        protected override void Gather()
        {
            GetItem<bool>(P2P_SCORES_ENABLED).Value = GameScoreManager.EnableP2P;
        }

        public override void Apply()
        {
            GameScoreManager.EnableP2P = GetItem<bool>(P2P_SCORES_ENABLED).Value;
        }
    }
}

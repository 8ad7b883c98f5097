/*
 * Holds the inputs a stage is built from: a multiplayer flag fixed at construction and a list of
 * player selections that grows one call at a time.
 */
using AvatAAAH.Logic.Mode.SinglePlayer;
using Quasar.GameUtils.Sections;
using System.Collections.Generic;

namespace AvatAAAH.Logic.Stage
{
    class StageParameters
    {
        private List<PlayerSelection> playerSelections = new List<PlayerSelection>();
        private bool isMultiplayer;

        public List<PlayerSelection> PlayerSelections { get { return playerSelections; } }
        public bool IsMultiplayer { get { return isMultiplayer; } }

        public StageParameters(bool isMultiplayer)
        {
            this.isMultiplayer = isMultiplayer;
        }

        /// <summary>
        /// Appends in call order, with no check for null or duplicate selections.
        /// </summary>
        public void AddSelection(PlayerSelection ps)
        {
            playerSelections.Add(ps);
        }
    }
}

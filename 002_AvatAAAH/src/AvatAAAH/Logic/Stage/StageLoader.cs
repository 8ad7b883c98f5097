/*
 * Shared instance that builds a new Stage from the StageParameters last assigned; those must be
 * set before LoadStage is called.
 */
using System;
using System.Linq;
using Quasar.GameUtils.Logic.Mode;

namespace AvatAAAH.Logic.Stage
{
    class StageLoader : IStageLoader
    {
        private static StageLoader instance = new StageLoader();
        public static StageLoader Instance
        {
            get { return StageLoader.instance; }
        }

        private StageParameters stageParameters;

        public StageParameters StageParameters
        {
            get { return stageParameters; }
            set { stageParameters = value; }
        }

        public IStage LoadStage()
        {
            Stage stage = new Stage(stageParameters.IsMultiplayer);

            // Selections are added in list order, and the lane count then equals the number of
            // selections.
            foreach (PlayerSelection selection in stageParameters.PlayerSelections)
            {
                stage.AddSelection(selection);
            }
            stage.SetLaneCount(stageParameters.PlayerSelections.Count);

            return stage;
        }
    }
}

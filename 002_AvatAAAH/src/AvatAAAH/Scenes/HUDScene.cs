/*
 * 2D overlay scene for a stage, showing the HUD, hurry-up, countdown and game-end items. The
 * tutorial item is added only when the jump manager is not in multiplayer.
 */
using AvatAAAH.Items.Game.HUD;
using AvatAAAH.Logic.Stage;
using Quasar.Scenes;

namespace AvatAAAH.Scenes
{
    class HUDScene : Scene2D
    {
		protected Stage stage;
		
		HUDItem hudItem;
		
        public HUDScene(Stage stage)
        {
			this.stage = stage;
            hudItem = new HUDItem(stage);
            Add (hudItem);
            Add (new HurryUpItem(stage));
			Add (new CountdownItem(stage));
            Add(new GameEndItem(stage));

            if (!stage.JumpManager.IsMultiplayer)
            {
                Add (new TutorialItem(stage));
            }
        }
    }
}

/*
 * Menu button element for a Selector. It keeps the base visuals but plays the selector sound
 * instead of the interaction sound, and also plays it on every value change. It rewrites the label
 * each frame as the selector text, a colon and the current option value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quasar.GUI.Controls;
using Quasar.GUI.Controls.GroupControls;
using Quasar.GameUtils.Template;
using Quasar.Input;
using Quasar.Language;

namespace AvatAAAH.Template {
	public class MenuSelectorItem : MenuButtonItem {
		private Selector selector;

		public MenuSelectorItem(Selector selector) : base(selector) {
			selector.OnChange += OnChange;
			this.selector = selector;
		}

		private void OnChange(Selector selectorChanged, int selection, string value) {
			//Control the click sounds of the selector
			GameTemplate.SelectorAudio.Start();
		}
		
		/// <summary>
		/// This override does not call the base, so the standard interaction sound is not played.
		/// </summary>
		protected override void OnInteraction(Button buttonPressed, PlayerIndex whoPressed) {
			//Control the click sounds of the selector
			GameTemplate.SelectorAudio.Start();
		}

		protected override void DoUpdate() {
			base.DoUpdate();
			
			// Setting Length to 0 clears the builder for reuse. For text Volume and value 5, the
			// label reads "Volume: 5".
			text.StringBuilder.Length = 0;
			text.StringBuilder.Append(selector.Text);
			text.StringBuilder.Append(": ");
			text.StringBuilder.Append(selector.CurrentOptionValue);
		}

		public override void Dispose() {
			if (selector != null) {
				selector.OnChange -= OnChange;
			}
			selector = null;
			base.Dispose();
		}
	}
}

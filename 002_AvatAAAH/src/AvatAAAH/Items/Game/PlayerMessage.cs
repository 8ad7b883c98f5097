/*
 * Shows short floating text messages for one player, using two reusable text slots in turn, so at
 * most two messages are visible at once. AddMessage shows a message at once or queues it with a
 * due time on the default timer. Each DoUpdate first animates the visible slots: it fades each one
 * in, then out, moves it along Y by the offset factor, and hides it after 1000 time units. It then
 * draws any queued messages that have come due. A third message reuses the oldest slot, replacing
 * its text and restarting its timer.
 */
using System;
using System.Collections.Generic;
using Quasar;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Stage;
using Microsoft.Xna.Framework;
using Quasar.Meshes.Text;
using Quasar.Global;
using Quasar.GameUtils.Template;

namespace AvatAAAH.Items.Game {
  class PlayerMessage : RenderItem {
    private class TextData {
      public TextMesh text;
      public RenderItem item;
      public long showTime;
    }

    /// <summary>
    /// A pool of two slots, filled in the constructor. nextText is the slot the next message will
    /// overwrite, cycling 0, 1, 0.
    /// </summary>
    TextData[] texts;
    int nextText = 0;

    /// <summary>
    /// Scales the vertical drift. The translation is elapsed / 1000 * offset, so with 1 a message
    /// moves about one unit on Y before it is hidden.
    /// </summary>
    float offset = 1f;

    public float Offset {
      set { offset = value; }
    }

    /// <summary>
    /// List of messages to be drawn in the future. Int is the DefaultTimer.TotalTime at which the message has to be written. String is the message
    /// This first message must be in the top, the second below it, etc.
    /// </summary>
    List<KeyValuePair<int, string>> pendingMessages = new List<KeyValuePair<int,string>>();

    public PlayerMessage(Player player) {
      texts = new TextData[2];
      for (int i = 0; i < 2; i++) {
        texts[i] = new TextData();
        texts[i].text = new TextMesh(GameTemplate.TitleFont, new Quasar.Meshes.Text.TextDrawProperties(0.011f, Quasar.Meshes.Text.HorizontalAlignment.Center), 50, true);
        // A lerp factor of 0.25 moves the colour a quarter of the way from white toward the lane
        // colour.
        if (player.Stage.JumpManager.IsMultiplayer) {
          texts[i].text.Diffuse = Vector3.Lerp(Vector3.One, GameGlobals.LaneColor(player.Selection.Lane), 0.25f);
        }
        texts[i].item = new RenderItem(texts[i].text);
        texts[i].item.Visible = false;
        texts[i].showTime = 0;

        addChild(texts[i].item);
      }
    }

    /// <summary>
    /// The offset parameter here is a delay in TotalTime units and hides the drift field. Zero
    /// draws at once. Any other value, negative included, is queued as due at TotalTime + offset,
    /// and a negative delay comes due on the next update.
    /// </summary>
    public void AddMessage(string text, int offset) {
      if (offset == 0) {
        DrawMessage(text);
      } else {
        pendingMessages.Add(new KeyValuePair<int, string>((int)(Timer.DefaultTimer.TotalTime + offset), text));
      }
    }

    /// <summary>
    /// Advances the ring index before filling the slot, so when both slots are busy the older
    /// message is overwritten. Alpha keeps whatever value the slot last had, and DoUpdate damps it
    /// toward 1 from there.
    /// </summary>
    public void DrawMessage(string text) {
      TextData td = texts[nextText];
      TextMesh myTexts = td.text;

      nextText = (nextText + 1) % texts.Length;

      myTexts.Text = text;

      td.showTime = Timer.DefaultTimer.TotalTime;

      td.item.Visible = true;

      td.item.Transform.Translation = new Vector3(0f, 0f, 0f);
    }

    protected override void DoUpdate() {
      for (int i = 0; i < texts.Length; i++) {
        TextData td = texts[i];

        if (td.item.Visible) {
          // Before 750 the alpha is eased toward 1, and from 750 to 1000 toward 0. After that the
          // slot is hidden.
          int timeElapsed = (int)(Timer.DefaultTimer.TotalTime - td.showTime);
          if (timeElapsed > 1000) {
            td.item.Visible = false;
          } else {
            if (timeElapsed < 750) {
              td.text.Alpha = GameMath.Damping(td.text.Alpha, 1f, 0.94f);
            } else {
              td.text.Alpha = GameMath.Damping(td.text.Alpha, 0f, 0.92f);
            }
            td.item.Transform.Translation = new Vector3(0, ((float)timeElapsed) / 1000f *offset, 0f);
          }
        }
      }

      // Due messages are drawn in list order. The index is stepped back after RemoveAt so the
      // element shifted into this place is not skipped. If three come due in the same frame, the
      // third overwrites the first.
      for (int i = 0; i < pendingMessages.Count; i++) {
        KeyValuePair<int, string> pair = pendingMessages[i];

        if (pair.Key <= Timer.DefaultTimer.TotalTime) {
          DrawMessage(pendingMessages[i].Value);
          pendingMessages.RemoveAt(i--);
        }
      }

      base.DoUpdate();
    }
  }
}

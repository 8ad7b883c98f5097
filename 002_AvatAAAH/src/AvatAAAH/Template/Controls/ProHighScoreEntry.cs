/*
 * Groups the text meshes for one high-score row: position, gamertag, score and level.
 */
using Quasar.Meshes.Text;

namespace AvatAAAH.Template.Controls {
    struct ProHighScoreEntry {
        public TextMesh pos;
        public TextMesh gamertag;
        public TextMesh score;
        public TextMesh level;
    }
}

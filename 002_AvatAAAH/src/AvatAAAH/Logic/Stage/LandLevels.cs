/*
 * Landing grades, ordered from Failed (0) up to Perfect (4).
 */
namespace AvatAAAH.Logic.Stage {
    enum LandLevels {
        Failed, Poor, Ok, Good, Perfect
    }
}

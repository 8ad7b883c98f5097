// Stand-in for the Quasar engine (not served): Quasar.GameUtils.XBLIG.Avatar, and for the avatar types of
// Microsoft.Xna.Framework.GamerServices (absent from MonoGame 3.8). Avatars are blank meshes that keep their
// description, expression and current animation; nothing is drawn or animated.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Quasar.Global;
using Quasar.Meshes;

namespace Microsoft.Xna.Framework.GamerServices {
    /// <summary>
    /// Imitates the XNA avatar types and a Quasar avatar mesh. An Avatar only records the last
    /// animation started. Gender-neutral presets are turned into built-in presets by body type, for
    /// example Happy becomes MaleLaugh or FemaleLaugh. AvatarDescriptionManager gives a random body
    /// type and a height from 1.6 to 1.9, while every other description source gives the default
    /// male of height 1.75.
    /// </summary>
    public enum AvatarBodyType { Female, Male }

    public class AvatarDescription {
        public AvatarDescription() : this(AvatarBodyType.Male, 1.75f) { }
        public AvatarDescription(AvatarBodyType bodyType, float height) { BodyType = bodyType; Height = height; }
        public AvatarBodyType BodyType { get; }
        public float Height { get; }
    }

    public enum AvatarAnimationPreset {
        Celebrate, Clap, Stand0, Stand1,
        MaleIdleLookAround, MaleLaugh, FemaleLaugh, MaleAngry, FemaleAngry, MaleYawn, FemaleYawn
    }

    public class AvatarAnimation {
        public AvatarAnimation(AvatarAnimationPreset preset) { Preset = preset; }
        public AvatarAnimationPreset Preset { get; }
        public TimeSpan CurrentPosition { get; private set; }
        /// <summary>
        /// The loop argument is ignored, so the position only grows. In XNA, loop decides whether
        /// the position wraps back to the start once it passes the animation's end.
        /// </summary>
        public void Update(TimeSpan elapsed, bool loop) { CurrentPosition += elapsed; }
    }

    public enum AvatarEye { Neutral, Happy, Sad, Angry, Sheepish, LookLeft, LookDown }
    public enum AvatarEyebrow { Neutral, Raised, Sad, Angry }
    public enum AvatarMouth { Neutral, Happy, Sad, Laughing, Shocked, PhoneticAi }

    public struct AvatarExpression {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
        public AvatarMouth Mouth { get; set; }
    }
}

namespace Quasar.GameUtils.XBLIG.Avatar {
    public enum AvatarGenderNeutralAnimationPreset { DefaultIdle, Happy, Angry, Pleased, Relieved, Excited, Listless }

    public class AvatarColladaAnimation {
        public AvatarColladaAnimation() { }
        public AvatarColladaAnimation(AvatarColladaAnimation source) { Name = source == null ? null : source.Name; }
        public string Name { get; set; }
    }

    public class Avatar : Mesh, IDisposable {
        public enum AnimationType { None, BuiltInPresetA, ColladaAnimation }

        public Avatar() : this(new AvatarDescription()) { }
        public Avatar(PlayerIndex playerIndex, bool useDefault) : this(AvatarUtils.GetAvatarDescription(playerIndex)) { }
        public Avatar(AvatarDescription description) { Description = description ?? new AvatarDescription(); }

        public AvatarDescription Description { get; private set; }
        public AvatarBodyType BodyType { get { return Description.BodyType; } }
        public void ChangeDescription(AvatarDescription description) { Description = description ?? new AvatarDescription(); }
        public AvatarExpression Expression { get; set; }
        public bool UpdateAnimation { get; set; } = true;
        public Timer Timer { get; set; } = Timer.DefaultTimer;
        public AnimationType CurrentAnimationType { get; private set; }
        public AvatarAnimationPreset CurrentAnimationPreset { get; private set; }
        public AvatarColladaAnimation CurrentColladaAnimation { get; private set; }
        public bool Loop { get; private set; }

        public static AvatarAnimationPreset GetBuiltInPresetFromGenderNeutralPreset(AvatarGenderNeutralAnimationPreset preset, AvatarBodyType bodyType) {
            bool male = bodyType == AvatarBodyType.Male;
            switch (preset) {
                case AvatarGenderNeutralAnimationPreset.Happy: return male ? AvatarAnimationPreset.MaleLaugh : AvatarAnimationPreset.FemaleLaugh;
                case AvatarGenderNeutralAnimationPreset.Angry: return male ? AvatarAnimationPreset.MaleAngry : AvatarAnimationPreset.FemaleAngry;
                case AvatarGenderNeutralAnimationPreset.Pleased: return AvatarAnimationPreset.Clap;
                case AvatarGenderNeutralAnimationPreset.Relieved: return AvatarAnimationPreset.Stand1;
                case AvatarGenderNeutralAnimationPreset.Excited: return AvatarAnimationPreset.Celebrate;
                case AvatarGenderNeutralAnimationPreset.Listless: return male ? AvatarAnimationPreset.MaleYawn : AvatarAnimationPreset.FemaleYawn;
                default: return AvatarAnimationPreset.Stand0;
            }
        }

        public void StartAnimation(AvatarAnimationPreset preset, bool loop) {
            CurrentAnimationType = AnimationType.BuiltInPresetA;
            CurrentAnimationPreset = preset;
            CurrentColladaAnimation = null;
            Loop = loop;
        }
        public void StartAnimation(AvatarAnimationPreset preset, bool loop, float blendTime, bool restart) { StartAnimation(preset, loop); }
        public void StartAnimation(AvatarAnimationPreset preset, AvatarAnimation animation, bool loop, int startTime, bool restart) { StartAnimation(preset, loop); }
        public void StartAnimation(AvatarGenderNeutralAnimationPreset preset, bool loop, bool restart) {
            StartAnimation(GetBuiltInPresetFromGenderNeutralPreset(preset, BodyType), loop);
        }
        public void StartAnimation(AvatarGenderNeutralAnimationPreset preset, bool loop, float blendTime, bool restart) {
            StartAnimation(GetBuiltInPresetFromGenderNeutralPreset(preset, BodyType), loop);
        }
        public void StartAnimation(AvatarColladaAnimation animation, bool loop, float blendTime, bool restart, bool mirror) {
            CurrentAnimationType = AnimationType.ColladaAnimation;
            CurrentColladaAnimation = animation;
            Loop = loop;
        }
        public void Update() { }
        public void Dispose() { }
    }

    public class AvatarBehavior {
        public AvatarBehavior(Avatar avatar) { Avatar = avatar; }
        public Avatar Avatar { get; }
    }

    // Every gamer's avatar is a blank placeholder description.
    public static class AvatarUtils {
        public static AvatarDescription GetAvatarDescription(PlayerIndex playerIndex) { return new AvatarDescription(); }
        public static AvatarDescription GetAvatarDescription(object networkGamer, out bool isDefault) {
            isDefault = true;
            return new AvatarDescription();
        }
    }

    public static class AvatarDescriptionManager {
        public static AvatarDescription FetchDescription() {
            return new AvatarDescription(GameMath.Random.NextBool() ? AvatarBodyType.Male : AvatarBodyType.Female, GameMath.Random.NextFloat(1.6f, 1.9f));
        }
    }
}

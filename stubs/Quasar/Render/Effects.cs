// Stand-in for the Quasar engine (not served): Quasar.Particles(.Emitters), Quasar.Trails, Quasar.Audios.
// Particle systems and trails are blank elements that keep their settings; audio keeps volume/speed/loop/started and plays nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Quasar.Global;
using Quasar.Particles.Emitters;

namespace Quasar.Particles {
    public class ValueCurve {
        readonly List<Vector3> values = new List<Vector3>();
        public void SetValue(int index, Vector3 value) {
            while (values.Count <= index) values.Add(Vector3.One);
            values[index] = value;
        }
    }

    public class ParticleGroup {
        public ValueCurve color = new ValueCurve();
    }

    public class BillboardGroup : ParticleGroup {
        public Vector3 gravityVector;
    }

    public class PolygonGroup : ParticleGroup { }

    public class ParticleEmitter {
        public ElementTransform transform = new ElementTransform();
        public bool Enabled { get; set; } = true;
    }

    public class ParticleSystem : Element {
        public ParticleSystem(string name) { }
        // Art is blank: any named emitter is a rectangle emitter, any named group a billboard group.
        public static ParticleSystem Load(string name) { return new ParticleSystem(name); }
        public NamedStore<ParticleEmitter> Emitters { get; } = new NamedStore<ParticleEmitter>(n => new RectangleEmitter());
        public NamedStore<ParticleGroup> Groups { get; } = new NamedStore<ParticleGroup>(n => new BillboardGroup());
        public ParticleEmitter getEmitter(string name) { return Emitters[name]; }
        public int BurstCount { get; private set; }
        public void Burst() { BurstCount++; }
        public void Burst(Vector3 position) { BurstCount++; }
        public bool EnableEmitters { get; set; } = true;
        public Timer Timer { get; set; } = Timer.DefaultTimer;
    }
}

namespace Quasar.Particles.Emitters {
    public class RectangleEmitter : Quasar.Particles.ParticleEmitter {
        public float height;
    }
}

namespace Quasar.Trails {
    public class Trail {
        public Trail(ElementTransform source) { }
    }

    public class TrailSystem : Element {
        public TrailSystem(string name) { }
        public static TrailSystem Load(string name) { return new TrailSystem(name); }
        public List<Trail> Trails { get; } = new List<Trail>();
        public Trail CreateTrail(ElementTransform source) {
            var t = new Trail(source);
            Trails.Add(t);
            return t;
        }
        public void DisableTrail(Trail trail) { }
        public Quasar.Particles.ParticleGroup Group { get; } = new Quasar.Particles.PolygonGroup();
    }
}

namespace Quasar.Audios {
    public class SimpleAudio : IDisposable {
        /// <summary>
        /// The sound passed in is dropped here, and PooledAudio likewise ignores its sound and
        /// poolSize, so Start and Dispose only change Started or StartCount, while a real player
        /// would play the SoundEffect.
        /// </summary>
        public SimpleAudio(SoundEffect sound) { }
        public float Volume { get; set; } = 1;
        public float Speed { get; set; } = 1;
        public bool Loop { get; set; }
        public bool Started { get; private set; }
        public void Start() { Started = true; }
        public void Dispose() { Started = false; }
    }

    public class PooledAudio : IDisposable {
        public PooledAudio(SoundEffect sound, int poolSize) { }
        public float Speed { get; set; } = 1;
        public int StartCount { get; private set; }
        public void Start() { StartCount++; }
        public void Dispose() { }
    }

    // `Audios.SoundEffectManager.SoundEffects[...]` (callers import Quasar.Audios): forwards to Quasar.SoundEffectManager.
    public static class Audios {
        public static class SoundEffectManager {
            public static NamedStore<SoundEffect> SoundEffects { get { return Quasar.SoundEffectManager.SoundEffects; } }
        }
    }
}

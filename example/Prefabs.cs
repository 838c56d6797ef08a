// Host program: the prefabs of EmptyLevel (the quad; the track elements start, gate and repair gate), with only the objects, fields and wiring the scripts use. Art is a blank placeholder.
using TeldaLin;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Example
{
    public static class Prefabs
    {
        // The quad's colliders are on layer 6 and the gate openings on layer 2 ("Ignore Raycast"): the layers
        // the quad's ground rays skip (Quad.getGroundEffectFactor, ParticleGroundEffect).
        public const int QuadLayer = 6;
        const int IgnoreRaycast = 2;

        // Makes the prefabs once, before the first scene: the track elements go where ResourceManager reads
        // them; the quad is returned for TrackLoader.quadPrefab.
        public static GameObject Add()
        {
            Player.AddResource("TrackElements/Start", Player.Asset(Start));
            Player.AddResource("TrackElements/Gate", Player.Asset(Gate));
            Player.AddResource("TrackElements/RepairGate", Player.Asset(RepairGate));
            return Player.Asset(Quad);
        }

        static GameObject Quad()
        {
            var go = new GameObject("Quad");
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.15f, 0.04f, 0.15f);
            go.AddComponent<QuadPreferences>();
            var quad = go.AddComponent<Quad>();
            Body(go, out Motor[] m, out Propeller[] p, out quad.particleEffect, out quad.trailRenderer);
            (quad.motor1, quad.motor2, quad.motor3, quad.motor4) = (m[0], m[1], m[2], m[3]);
            (quad.prop1, quad.prop2, quad.prop3, quad.prop4) = (p[0], p[1], p[2], p[3]);
            GameObject beeper = Child(go, "Beeper");
            quad.beeper = beeper.AddComponent<Beeper>();
            quad.beeper.audioSource = Sound(beeper, "beep");
            quad.fpvCameraTransform = Child(go, "CameraMount", new Vector3(0, 0.01f, 0.05f)).transform;
            quad.analogNoiseMaterial = new Material((Shader)null) { name = "AnalogNoise" };
            quad.hdZeroNoiseMaterial = new Material((Shader)null) { name = "HdZeroNoise" };
            quad.osdTiles = OsdFont();
            UnityUtils.SetLayer(go, QuadLayer);
            return go;
        }

        // The parts the quad and the ghost quad share: four motors with their propellers (motors at the
        // config's positions, x right, z forward), the ground particles and the trail.
        public static void Body(GameObject go, out Motor[] motors, out Propeller[] props, out ParticleGroundEffect ground, out TrailRenderer trail)
        {
            motors = new Motor[4];
            props = new Propeller[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject m = Child(go, "Motor" + (i + 1), new Vector3(i < 2 ? 0.06f : -0.06f, 0, i % 2 == 0 ? -0.06f : 0.06f));
                Motor motor = motors[i] = m.AddComponent<Motor>();
                motor.rotationDir = i == 0 || i == 3 ? 1 : -1;
                (motor.soundIdle, motor.soundMid, motor.soundHigh) = (Sound(m, "idle"), Sound(m, "mid"), Sound(m, "high"));
                GameObject burned = Child(m, "Burned");
                var b = motor.burnedEffect = burned.AddComponent<ParticleBurnedEffect>();
                (b.smokeParticlesTop, b.sparksParticlesTop, b.smokeParticlesDown, b.sparksParticlesDown) =
                    (Particles(burned, "SmokeTop"), Particles(burned, "SparksTop"), Particles(burned, "SmokeDown"), Particles(burned, "SparksDown"));

                GameObject p = Child(m, "Prop");
                p.AddComponent<SphereCollider>().radius = 0.05f;
                Propeller prop = motor.prop = props[i] = p.AddComponent<Propeller>();
                GameObject impact = Child(p, "Impact");
                var e = prop.impactEffect = impact.AddComponent<ParticleImpactEffect>();
                (e.dustParticles, e.gateRagParticles, e.groundDirtParticles) = (Particles(impact, "Dust"), Particles(impact, "GateRag"), Particles(impact, "GroundDirt"));
                prop.soundEffect = p.AddComponent<CollisionSoundEffect>();
                prop.soundEffect.audioSource = Sound(p, "hit");
            }
            GameObject g = Child(go, "GroundEffect");
            ground = g.AddComponent<ParticleGroundEffect>();
            ground.parentObject = go;
            (ground.dustCloud, ground.dustParticles, ground.grasParticles) = (Particles(g, "DustCloud"), Particles(g, "Dust"), Particles(g, "Gras"));
            trail = Child(go, "Trail").AddComponent<TrailRenderer>();
        }

        static GameObject Start()
        {
            GameObject start = Element("Start", "start");
            // A flat pad, 1 m square and 2 cm thick, its top level with the ground; the quad rests on it on its props' spheres.
            BoxCollider pad = start.AddComponent<BoxCollider>();
            (pad.center, pad.size) = (new Vector3(0, -0.01f, 0), new Vector3(1, 0.02f, 1));
            start.AddComponent<TrackStart>().startPosition = Child(start, "StartPosition", new Vector3(0, 0.05f, 0));
            return start;
        }

        static GameObject Gate()
        {
            GameObject gate = Element("Gate", "gate");
            var g = gate.AddComponent<TrackGate>();
            GameObject opening = Opening(gate);
            g.meshCollider = opening.GetComponent<MeshCollider>();
            g.gatePassRenderer = opening.GetComponent<MeshRenderer>();
            g.icon = Child(gate, "Icon", new Vector3(0, 1.5f, 0));
            g.passAudioSource = Sound(gate, "pass");
            return gate;
        }

        static GameObject RepairGate()
        {
            GameObject gate = Element("RepairGate", "repairgate");
            var g = gate.AddComponent<RepairGate>();
            g.meshCollider = Opening(gate).GetComponent<MeshCollider>();
            g.icon = Child(gate, "Icon", new Vector3(0, 1.5f, 0));
            g.passAudioSource = Sound(gate, "repair");
            g.passSounds.Add(g.passAudioSource.clip);
            return gate;
        }

        // A track element: its MetaDataComponent carries the file id saved tracks name it by.
        static GameObject Element(string name, string fileId)
        {
            var go = new GameObject(name);
            go.AddComponent<MetaDataComponent>().metadata = new MetaData(fileId);
            return go;
        }

        // The opening a quad flies through (a trigger), 3 m wide and 2 m high around the element's origin,
        // forward along its z; a placeholder's MeshCollider is the box of its scale.
        static GameObject Opening(GameObject element)
        {
            GameObject o = Child(element, "Opening");
            o.transform.localScale = new Vector3(3, 2, 0.1f);
            o.AddComponent<MeshFilter>();
            o.AddComponent<MeshRenderer>();
            o.AddComponent<MeshCollider>().isTrigger = true;
            o.layer = IgnoreRaycast;
            return o;
        }

        // The OSD font: tile c draws character c (the tile is named by it).
        static TileBase[] OsdFont()
        {
            var tiles = new TileBase[256];
            for (int c = 0; c < tiles.Length; c++)
            {
                tiles[c] = ScriptableObject.CreateInstance<Tile>();
                tiles[c].name = ((char)c).ToString();
            }
            return tiles;
        }

        public static GameObject Child(GameObject parent, string name, Vector3 position = default)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = position;
            return go;
        }

        public static AudioSource Sound(GameObject go, string clip)
        {
            var source = go.AddComponent<AudioSource>();
            source.clip = AudioClip.Create(clip, 22050, 1, 44100, false);
            return source;
        }

        static ParticleSystem Particles(GameObject parent, string name) => Child(parent, name).AddComponent<ParticleSystem>();
    }
}

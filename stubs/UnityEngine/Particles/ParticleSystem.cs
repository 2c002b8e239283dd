// Stand-in for Unity's ParticleSystem (UnityEngine particle module): keeps module values, counts emitted particles.
namespace UnityEngine
{
    /// <summary>Simulates nothing: keeps its module values, whether it plays and how many particles were emitted.</summary>
    public class ParticleSystem : Component
    {
        MinMaxGradient startColorValue = Color.white;
        MinMaxCurve startSpeedValue = 5f;
        float simulationSpeedValue = 1f;
        bool emissionEnabled = true;
        MinMaxCurve rateOverTimeValue = 10f;
        MinMaxCurve rateOverDistanceValue = 0f;
        Mesh shapeMesh;
        Texture2D shapeTexture;
        bool playing;
        int count;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public bool isPlaying => playing;
        public int particleCount => count;

        public void Play() => playing = true;
        public void Emit(int count) => this.count += count;

        /// <summary>The main module: a view onto its system's values.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get => system.startColorValue; set => system.startColorValue = value; }
            public MinMaxCurve startSpeed { get => system.startSpeedValue; set => system.startSpeedValue = value; }
            public float simulationSpeed { get => system.simulationSpeedValue; set => system.simulationSpeedValue = value; }
        }

        /// <summary>The emission module: a view onto its system's values.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => system.rateOverTimeValue; set => system.rateOverTimeValue = value; }
            public MinMaxCurve rateOverDistance { get => system.rateOverDistanceValue; set => system.rateOverDistanceValue = value; }
        }

        /// <summary>The shape module: a view onto its system's values.</summary>
        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public Mesh mesh { get => system.shapeMesh; set => system.shapeMesh = value; }
            public Texture2D texture { get => system.shapeTexture; set => system.shapeTexture = value; }
        }

        /// <summary>A value that Unity may also vary over time; here a constant.</summary>
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour that Unity may also vary; here a single colour.</summary>
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}

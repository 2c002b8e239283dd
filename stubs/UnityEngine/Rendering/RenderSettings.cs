// Stand-in for Unity's RenderSettings (UnityEngine rendering): static values.
namespace UnityEngine
{
    /// <summary>The scene's fog and ambient light.</summary>
    public static class RenderSettings
    {
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity = 0.01f;
        public static Color ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);

        /// <summary>Back to the defaults, with RenderTexture.active cleared: for the loop's Reset.</summary>
        internal static void ResetStatics()
        {
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
            RenderTexture.active = null;
        }
    }
}

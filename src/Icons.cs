/*
 * Draws square icon textures on the CPU. Make visits every pixel and maps it to coordinates from
 * -1 to 1. It paints a vertical background gradient with a light frame, then blends in the colour
 * a per-icon Shader callback returns, using that colour's alpha as the blend weight. Each public
 * icon method supplies only a background colour and a lambda built mostly from Band, which turns a
 * distance into a soft-edged stripe. Sprite wraps a finished texture for UI use.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace OmniManMod
{
    // Procedural portrait + skill icons, generated in code.
    internal static class Icons
    {
        /// <summary>
        /// Side length of every generated texture; Sprite also uses it for its rect, so it cuts a
        /// whole sprite only from an N by N texture.
        /// </summary>
        private const int N = 128;

        private static Texture2D Make(Color bg, Shader fg)
        {
            Texture2D tex = new Texture2D(N, N, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            Color[] px = new Color[N * N];
            for (int y = 0; y < N; y++)
            {
                for (int x = 0; x < N; x++)
                {
                    // Sampling at pixel centres keeps the grid symmetric: pixel 0 maps to -0.992
                    // and pixel 127 to 0.992.
                    float u = (x + 0.5f) / N * 2f - 1f;
                    float v = (y + 0.5f) / N * 2f - 1f;
                    // square border
                    float d = Mathf.Max(Mathf.Abs(u), Mathf.Abs(v));
                    // The background runs from bg times 1.25 at v = -1 to bg times 0.7 at v = 1;
                    // the frame then overrides every pixel where either coordinate exceeds 0.93.
                    Color c = Color.Lerp(bg * 1.25f, bg * 0.7f, (v + 1f) * 0.5f);
                    if (d > 0.93f)
                    {
                        c = new Color(0.85f, 0.8f, 0.75f);
                    }
                    Color f = fg(u, v);
                    // A foreground alpha of 0 leaves the background as it is and 1 replaces it;
                    // alpha is then forced to 1 so the icon is fully opaque.
                    c = Color.Lerp(c, f, f.a);
                    c.a = 1f;
                    px[y * N + x] = c;
                }
            }
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        private static float Band(float v, float centre, float half)
        {
            // Makes a stripe around centre: 0 at a distance of half or more, rising linearly to 1
            // at 0.025 inside that edge. With centre 0 and half 0.05, v = 0.04 gives (0.05 - 0.04)
            // * 40 = 0.4, and v = 0.06 gives -0.4, clamped to 0.
            return Mathf.Clamp01((half - Mathf.Abs(v - centre)) * 40f);
        }

        public static Sprite Sprite(Texture2D t)
        {
            return UnityEngine.Sprite.Create(t, new Rect(0, 0, N, N), new Vector2(0.5f, 0.5f));
        }

        // Dark ring around a red core.
        public static Texture2D Portrait()
        {
            return Make(new Color(0.35f, 0.07f, 0.09f), (x, y) =>
            {
                float r = Mathf.Sqrt(x * x + y * y);
                if (Band(r, 0.62f, 0.07f) > 0f) return new Color(0.05f, 0.03f, 0.04f, Band(r, 0.62f, 0.07f));
                if (r < 0.3f) return new Color(0.85f, 0.15f, 0.15f, Mathf.Clamp01((0.3f - r) * 40f));
                return Color.clear;
            });
        }

        // Viltrumite Combo: three claw strokes.
        public static Texture2D Slashes()
        {
            return Make(new Color(0.25f, 0.08f, 0.1f), (x, y) =>
            {
                float a = 0f;
                for (int i = -1; i <= 1; i++)
                {
                    float target = x + y * 0.9f - i * 0.45f - 0.18f * (y * y);
                    if (Mathf.Abs(y) < 0.75f)
                    {
                        a = Mathf.Max(a, Band(target, 0f, 0.05f * (1f - Mathf.Abs(y))));
                    }
                }
                return new Color(1f, 0.92f, 0.85f, a);
            });
        }

        // Supersonic Clap: fireball.
        public static Texture2D Fireball()
        {
            return Make(new Color(0.3f, 0.1f, 0.05f), (x, y) =>
            {
                float r = Mathf.Sqrt(x * x + (y + 0.1f) * (y + 0.1f));
                float core = (0.55f + 0.08f * Mathf.Sin(Mathf.Atan2(y, x) * 7f));
                if (r > core) return Color.clear;
                Color c = Color.Lerp(new Color(1f, 0.95f, 0.6f), new Color(1f, 0.35f, 0.05f), r / core);
                c.a = Mathf.Clamp01((core - r) * 30f);
                return c;
            });
        }

        // Hypersonic Flight: motion lines.
        public static Texture2D Dash()
        {
            return Make(new Color(0.12f, 0.12f, 0.22f), (x, y) =>
            {
                float a = 0f;
                float[] rows = { -0.4f, -0.12f, 0.16f, 0.44f };
                float[] starts = { -0.5f, -0.75f, -0.6f, -0.3f };
                for (int i = 0; i < rows.Length; i++)
                {
                    if (x > starts[i] && x < 0.7f)
                    {
                        a = Mathf.Max(a, Band(y, rows[i], 0.045f) * Mathf.InverseLerp(starts[i], 0.7f, x));
                    }
                }
                return new Color(0.75f, 0.85f, 1f, a);
            });
        }

        // Planetary Slam: shockwave rings and a pillar.
        public static Texture2D Shockwave()
        {
            return Make(new Color(0.16f, 0.07f, 0.24f), (x, y) =>
            {
                // Doubling the vertical offset squashes the rings into ellipses centred at y =
                // -0.35; the pillar above that line fades from full strength at -0.35 to nothing
                // at 0.75.
                float r = Mathf.Sqrt(x * x + (y + 0.35f) * (y + 0.35f) * 4f);
                float a = Mathf.Max(Band(r, 0.35f, 0.06f), Band(r, 0.65f, 0.05f) * 0.75f);
                if (y > -0.35f)
                {
                    a = Mathf.Max(a, Band(Mathf.Abs(x), 0f, 0.12f) * Mathf.InverseLerp(0.75f, -0.35f, y));
                }
                return new Color(0.8f, 0.6f, 1f, a);
            });
        }

        private delegate Color Shader(float x, float y);
    }
}

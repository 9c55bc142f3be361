/*
 * Charges a set of glowing balls and then, once fired, grows tubes out to full length before
 * collapsing and hiding everything. Update advances a charge clock every frame: balls scale up
 * with SmoothStep, wobble slightly, and fade in from 0.3 to 1 alpha over chargeDuration. After
 * Fire, a second clock drives tube width, length and alpha through grow, settle, hold and collapse
 * phases, and the balls then follow the tube width. Apply pushes these values into renderer
 * scales, per-renderer tints through one shared MaterialPropertyBlock, and light intensity.
 */
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // A spark effect: balls of light that charge up, then on Fire thin tubes that grow out
    // along their length, hold, and collapse.
    public class LuxSparkVolume : MonoBehaviour
    {
        public Renderer[] tubes;
        public float[] tubeDiameters;
        public Renderer[] balls;
        public float[] ballDiameters;
        public Color[] tubeColors;
        public Color[] ballColors;
        public Light glowLight;

        public float lightIntensity = 4f;
        public float chargeDuration = 1f;
        public float length = 60f;
        public float tubeStart = 0.2f;
        public float growTime = 0.08f;
        public float settleTime = 0.2f;
        public float holdUntil = 0.5f;
        public float collapseUntil = 0.9f;

        private float age;
        /// <summary>
        /// Negative means not fired yet; the value counts seconds since Fire.
        /// </summary>
        private float fireAge = -1f;
        private MaterialPropertyBlock block;
        private static readonly int TintId = Shader.PropertyToID("_TintColor");

        public void Fire()
        {
            // Later calls do nothing, so a running sequence cannot be restarted.
            if (fireAge < 0f) fireAge = 0f;
        }

        private void Awake()
        {
            block = new MaterialPropertyBlock();
            // Starts with every renderer and the light hidden until the first Update.
            Apply(0f, 0f, 0f, 0f, 0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (fireAge >= 0f) fireAge += Time.deltaTime;
            // Charge progress from 0 to 1; the Max keeps a zero chargeDuration from dividing by
            // zero. For example, with chargeDuration 1 and age 0.5, t is 0.5.
            float t = Mathf.Clamp01(age / Mathf.Max(chargeDuration, 0.01f));
            float ballScale = Mathf.SmoothStep(0f, 1f, t) * (1f + 0.06f * Mathf.Sin(age * 40f));
            float ballAlpha = Mathf.Lerp(0.3f, 1f, t);
            float width = 0f;
            float rise = 0f;
            float tubeAlpha = 0f;

            if (fireAge >= 0f)
            {
                float f = fireAge;
                // Tube length reaches full at growTime and stays there.
                rise = Mathf.Clamp01(f / growTime);
                // Width overshoots to 1.25 while growing, eases back to 1 by settleTime, then
                // wobbles by 5% until holdUntil.
                if (f < growTime)          width = Mathf.Lerp(0.4f, 1.25f, f / growTime);
                else if (f < settleTime)   width = Mathf.Lerp(1.25f, 1f, (f - growTime) / (settleTime - growTime));
                else if (f < holdUntil)    width = 1f + 0.05f * Mathf.Sin(f * 60f);
                else
                {
                    // Quadratic shrink with the defaults: at f 0.7, collapse is 0.5 and width is
                    // 0.75.
                    float collapse = Mathf.Clamp01((f - holdUntil) / (collapseUntil - holdUntil));
                    width = 1f - collapse * collapse;
                }
                // Alpha falls linearly over the same span, giving 0.5 at f 0.7.
                tubeAlpha = f < holdUntil ? 1f : Mathf.Clamp01(1f - (f - holdUntil) / (collapseUntil - holdUntil));
                // After firing, balls track the tube width at 1.2 times instead of the charge
                // scale.
                ballScale = Mathf.Max(width * 1.2f, 0f);
                ballAlpha = tubeAlpha;
                // Past collapseUntil, everything is hidden and Update stops running.
                if (f > collapseUntil) { Apply(0f, 0f, 0f, 0f, 0f); enabled = false; return; }
            }
            Apply(width, rise, tubeAlpha, ballScale, ballAlpha);
        }

        private void Apply(float width, float len, float alpha, float ballScale, float ballAlpha = 0f)
        {
            if (tubes == null || balls == null || block == null) return;
            for (int i = 0; i < tubes.Length; i++)
            {
                var r = tubes[i];
                if (!r) continue;
                // A tube is shown only when width, length and alpha are all above a small
                // threshold.
                bool visible = width > 0.001f && len > 0.001f && alpha > 0.001f;
                r.enabled = visible;
                if (!visible) continue;
                float d = tubeDiameters[i] * width;
                // Length spans from tubeStart to length, scaled by rise; with the defaults the
                // full length is 59.8, with a floor of 0.01.
                r.transform.localScale = new Vector3(d, d, Mathf.Max(0.01f, (length - tubeStart) * len));
                SetTint(r, tubeColors[i], alpha);
            }
            for (int i = 0; i < balls.Length; i++)
            {
                var r = balls[i];
                if (!r) continue;
                bool visible = ballScale > 0.001f && ballAlpha > 0.001f;
                r.enabled = visible;
                if (!visible) continue;
                r.transform.localScale = Vector3.one * ballDiameters[i] * ballScale;
                SetTint(r, ballColors[i], ballAlpha);
            }
            if (glowLight)
            {
                // The light follows whichever is brighter: half the ball brightness or the tube
                // brightness.
                float strength = Mathf.Max(ballScale * ballAlpha * 0.5f, width * alpha);
                glowLight.enabled = strength > 0.01f;
                glowLight.intensity = lightIntensity * strength;
            }
        }

        private void SetTint(Renderer r, Color baseColor, float alpha)
        {
            // Reads the renderer's current block first, so other properties survive and only the
            // tint is changed.
            r.GetPropertyBlock(block);
            var c = baseColor;
            c.a *= alpha;
            block.SetColor(TintId, c);
            r.SetPropertyBlock(block);
        }
    }
}

/*
 * Builds every Lux effect and projectile prefab once, from the asset bundle handed to Init, and
 * publishes them through public static fields. Init runs the effect builders before the projectile
 * builders, because the projectile components are handed the finished root, cast, nova and shield
 * effects. Final Spark prefabs are post-processed heavily: particle strips become flat face
 * meshes, and a procedural tube-and-sphere beam volume is attached. Burn marks are split between
 * the beam and the ground prefab, and a Titan laser is borrowed from the base game as a warning
 * beam. Three procedural meshes are built lazily and cached in private statics, so every prefab
 * shares one instance of each.
 */
using UnityEngine;

namespace LuxMod.Survivors.Lux
{
    public static class LuxAssets
    {
        /// <summary>
        /// Effect prefabs stay null when their asset name is missing from the bundle, so consumers
        /// must null-check them.
        /// </summary>
        public static GameObject lightBindingCastEffect;
        public static GameObject lightBindingRootEffect;
        public static GameObject lucentSingularityNovaEffect;
        public static GameObject prismaticBarrierShieldEffect;

        /// <summary>
        /// The Final Spark warning laser stays null when the Titan state configuration cannot be
        /// read or has no laser prefab.
        /// </summary>
        public static GameObject finalSparkBeamPrefab;
        public static GameObject finalSparkGroundPrefab;
        public static GameObject finalSparkCastEffect;
        public static GameObject finalSparkWarningLaserPrefab;
        public static GameObject illuminationMarkEffect;
        public static GameObject illuminationPopEffect;
        public static GameObject finalSparkHitEffect;
        /// <summary>
        /// The three projectile prefabs are cloned from a base-game grenade rather than loaded from
        /// the bundle, so they exist even when their ghost assets are missing.
        /// </summary>
        public static GameObject lightBindingProjectilePrefab;
        public static GameObject lucentSingularityProjectilePrefab;
        public static GameObject prismaticBarrierProjectilePrefab;

        /// <summary>
        /// Bundle kept for the whole setup pass. The meshes below are created on first request and
        /// then reused by every renderer that asks for them.
        /// </summary>
        private static AssetBundle _assetBundle;
        private static Mesh tubeMesh;
        private static Mesh sphereMesh;
        private static Mesh beamFaceMesh;

        /// <summary>
        /// Must be called before anything reads the static prefab fields. Calling it again replaces
        /// the fields but reuses the cached meshes.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // Effects must exist first: CreateProjectiles copies the root, cast, nova and shield
            // effect references into the projectile components.
            CreateEffects();
            CreateProjectiles();
        }

        private static void CreateEffects()
        {
            CreateLightBindingEffects();
            CreateLucentSingularityEffects();
            CreatePrismaticBarrierEffects();
            CreateFinalSparkEffects();
            CreateIlluminationEffects();
        }

        private static void CreateIlluminationEffects()
        {
            if (_assetBundle.Contains("LuxIlluminationMark"))
            {
                // The mark gets a fixed 10-second timer instead of one derived from its particle
                // timings by SetEffectLifetime.
                illuminationMarkEffect = LuxMod.Modules.Asset.LoadEffect(_assetBundle, "LuxIlluminationMark", true);
                var effect = illuminationMarkEffect.GetComponent<RoR2.EffectComponent>();
                // The spawner's scale is applied, and the effect is placed at the given position
                // rather than at a referenced transform.
                effect.applyScale = true;
                effect.positionAtReferencedTransform = false;

                illuminationMarkEffect.AddComponent<Components.LuxIlluminationMarkVisual>();

                illuminationMarkEffect.GetComponent<RoR2.DestroyOnTimer>().duration = 10f;
            }

            if (_assetBundle.Contains("LuxIlluminationPop"))
            {
                // Unlike the mark, the pop loads with a hit sound and false for the final
                // LoadEffect flag.
                illuminationPopEffect = LuxMod.Modules.Asset.LoadEffect(
                   _assetBundle,
                   "LuxIlluminationPop",
                   "Play_Lux_sfx_IlluminationPassive_hit",
                   false
               );

                illuminationPopEffect.GetComponent<RoR2.EffectComponent>().applyScale = true;
                illuminationPopEffect.AddComponent<Components.LuxIlluminationPopVisual>();

                SetEffectLifetime(illuminationPopEffect);
            }
        }

        /// <summary>
        /// Effect scale proportional to body radius, clamped to 0.6..6, and 1 for a missing body.
        /// Example: radius 2.34 gives 2.34 / 1.17 = 2; radius 0.3 gives about 0.26, which is raised
        /// to 0.6; radius 10 gives about 8.5, which is capped at 6.
        /// </summary>
        public static float BodyEffectScale(RoR2.CharacterBody body)
        {
            if (!body)
                return 1f;
            return Mathf.Clamp(body.radius / 1.17f, 0.6f, 6f);
        }

        private static void CreateFinalSparkEffects()
        {
            finalSparkBeamPrefab = LoadFollowPrefab("LuxFinalSparkBeam");
            if (finalSparkBeamPrefab)
            {
                // The spark volume adds MeshRenderers, not ParticleSystemRenderers, so the
                // billboard pass below never touches it.
                AddSparkVolume(finalSparkBeamPrefab);

                foreach (var r in finalSparkBeamPrefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
                {
                    // Only billboard renderers aligned in local space get an axis billboard. The
                    // check against an existing one avoids duplicating the component
                    // LoadFollowPrefab already added to face-mesh strips.
                    if (r.renderMode != ParticleSystemRenderMode.Billboard || r.alignment != ParticleSystemRenderSpace.Local)
                        continue;
                    if (r.GetComponent<Components.LuxAxisBillboard>())
                        continue;
                    r.gameObject.AddComponent<Components.LuxAxisBillboard>();
                }
            }

            finalSparkGroundPrefab = LoadFollowPrefab("LuxFinalSparkGround");
            // SetupBurnMarks reads both prefabs, so it must run after the beam is loaded. It also
            // sets the beam's lifetime after Burnt1 has been moved onto it.
            if (finalSparkGroundPrefab)
                SetupBurnMarks();

            // Loaded after the beam and ground prefabs because it disables warning and non-burn
            // children on them.
            finalSparkWarningLaserPrefab = LoadTitanWarningLaser();

            finalSparkCastEffect = LoadOneShot("LuxFinalSparkCast");
            finalSparkHitEffect = LoadOneShot("LuxFinalSparkHit");
        }

        /// <summary>
        /// Clones a bundled prefab under the name suffixed "Follow". Returns null when the bundle
        /// lacks the asset.
        /// </summary>
        private static GameObject LoadFollowPrefab(string name)
        {
            if (!_assetBundle.Contains(name))
                return null;

            var prefab = R2API.PrefabAPI.InstantiateClone(_assetBundle.LoadAsset<GameObject>(name), name + "Follow", false);
            // The 12-second timer is a floor: SetEffectLifetime replaces it whenever the particle
            // systems give a positive lifetime.
            prefab.AddComponent<RoR2.DestroyOnTimer>().duration = 12f;

            foreach (var r in prefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                // Renderers placed behind the origin are pulled to z = 0, keeping x and y, so no
                // strip starts behind the emitter.
                var p = r.transform.localPosition;
                if (p.z < 0f)
                    r.transform.localPosition = new Vector3(p.x, p.y, 0f);

                // Bundled beam strips swap to the procedural face quad, which extends from z 0 to
                // 1, and get an axis billboard to turn that flat quad.
                if (r.mesh && r.mesh.name == "lux_vfx_beam")
                {
                    r.mesh = BeamFaceMesh();
                    r.gameObject.AddComponent<Components.LuxAxisBillboard>();
                }
            }

            SetEffectLifetime(prefab);
            return prefab;
        }

        /// <summary>
        /// Clones the Titan's charge-laser prefab to use as a Final Spark warning. Returns null if
        /// anything fails.
        /// </summary>
        private static GameObject LoadTitanWarningLaser()
        {
            GameObject laserPrefab = null;
            try
            {
                // WaitForCompletion blocks until the Addressables load finishes, so the config is
                // ready synchronously during setup.
                var config = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<RoR2.EntityStateConfiguration>("RoR2/Base/Titan/EntityStates.TitanMonster.ChargeMegaLaser.asset").WaitForCompletion();
                if (config)
                {
                    foreach (var field in config.serializedFieldsCollection.serializedFields)
                    {
                        // The last serialized field named laserPrefab wins. A value that is not a
                        // GameObject leaves null through the as-cast.
                        if (field.fieldName == "laserPrefab")
                            laserPrefab = field.fieldValue.objectValue as GameObject;
                    }
                }
            }
            catch { }
            if (!laserPrefab)
                return null;

            var prefab = R2API.PrefabAPI.InstantiateClone(laserPrefab, "LuxFinalSparkWarningLaser", false);
            // Every EffectComponent and DestroyOnTimer in the clone is removed, including those on
            // children. The warning laser is then neither handled as a pooled effect nor destroyed
            // on a timer of its own.
            foreach (var fx in prefab.GetComponentsInChildren<RoR2.EffectComponent>(true))
            {
                Object.DestroyImmediate(fx);
            }
            foreach (var timer in prefab.GetComponentsInChildren<RoR2.DestroyOnTimer>(true))
            {
                Object.DestroyImmediate(timer);
            }

            // These edits run only after a laser was found, so when the Titan laser is unavailable
            // the bundled warning beams stay active.
            if (finalSparkBeamPrefab)
            {
                foreach (var t in finalSparkBeamPrefab.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name.StartsWith("warning_beam"))
                        t.gameObject.SetActive(false);
                }
            }
            if (finalSparkGroundPrefab)
            {
                // Iterating a Transform visits only its direct children. Every top-level ground
                // child except the Burnt ones is deactivated.
                foreach (Transform t in finalSparkGroundPrefab.transform)
                {
                    if (!t.name.StartsWith("Burnt"))
                        t.gameObject.SetActive(false);
                }
            }

            return prefab;
        }

        /// <summary>
        /// Builds the procedural beam volume under a SparkVolume child of the beam. It reuses the
        /// particle shader already on the prefab, or finds it by name; without that shader, no
        /// volume is added.
        /// </summary>
        private static void AddSparkVolume(GameObject beam)
        {
            Shader shader = null;
            foreach (var r in beam.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                if (r.sharedMaterial && r.sharedMaterial.shader && r.sharedMaterial.shader.name == "LuxMod/LeagueParticle")
                {
                    shader = r.sharedMaterial.shader;
                    break;
                }
            }
            if (!shader)
                shader = Shader.Find("LuxMod/LeagueParticle");
            if (!shader)
                return;

            var baseTex = _assetBundle.LoadAsset<Texture2D>("lux_base_z_einsteinmul_1");
            var swirlTex = _assetBundle.LoadAsset<Texture2D>("lux_base_z_wisp_2");

            // Parenting with worldPositionStays false keeps the host at the beam's local origin.
            var host = new GameObject("SparkVolume");
            host.transform.SetParent(beam.transform, false);
            var volume = host.AddComponent<Components.LuxSparkVolume>();
            volume.chargeDuration = LuxStaticValues.finalSparkChargeDuration;
            volume.length = LuxStaticValues.finalSparkRange;

            // The four tube renderers line up index for index with tubeDiameters and tubeColors
            // below, so all three arrays must change together. Only Swirl uses a main texture; the
            // others rely on the multiply texture.
            volume.tubes = new Renderer[]
            {
                VolumePart(host, "Core",   TubeMesh(), shader, null,     Vector2.one, Vector2.zero,    baseTex,  new Vector2(1f, 8f),  new Vector2(0f, -10f),  1.5f, 3f,   1f),
                VolumePart(host, "Energy", TubeMesh(), shader, null,     Vector2.one, Vector2.zero,    baseTex,  new Vector2(2f, 10f), new Vector2(0.25f, -7f), 1.2f, 1.6f, 1f),
                VolumePart(host, "Swirl",  TubeMesh(), shader, swirlTex, new Vector2(2f, 12f), new Vector2(0.8f, -9f),  null,     Vector2.one, Vector2.zero,       1f, 1.5f, 1f),
                VolumePart(host, "Haze",   TubeMesh(), shader, null,     Vector2.one, Vector2.zero,    baseTex,  new Vector2(1f, 5f),  new Vector2(-0.15f, -3f), 2f, 1f,   1f),
            };
            volume.tubeDiameters = new[] { 1f, 2.2f, 3f, 4.2f };
            volume.tubeColors = new[]
            {
                new Color(1f, 1f, 1f, 1f),
                new Color(1f, 0.85f, 0.5f, 0.9f),
                new Color(0.85f, 0.95f, 1f, 0.75f),
                new Color(1f, 0.75f, 0.35f, 0.4f),
            };
            // Each tube starts at the volume's tubeStart. Each VolumePart creates its own
            // material, so the taper values here stay per tube and touch no shared material.
            foreach (var t in volume.tubes)
            {
                t.transform.localPosition = new Vector3(0f, 0f, volume.tubeStart);
                t.sharedMaterial.SetFloat("_TaperStart", 0.3f);
                t.sharedMaterial.SetFloat("_TaperLength", 8f);
            }

            // The two spheres pair index for index with ballDiameters and ballColors, and use
            // volume mode 2 where the tubes use 1.
            volume.balls = new Renderer[]
            {
                VolumePart(host, "BallCore", SphereMesh(), shader, null, Vector2.one, Vector2.zero, baseTex, new Vector2(2f, 2f), new Vector2(0.3f, -1.5f), 1.2f, 3f,   2f),
                VolumePart(host, "BallGlow", SphereMesh(), shader, null, Vector2.one, Vector2.zero, baseTex, new Vector2(1f, 1f), new Vector2(-0.2f, 0.8f),  2.5f, 1.5f, 2f),
            };
            volume.ballDiameters = new[] { 0.7f, 1.6f };
            volume.ballColors = new[]
            {
                new Color(1f, 1f, 1f, 1f),
                new Color(1f, 0.8f, 0.4f, 0.7f),
            };
            foreach (var b in volume.balls)
                b.transform.localPosition = new Vector3(0f, 0f, 0.3f);

            // The point light starts at intensity 0 and is handed to the volume as glowLight.
            var lightObject = new GameObject("Light");
            lightObject.transform.SetParent(host.transform, false);
            lightObject.transform.localPosition = new Vector3(0f, 0f, 1.5f);
            var core = lightObject.AddComponent<Light>();
            core.type = LightType.Point;
            core.color = new Color(1f, 0.85f, 0.55f);
            core.range = 14f;
            core.intensity = 0f;
            core.shadows = LightShadows.None;
            volume.glowLight = core;
        }

        /// <summary>
        /// Creates one hidden child renderer with its own material instance. Tiling and scroll are
        /// written even when a texture is null, so the shader properties always hold the passed
        /// values.
        /// </summary>
        private static Renderer VolumePart(GameObject parent, string name, Mesh mesh, Shader shader, Texture2D mainTex, Vector2 mainTiling, Vector2 mainScroll,
            Texture2D multTex, Vector2 multTiling, Vector2 multScroll, float facePower, float boost, float volumeMode)
        {
            var part = new GameObject(name);
            part.transform.SetParent(parent.transform, false);
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = part.AddComponent<MeshRenderer>();
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;

            var mat = new Material(shader) { name = "matLuxSpark" + name };
            if (mainTex)
                mat.SetTexture("_MainTex", mainTex);
            mat.SetTextureScale("_MainTex", mainTiling);
            mat.SetVector("_MainScroll", mainScroll);
            if (multTex)
                mat.SetTexture("_MultTex", multTex);
            mat.SetTextureScale("_MultTex", multTiling);
            mat.SetVector("_MultScroll", multScroll);

            // SrcAlpha/One blending adds the colour on top of what is behind it. Culling front
            // faces draws the inside of the tube or sphere.
            mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.One);
            mat.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Front);
            mat.SetFloat("_VolumeMode", volumeMode);
            mat.SetFloat("_FacePower", facePower);
            mat.SetFloat("_NearFadeStart", 1.5f);
            mat.SetFloat("_NearFadeEnd", 5f);
            mat.SetFloat("_Boost", boost);
            mat.SetColor("_TintColor", Color.white);
            // 3000 is Unity's Transparent queue, so these parts draw after opaque geometry.
            mat.renderQueue = 3000;

            r.sharedMaterial = mat;
            // Parts start disabled, so the prefab shows nothing from the volume until a renderer
            // is enabled at runtime.
            r.enabled = false;
            return r;
        }

        /// <summary>
        /// Open cylinder of diameter 1 (radius 0.5) along local z from 0 to 1, built once and
        /// cached.
        /// </summary>
        private static Mesh TubeMesh()
        {
            if (tubeMesh)
                return tubeMesh;

            const int segments = 32;
            // 33 rings of 2 vertices each make 66 vertices. The ring at i = 32 repeats angle 0 so
            // the seam can carry u = 1 while the first ring carries u = 0.
            var vertices = new Vector3[(segments + 1) * 2];
            var normals = new Vector3[vertices.Length];
            var uv = new Vector2[vertices.Length];
            var colors = new Color[vertices.Length];
            // 32 quads of two triangles each need 32 × 6 = 192 indices.
            var triangles = new int[segments * 6];
            for (int i = 0; i <= segments; i++)
            {
                float angle = i / (float)segments * Mathf.PI * 2f;
                var radial = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                for (int j = 0; j < 2; j++)
                {
                    int vert = i * 2 + j;
                    vertices[vert] = new Vector3(radial.x * 0.5f, radial.y * 0.5f, j);
                    // Normals point straight out from the axis. The z offset j has no effect on
                    // them.
                    normals[vert] = radial;
                    uv[vert] = new Vector2(i / (float)segments, j);
                    colors[vert] = Color.white;
                }
            }
            for (int i = 0; i < segments; i++)
            {
                // Example for i = 0: a = 0 and b = 1, giving triangles (0, 1, 2) and (2, 1, 3)
                // between ring 0 and ring 1.
                int a = i * 2, b = i * 2 + 1, t = i * 6;
                triangles[t] = a;
                triangles[t + 1] = b;
                triangles[t + 2] = a + 2;
                triangles[t + 3] = a + 2;
                triangles[t + 4] = b;
                triangles[t + 5] = b + 2;
            }

            tubeMesh = new Mesh();
            tubeMesh.name = "lux_vfx_spark_tube";
            tubeMesh.vertices = vertices;
            tubeMesh.normals = normals;
            tubeMesh.uv = uv;
            tubeMesh.colors = colors;
            tubeMesh.triangles = triangles;
            tubeMesh.RecalculateBounds();
            return tubeMesh;
        }

        /// <summary>
        /// UV sphere of radius 0.5, built once and cached.
        /// </summary>
        private static Mesh SphereMesh()
        {
            if (sphereMesh)
                return sphereMesh;

            const int stacks = 16, slices = 24;
            // 17 × 25 = 425 vertices. The extra row and column duplicate the poles and seam so UVs
            // can reach 1.
            var vertices = new Vector3[(stacks + 1) * (slices + 1)];
            var normals = new Vector3[vertices.Length];
            var uv = new Vector2[vertices.Length];
            var colors = new Color[vertices.Length];
            var triangles = new int[stacks * slices * 6];
            for (int i = 0; i <= stacks; i++)
            {
                // phi runs from the +y pole (i = 0) to the -y pole (i = 16); theta runs around the
                // y axis.
                float phi = i / (float)stacks * Mathf.PI;
                for (int j = 0; j <= slices; j++)
                {
                    float theta = j / (float)slices * Mathf.PI * 2f;
                    var n = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta));
                    int vert = i * (slices + 1) + j;
                    vertices[vert] = n * 0.5f;
                    normals[vert] = n;
                    uv[vert] = new Vector2(j / (float)slices, i / (float)stacks);
                    colors[vert] = Color.white;
                }
            }
            int idx = 0;
            for (int i = 0; i < stacks; i++)
            {
                for (int j = 0; j < slices; j++)
                {
                    // b is the same column one stack lower. Example: i = 0 and j = 0 give a = 0
                    // and b = 25, so the triangles are (0, 25, 1) and (1, 25, 26).
                    int a = i * (slices + 1) + j;
                    int b = a + slices + 1;
                    triangles[idx++] = a;
                    triangles[idx++] = b;
                    triangles[idx++] = a + 1;
                    triangles[idx++] = a + 1;
                    triangles[idx++] = b;
                    triangles[idx++] = b + 1;
                }
            }

            sphereMesh = new Mesh();
            sphereMesh.name = "lux_vfx_spark_sphere";
            sphereMesh.vertices = vertices;
            sphereMesh.normals = normals;
            sphereMesh.uv = uv;
            sphereMesh.colors = colors;
            sphereMesh.triangles = triangles;
            sphereMesh.RecalculateBounds();
            return sphereMesh;
        }

        /// <summary>
        /// Sends Burnt1 onto the beam when a beam exists, and turns every other renderer whose name
        /// starts with Burnt into a ground burn. Without a beam, Burnt1 also becomes a ground burn.
        /// </summary>
        private static void SetupBurnMarks()
        {
            foreach (var r in finalSparkGroundPrefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                if (r.name == "Burnt1" && finalSparkBeamPrefab)
                {
                    MoveBurnToBeam(r);
                    continue;
                }
                if (r.name.StartsWith("Burnt"))
                    MakeGroundBurn(r);
            }

            // Lifetimes are recomputed here because Burnt1's particle system may have just joined
            // the beam.
            if (finalSparkBeamPrefab)
                SetEffectLifetime(finalSparkBeamPrefab);
            SetEffectLifetime(finalSparkGroundPrefab);
        }

        /// <summary>
        /// Reparents the burn strip onto the beam at its origin. It becomes a face-mesh strip as
        /// long as the visible beam and as wide as its original start size.
        /// </summary>
        private static void MoveBurnToBeam(ParticleSystemRenderer renderer)
        {
            var ps = renderer.GetComponent<ParticleSystem>();
            if (!ps)
                return;

            // The width must be read before SetStrip overwrites the start sizes.
            ReadStripSize(ps, out var width, out _);
            // Measured before reparenting. BeamVisualLength skips Burnt renderers, so this strip
            // would not count toward the length anyway.
            float length = BeamVisualLength();

            var transform = renderer.transform;
            transform.SetParent(finalSparkBeamPrefab.transform, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            SetStrip(ps, renderer, new Vector3(width, 1f, length), BeamFaceMesh());

            if (!transform.GetComponent<Components.LuxAxisBillboard>())
                transform.gameObject.AddComponent<Components.LuxAxisBillboard>();
        }

        /// <summary>
        /// Flattens the strip to a unit-size, mesh-less particle and stores its original size on a
        /// LuxGroundBurn component, added only if missing.
        /// </summary>
        private static void MakeGroundBurn(ParticleSystemRenderer renderer)
        {
            var ps = renderer.GetComponent<ParticleSystem>();
            if (!ps)
                return;

            // Read before SetStrip resets the sizes to 1, since those values feed the
            // LuxGroundBurn below.
            ReadStripSize(ps, out var width, out var length);
            SetStrip(ps, renderer, Vector3.one, null);

            var burn = renderer.GetComponent<Components.LuxGroundBurn>();
            if (!burn)
                burn = renderer.gameObject.AddComponent<Components.LuxGroundBurn>();
            burn.width = width;
            burn.length = length;
        }

        /// <summary>
        /// Length of the furthest-reaching beam face strip, taken as start size plus local z
        /// offset. Example: a strip of size 60 at z 5 gives 65. Falls back to 67 when no face strip
        /// qualifies.
        /// </summary>
        private static float BeamVisualLength()
        {
            float length = 0f;
            var faceMesh = BeamFaceMesh();
            foreach (var r in finalSparkBeamPrefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                if (r.renderMode != ParticleSystemRenderMode.Mesh)
                    continue;
                // Only renderers whose mesh was swapped in LoadFollowPrefab use the shared face
                // mesh, so only those count.
                if (r.mesh != faceMesh)
                    continue;
                if (r.name.StartsWith("warning_beam") || r.name.StartsWith("Burnt"))
                    continue;
                var ps = r.GetComponent<ParticleSystem>();
                if (!ps)
                    continue;

                var main = ps.main;
                // Uses the upper bound of the start size, along z when sizes are per axis.
                float size = main.startSize3D ? main.startSizeZ.constantMax : main.startSize.constantMax;
                length = Mathf.Max(length, size + r.transform.localPosition.z);
            }
            return length > 0f ? length : 67f;
        }

        /// <summary>
        /// Width comes from the x start size, or the uniform size. Length comes from the y start
        /// size, or equals the width when sizes are uniform.
        /// </summary>
        private static void ReadStripSize(ParticleSystem ps, out float width, out float length)
        {
            var main = ps.main;
            width = main.startSize3D ? main.startSizeX.constantMax : main.startSize.constantMax;
            length = main.startSize3D ? main.startSizeY.constantMax : width;
        }

        /// <summary>
        /// Forces explicit per-axis size, zero start rotation and mesh rendering aligned in local
        /// space. The strip then keeps the emitter's orientation, with no random spin or camera
        /// facing.
        /// </summary>
        private static void SetStrip(ParticleSystem ps, ParticleSystemRenderer renderer, Vector3 size, Mesh mesh)
        {
            var main = ps.main;
            main.startSize3D = true;
            main.startSizeX = size.x;
            main.startSizeY = size.y;
            main.startSizeZ = size.z;
            main.startRotation3D = true;
            main.startRotationX = 0f;
            main.startRotationY = 0f;
            main.startRotationZ = 0f;
            renderer.renderMode = ParticleSystemRenderMode.Mesh;
            renderer.alignment = ParticleSystemRenderSpace.Local;
            renderer.mesh = mesh;
        }

        /// <summary>
        /// Flat quad on the XZ plane, 1 wide centred on x and running from z 0 to 1 with its normal
        /// up. Scaling it by start size z stretches it to the beam length.
        /// </summary>
        private static Mesh BeamFaceMesh()
        {
            if (beamFaceMesh)
                return beamFaceMesh;

            beamFaceMesh = new Mesh();
            beamFaceMesh.name = "lux_vfx_beam_face";
            beamFaceMesh.vertices = new[]
            {
                new Vector3(-0.5f, 0f, 0f),
                new Vector3(0.5f, 0f, 0f),
                new Vector3(0.5f, 0f, 1f),
                new Vector3(-0.5f, 0f, 1f),
            };
            beamFaceMesh.uv = new[]
            {
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(1f, 1f),
                new Vector2(0f, 1f),
            };
            beamFaceMesh.normals = new[]
            {
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up,
            };
            // Both triangles wind the same way, 0-2-1 and 0-3-2, sharing the 0-2 diagonal.
            beamFaceMesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            beamFaceMesh.RecalculateBounds();
            return beamFaceMesh;
        }

        /// <summary>
        /// Loads a bundled effect with an empty sound string and false for the final flag, then
        /// sizes its timer. Returns null when the asset is absent.
        /// </summary>
        private static GameObject LoadOneShot(string name)
        {
            if (!_assetBundle.Contains(name))
                return null;

            var prefab = LuxMod.Modules.Asset.LoadEffect(_assetBundle, name, "", false);
            SetEffectLifetime(prefab);
            return prefab;
        }

        private static void CreatePrismaticBarrierEffects()
        {
            if (!_assetBundle.Contains("LuxPrismaticBarrierShield"))
                return;

            prismaticBarrierShieldEffect = LuxMod.Modules.Asset.LoadEffect(
                _assetBundle,
                "LuxPrismaticBarrierShield",
                "Play_Lux_sfx_PrismaticWaveShield_buffactivate",
                true);

            // The shield takes the spawner's scale and is placed at the given position, not at a
            // referenced transform.
            var effect = prismaticBarrierShieldEffect.GetComponent<RoR2.EffectComponent>();
            effect.applyScale = true;
            effect.positionAtReferencedTransform = false;

            // The lifetime is set before the ground-snap component is added; that component has no
            // particle system of its own, so the order does not change the result.
            SetEffectLifetime(prismaticBarrierShieldEffect);

            var groundShadow = prismaticBarrierShieldEffect.transform.Find("Ground_glowshadow");
            if (groundShadow)
                groundShadow.gameObject.AddComponent<Components.LuxSnapToGround>();
        }

        /// <summary>
        /// Height is taken from the main hurtbox collider's bounds, or from radius × 3.6 when there
        /// is no collider or the height is 0.01 or less. It is then scaled by the configured height
        /// factor, divided by 1.53 and clamped to 0.6..8. Example: radius 1 without a collider
        /// gives height 3.6, so the scale is 3.6 × factor / 1.53. A missing body gives 1.
        /// </summary>
        public static float PrismaticBarrierShieldScale(RoR2.CharacterBody body)
        {
            if (!body)
                return 1f;

            float height = 0f;
            if (body.mainHurtBox && body.mainHurtBox.collider)
                height = body.mainHurtBox.collider.bounds.size.y;
            if (height <= 0.01f)
                height = body.radius * 3.6f;

            return Mathf.Clamp(height * LuxStaticValues.prismaticBarrierShieldHeightFactor / 1.53f, 0.6f, 8f);
        }

        private static void CreateLucentSingularityEffects()
        {
            if (!_assetBundle.Contains("LuxLucentSingularityNova"))
                return;

            lucentSingularityNovaEffect = LuxMod.Modules.Asset.LoadEffect(
               _assetBundle,
               "LuxLucentSingularityNova",
               "Play_Lux_sfx_LightStrikeKugel_hit",
               false
           );

            lucentSingularityNovaEffect.GetComponent<RoR2.EffectComponent>().applyScale = true;
            SetEffectLifetime(lucentSingularityNovaEffect);
        }

        private static void CreateLightBindingEffects()
        {
            if (_assetBundle.Contains("LuxLightBindingCast"))
            {
                lightBindingCastEffect = LuxMod.Modules.Asset.LoadEffect(_assetBundle, "LuxLightBindingCast", "", false);
                SetEffectLifetime(lightBindingCastEffect);
            }

            if (_assetBundle.Contains("LuxLightBindingRoot"))
            {
                lightBindingRootEffect = LuxMod.Modules.Asset.LoadEffect(_assetBundle, "LuxLightBindingRoot", "Play_Lux_sfx_LightBindingMis_OnBuffActivate", true);
                var rootEffectComponent = lightBindingRootEffect.GetComponent<RoR2.EffectComponent>();
                rootEffectComponent.applyScale = true;
                rootEffectComponent.positionAtReferencedTransform = false;
                lightBindingRootEffect.AddComponent<Components.LuxRootEffectReplacer>();

                // The clamp returns the constant unchanged, so every particle system in the root
                // effect runs about 1.67 times faster.
                float visualSpeed = Mathf.Clamp(1.6666666f, 1f, 3f);
                foreach (var particleSystem in lightBindingRootEffect.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = particleSystem.main;
                    main.simulationSpeed = visualSpeed;
                }
                // Must run after the speed change, because SetEffectLifetime divides by
                // simulationSpeed and so shortens the timer.
                SetEffectLifetime(lightBindingRootEffect);
            }
        }

        /// <summary>
        /// Sets the destroy timer to the longest particle system's duration plus its maximum start
        /// lifetime, divided by simulation speed, with 0.25 s added. Example: duration 1, start
        /// lifetime up to 2, speed 1.67 gives 1.8 s, so the timer is 2.05 s.
        /// </summary>
        private static void SetEffectLifetime(GameObject effect)
        {
            float lifetime = 0f;
            foreach (var particleSystem in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = particleSystem.main;
                // The speed floor of 0.01 keeps a zero or tiny speed from dividing by zero.
                lifetime = Mathf.Max(lifetime, (main.duration + main.startLifetime.constantMax) / Mathf.Max(main.simulationSpeed, 0.01f));
            }

            var destroyOnTimer = effect.GetComponent<RoR2.DestroyOnTimer>();
            // Effects without a DestroyOnTimer, or whose particle systems give zero lifetime, keep
            // their existing timer.
            if (destroyOnTimer && lifetime > 0f)
                destroyOnTimer.duration = lifetime + 0.25f;
        }

        /// <summary>
        /// Each projectile is built and then registered with the content module. Afterwards, every
        /// ghost that was assigned is marked DoNotPool.
        /// </summary>
        private static void CreateProjectiles()
        {
            CreateLightBindingProjectile();
            LuxMod.Modules.Content.AddProjectilePrefab(lightBindingProjectilePrefab);

            CreateLucentSingularityProjectile();
            LuxMod.Modules.Content.AddProjectilePrefab(lucentSingularityProjectilePrefab);

            CreatePrismaticBarrierProjectile();
            LuxMod.Modules.Content.AddProjectilePrefab(prismaticBarrierProjectilePrefab);

            foreach (var projectile in new[] { lightBindingProjectilePrefab, lucentSingularityProjectilePrefab, prismaticBarrierProjectilePrefab })
            {
                // Projectiles whose ghost asset was missing keep a null ghostPrefab and are
                // skipped.
                var ghost = projectile ? projectile.GetComponent<RoR2.Projectile.ProjectileController>().ghostPrefab : null;
                if (!ghost)
                    continue;

                var attributes = ghost.GetComponent<RoR2.VFXAttributes>();
                if (!attributes)
                    attributes = ghost.AddComponent<RoR2.VFXAttributes>();
                attributes.DoNotPool = true;
            }
        }

        private static void CreatePrismaticBarrierProjectile()
        {
            prismaticBarrierProjectilePrefab = LuxMod.Modules.Asset.CloneProjectilePrefab(
                "CommandoGrenadeProjectile",
                "LuxPrismaticBarrierProjectile");
            // Stripping keeps ProjectileSimple, so it is destroyed right after; this projectile is
            // driven by LuxPrismaticBarrierProjectile instead.
            StripProjectile(prismaticBarrierProjectilePrefab);

            Object.DestroyImmediate(prismaticBarrierProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileSimple>());
            var rigidbody = prismaticBarrierProjectilePrefab.GetComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.drag = 0f;
            rigidbody.angularDrag = 0f;

            // Trigger colliders let the projectile pass through things instead of bouncing like
            // the original grenade.
            foreach (var collider in prismaticBarrierProjectilePrefab.GetComponents<Collider>())
                collider.isTrigger = true;

            var controller = prismaticBarrierProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>();
            controller.procCoefficient = 0f;
            controller.startSound = "";
            controller.allowPrediction = false;
            // Both the direct ghost reference and the address are cleared, so the grenade's ghost
            // is never used. Without the bundle ghost assets, the projectile has no ghost.
            controller.ghostPrefab = null;
            controller.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceGameObject("");

            if (_assetBundle.Contains("LuxPrismaticBarrierGhost") && _assetBundle.Contains("LuxPrismaticBarrierWandEnd"))
            {
                var ghost = R2API.PrefabAPI.InstantiateClone(
                    _assetBundle.LoadAsset<GameObject>("LuxPrismaticBarrierGhost"),
                    "LuxPrismaticBarrierGhostAssembled",
                    false);

                // The two wand ends are parented to a spinning child at plus and minus the
                // configured offset on x, so they orbit the centre at 700 degrees per second.
                var spinner = new GameObject("Spinner");
                spinner.transform.SetParent(ghost.transform, false);
                spinner.AddComponent<Components.LuxSpinner>().degreesPerSecond = 700f;

                var wandEnd = _assetBundle.LoadAsset<GameObject>("LuxPrismaticBarrierWandEnd");
                foreach (float side in new[] { 1f, -1f })
                {
                    var end = Object.Instantiate(wandEnd, spinner.transform);
                    end.name = side > 0f ? "WandEndA" : "WandEndB";
                    end.transform.localPosition = new Vector3(
                        side * LuxStaticValues.prismaticBarrierWandEndOffset, 0f, 0f);
                    end.transform.localRotation = Quaternion.identity;
                }

                var staffPetals = ghost.transform.Find("Staff1");
                if (staffPetals)
                    staffPetals.gameObject.AddComponent<Components.LuxAxisBillboard>().normalIsX = true;

                // Only world-space particle systems get the detach component; local-space ones
                // disappear with the ghost.
                foreach (var particleSystem in ghost.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (particleSystem.main.simulationSpace != ParticleSystemSimulationSpace.World)
                        continue;
                    particleSystem.gameObject.AddComponent<RoR2.DetachParticleOnDestroyAndEndEmission>().particleSystem = particleSystem;
                }

                // Components are added only when missing, so a bundle prefab that already has them
                // is not given duplicates.
                if (!ghost.GetComponent<UnityEngine.Networking.NetworkIdentity>())
                    ghost.AddComponent<UnityEngine.Networking.NetworkIdentity>();
                if (!ghost.GetComponent<RoR2.Projectile.ProjectileGhostController>())
                    ghost.AddComponent<RoR2.Projectile.ProjectileGhostController>();

                if (ghost.GetComponentInChildren<TrailRenderer>(true))
                    ghost.AddComponent<Components.LuxTrailFollower>();

                controller.ghostPrefab = ghost;
            }

            // The component receives the shield effect built in CreatePrismaticBarrierEffects,
            // which is null if that asset was absent.
            var barrierProjectile = prismaticBarrierProjectilePrefab.AddComponent<Components.LuxPrismaticBarrierProjectile>();
            barrierProjectile.speed = LuxStaticValues.prismaticBarrierSpeed;
            barrierProjectile.maxDistance = LuxStaticValues.prismaticBarrierDistance;
            barrierProjectile.radius = LuxStaticValues.prismaticBarrierRadius;
            barrierProjectile.barrierFraction = LuxStaticValues.prismaticBarrierFraction;
            barrierProjectile.shieldEffectPrefab = prismaticBarrierShieldEffect;
        }

        private static void CreateLucentSingularityProjectile()
        {
            lucentSingularityProjectilePrefab = LuxMod.Modules.Asset.CloneProjectilePrefab(
                "CommandoGrenadeProjectile",
                "LuxLucentSingularityProjectile");
            // As with the barrier, ProjectileSimple survives stripping and is destroyed
            // explicitly.
            StripProjectile(lucentSingularityProjectilePrefab);

            Object.DestroyImmediate(lucentSingularityProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileSimple>());
            var singularityRigidbody = lucentSingularityProjectilePrefab.GetComponent<Rigidbody>();
            singularityRigidbody.useGravity = false;
            singularityRigidbody.drag = 0f;
            singularityRigidbody.angularDrag = 0f;

            foreach (var collider in lucentSingularityProjectilePrefab.GetComponents<Collider>())
                collider.isTrigger = true;

            var controller = lucentSingularityProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>();
            controller.procCoefficient = LuxStaticValues.lucentSingularityProcCoefficient;
            controller.startSound = "";
            controller.allowPrediction = false;
            controller.ghostPrefab = null;
            controller.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceGameObject("");

            // The same factor scales the ghost and is passed to the detonation effect, so the nova
            // matches the ghost's size.
            float ghostScale = 1.0833334f;
            if (_assetBundle.Contains("LuxLucentSingularityMissile") && _assetBundle.Contains("LuxLucentSingularityZone"))
            {
                var ghost = R2API.PrefabAPI.InstantiateClone(_assetBundle.LoadAsset<GameObject>("LuxLucentSingularityMissile"), "LuxLucentSingularityGhost", false);
                var staffPetals = ghost.transform.Find("Staff1");
                if (staffPetals)
                    staffPetals.gameObject.AddComponent<Components.LuxAxisBillboard>().normalIsX = true;

                foreach (var particleSystem in ghost.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (particleSystem.main.simulationSpace != ParticleSystemSimulationSpace.World)
                        continue;
                    particleSystem.gameObject.AddComponent<RoR2.DetachParticleOnDestroyAndEndEmission>().particleSystem = particleSystem;
                }

                var zone = Object.Instantiate(
                    _assetBundle.LoadAsset<GameObject>("LuxLucentSingularityZone"), ghost.transform);
                zone.name = "Zone";

                // The zone is raised by (s - 1) × 1.8 and scaled by s. The bubble's inverse scale
                // and offset undo both in ghost space. Example, s = 2: the zone sits at y 1.8 with
                // scale 2, and the bubble at local y -0.9 lands at 0.9 × 2 - 1.8 = 0 with scale 1.
                float sourceScale = LuxStaticValues.lucentSingularityZoneVisualScale;
                float bubbleDiameter = 1.8f;
                zone.transform.localPosition = new Vector3(0f, (sourceScale - 1f) * bubbleDiameter, 0f);
                zone.transform.localRotation = Quaternion.identity;
                zone.transform.localScale = Vector3.one * sourceScale;
                var radiusBubble = zone.transform.Find("RadiusBubble");
                if (radiusBubble)
                {
                    radiusBubble.localScale = Vector3.one / sourceScale;
                    radiusBubble.localPosition = new Vector3(0f, -(sourceScale - 1f) * bubbleDiameter / sourceScale, 0f);
                }

                // The zone starts hidden and is handed to the switcher component, which holds the
                // only reference to it.
                zone.SetActive(false);
                ghost.AddComponent<Components.LuxSingularityGhostSwitcher>().zone = zone;
                ghost.transform.localScale = Vector3.one * ghostScale;
                if (!ghost.GetComponent<UnityEngine.Networking.NetworkIdentity>())
                    ghost.AddComponent<UnityEngine.Networking.NetworkIdentity>();
                if (!ghost.GetComponent<RoR2.Projectile.ProjectileGhostController>())
                    ghost.AddComponent<RoR2.Projectile.ProjectileGhostController>();
                controller.ghostPrefab = ghost;
            }

            var projectile = lucentSingularityProjectilePrefab.AddComponent<Components.LuxLucentSingularityProjectile>();
            projectile.speed = LuxStaticValues.lucentSingularitySpeed;
            projectile.maxRange = LuxStaticValues.lucentSingularityMaxRange;
            projectile.hoverHeight = LuxStaticValues.lucentSingularityHoverHeight;
            projectile.radius = LuxStaticValues.lucentSingularityRadius;
            projectile.zoneDuration = LuxStaticValues.lucentSingularityZoneDuration;
            projectile.slowDuration = LuxStaticValues.lucentSingularitySlowDuration;
            projectile.detonationEffectPrefab = lucentSingularityNovaEffect;
            projectile.detonationEffectScale = ghostScale;
        }

        private static void CreateLightBindingProjectile()
        {
            // Unlike the other two projectiles, this one keeps ProjectileSimple and uses it for
            // straight-line motion.
            lightBindingProjectilePrefab = LuxMod.Modules.Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "LuxLightBindingProjectile");
            StripProjectile(lightBindingProjectilePrefab);

            var rigidbody = lightBindingProjectilePrefab.GetComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.drag = 0f;
            rigidbody.angularDrag = 0f;

            foreach (var collider in lightBindingProjectilePrefab.GetComponents<Collider>())
                collider.isTrigger = true;

            var simpleMovement = lightBindingProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileSimple>();
            simpleMovement.desiredForwardSpeed = LuxStaticValues.lightBindingSpeed;
            simpleMovement.lifetime = LuxStaticValues.lightBindingLifetime;
            // updateAfterFiring lets ProjectileSimple keep applying the configured speed after
            // launch.
            simpleMovement.updateAfterFiring = true;
            simpleMovement.enableVelocityOverLifetime = false;

            var controller = lightBindingProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>();
            controller.procCoefficient = LuxStaticValues.lightBindingProcCoefficient;
            controller.startSound = "";
            controller.ghostPrefab = null;
            controller.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceGameObject("");

            if (_assetBundle.Contains("LuxLightBindingGhost"))
            {
                var ghost = LuxMod.Modules.Asset.CreateProjectileGhostPrefab(_assetBundle, "LuxLightBindingGhost");

                var staffPetals = ghost.transform.Find("Staff1");
                if (staffPetals)
                    staffPetals.gameObject.AddComponent<Components.LuxAxisBillboard>().normalIsX = true;

                foreach (var particleSystem in ghost.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (particleSystem.main.simulationSpace != ParticleSystemSimulationSpace.World)
                        continue;
                    particleSystem.gameObject.AddComponent<RoR2.DetachParticleOnDestroyAndEndEmission>().particleSystem = particleSystem;
                }

                if (ghost.GetComponentInChildren<TrailRenderer>(true))
                    ghost.AddComponent<Components.LuxTrailFollower>();

                controller.ghostPrefab = ghost;
            }

            // The component receives the root and cast effects, which stay null when their bundle
            // assets are missing.
            var projectile = lightBindingProjectilePrefab.AddComponent<Components.LuxLightBindingProjectile>();
            projectile.radius = LuxStaticValues.lightBindingRadius;
            projectile.maxTargets = LuxStaticValues.lightBindingMaxTargets;
            projectile.rootDuration = LuxStaticValues.lightBindingRootDuration;
            projectile.rootEffectPrefab = lightBindingRootEffect;
            projectile.worldImpactEffectPrefab = lightBindingCastEffect;
        }

        /// <summary>
        /// Removes every component except colliders and the exact types listed, then destroys all
        /// child objects. The type check uses exact GetType, so subclasses of the listed types are
        /// removed; only colliders are matched through inheritance.
        /// </summary>
        private static void StripProjectile(GameObject projectile)
        {
            var keepTypes = new System.Collections.Generic.HashSet<System.Type>
            {
                typeof(Transform),
                typeof(UnityEngine.Networking.NetworkIdentity),
                typeof(Rigidbody),
                typeof(RoR2.TeamFilter),
                typeof(RoR2.Projectile.ProjectileController),
                typeof(RoR2.Projectile.ProjectileNetworkTransform),
                typeof(RoR2.Projectile.ProjectileSimple),
                typeof(RoR2.Projectile.ProjectileDamage)
            };
            var components = projectile.GetComponents<Component>();
            // Iterating backwards matches the reverse order used for the children below, so later
            // components are removed before earlier ones.
            for (int i = components.Length - 1; i >= 0; i--)
            {
                var component = components[i];
                if (component == null || component is Collider || keepTypes.Contains(component.GetType()))
                    continue;
                Object.DestroyImmediate(component);
            }

            for (int i = projectile.transform.childCount - 1; i >= 0; i--)
                Object.DestroyImmediate(projectile.transform.GetChild(i).gameObject);
        }
    }
}

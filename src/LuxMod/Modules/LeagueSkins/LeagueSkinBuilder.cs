/*
 * Turns League skin mesh and skeleton files into extra skinned-mesh parts that ride Lux's own rig,
 * and into skin definitions that switch those parts on and off. BuildAll loads the base skeleton
 * once, builds a RigSpace and an optional BaseWeightSource, and then calls Build for each
 * catalogued definition. Build fits the skin skeleton onto the base rig, gives every skin joint a
 * target bone and placement matrix, creates spring bones for hair and cloth, and then builds one
 * mesh, material and renderer per visible part. AddSkins must run afterwards with BuildAll's
 * result, because it reads the renderer infos BuildAll wrote back. The base skeleton, transfer
 * rules and clear-texel caches are static and are kept between calls.
 */
namespace LuxMod.Modules.LeagueSkins
{
    using R2API;
    using RoR2;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Rendering;

    /// <summary>
    /// Converts League skin assets into ordinary Risk of Rain 2 survivor skins.  The community models use
    /// skeletons that differ from Lux's native rig, so each skin is fitted onto that rig and its vertices are
    /// rebound to the rig's bones.
    /// </summary>
    internal static class LeagueSkinBuilder
    {
        private const string Log = "[Lux LeagueSkins] ";

        /// <summary>
        /// Folder and file names for Lux's own rig; BuildAll loads the skeleton from this folder
        /// into baseSkeleton, which the later fitting steps compare against.
        /// </summary>
        internal const string BaseFolder = "Base";
        internal const string BaseSkeletonFile = "lux.skl";
        internal const string BaseMeshFile = "lux.skn";

        internal static readonly string[] BaseExcludedParts = new[] { "pasted__lambert4" };

        /// <summary>
        /// How many nearest base-mesh vertices are requested from the weight source for each vertex
        /// whose weight is being transferred.
        /// </summary>
        internal const int TransferNeighbors = 8;
        /// <summary>
        /// Number of smoothing passes over transferred weights; each pass spreads a vertex's
        /// weights one more ring of edge neighbours outward.
        /// </summary>
        internal const int TransferSmoothIterations = 4;

        /// <summary>
        /// Rig bone carried weapon joints ride; Build falls back to R_Hand and then to the fallback
        /// bone when it is missing.
        /// </summary>
        internal const string WeaponBone = "WEAPON";
        /// <summary>
        /// Joint whose rest position anchors weapon placement, looked up in both the skin skeleton
        /// and the base skeleton.
        /// </summary>
        internal const string WeaponCenterBone = "BUFFBONE_CSTM_WEAPON_6";
        /// <summary>
        /// Rig bone for joints with no mapped ancestor; it is also the target of the new-rig "Root"
        /// joint and a bone that skirts may borrow from.
        /// </summary>
        internal const string FallbackBone = "root";

        internal const bool DynamicBones = true;
        internal static readonly string[] TransferIgnoredBoneKeywords = new[] { "BUFFBONE", "WEAPON" };
        /// <summary>
        /// Loaded lazily by BuildAll and shared by every later call; FitSkin and Build read it, so
        /// they rely on BuildAll having set it first.
        /// </summary>
        private static LeagueSkeleton baseSkeleton;
        /// <summary>
        /// Base joint names FitSkin pairs between the skin and base skeletons; at least three must
        /// be found for a real fit.
        /// </summary>
        internal static readonly string[] CoreJoints = new[] { "hip", "chest", "head", "L_UpArm", "R_UpArm", "L_Hand", "R_Hand", "L_Knee", "R_Knee", "L_Foot", "R_Foot" };
        /// <summary>
        /// Translation from new-rig joint names to base rig names, built once at type
        /// initialisation and consulted by BaseName only for new rigs.
        /// </summary>
        private static readonly Dictionary<string, string> NewRigMap = BuildNewRigMap();

        /// <summary>
        /// Base rig joints whose rest placement anchors the joints below them when a skin joint is placed onto
        /// the base rig.
        /// </summary>
        private static readonly HashSet<string> SnapJoints = new HashSet<string>(new[] { "root", "hip", "spine", "chest", "neck", "head" }
            .Concat(new[] { "Shoulder", "UpArm", "ForeArm", "Hand", "Thigh", "Knee", "Foot", "Toe" }.SelectMany(n => new[] { "L_" + n, "R_" + n })));

        /// <summary>A cloth chain whose tip hangs further than this from straight down is draped.</summary>
        private const float MaxDrapeAngle = 50f;

        /// <summary>The largest angle from straight down a draped chain segment keeps.</summary>
        private const float DrapeAngle = 12f;

        // Joint name substrings that identify a chain holding spring-loaded hair or cloth.  Only extra joints
        // matching one of these are given spring physics; all others ride the skeleton exactly.
        private static readonly string[] SpringHairKeywords = new[] { "hair", "bang", "strand", "tassle", "tassel", "bun", "ponytail", "braid", "streamer", "ribbon", "scarf" };
        /// <summary>
        /// SpringKind checks the hair list before this one, so "ponytail", which also contains
        /// "tail", counts as hair (kind 1) and not cloth.
        /// </summary>
        private static readonly string[] SpringClothKeywords = new[] { "skirt", "cloth", "robe", "cape", "dress", "gown", "tail", "coat", "sash", "sleeve", "cuff" };

        /// <summary>
        /// Keyword lists for MakeTransferRule, which differ from the spring lists: "belt" appears
        /// only among the skirt words, so a belt joint borrows hip weights but never gets spring
        /// physics.
        /// </summary>
        private static readonly string[] HairKeywords = new[] { "hair", "bang", "strand", "tassle", "bun", "ponytail", "braid" };
        private static readonly string[] SkirtKeywords = new[] { "skirt", "cloth", "robe", "cape", "dress", "gown", "belt", "tail", "coat", "sash" };
        /// <summary>
        /// Transfer rules cached by joint name and filled on demand; the Transforms inside come
        /// from the rig passed on the first request for that name.
        /// </summary>
        private static readonly Dictionary<string, TransferRule> transferRules = new Dictionary<string, TransferRule>();
        /// <summary>
        /// Per-texture clear-texel flags keyed by "folder/texture", including a null result, with
        /// the texture's width and height held under the same key in clearSize.
        /// </summary>
        private static readonly Dictionary<string, bool[]> clearCache = new Dictionary<string, bool[]>();
        private static readonly Dictionary<string, Vector2Int> clearSize = new Dictionary<string, Vector2Int>();

        /// <summary>The similarity that places a skin skeleton onto the base rig.</summary>
        private struct SkinFit
        {
            /// <summary>
            /// Uniform scale times an optional half turn; it is applied after subtracting a skin
            /// anchor and before adding a base anchor.
            /// </summary>
            internal Matrix4x4 linear;
            internal Vector3 skinCenter;
            internal Vector3 baseCenter;
            /// <summary>
            /// Root-mean-square distance between the fitted skin core joints and their base
            /// counterparts.
            /// </summary>
            internal float error;
            /// <summary>
            /// True when the fit with the half turn about the vertical axis won.
            /// </summary>
            internal bool turned;
            internal float scale;
        }

        /// <summary>Restricts which base bones a vertex may borrow weights from during transfer.</summary>
        private struct TransferRule
        {
            /// <summary>
            /// A null set allows every bone; otherwise only bones in the set may lend weight.
            /// </summary>
            internal HashSet<Transform> allowed;
            /// <summary>
            /// Bones whose borrowed weight is multiplied by damping before normalising.
            /// </summary>
            internal HashSet<Transform> damped;
            internal float damping;
        }

        /// <summary>
        /// Several new-rig joints can share one base name (Spine2 and Spine3 both map to chest,
        /// KneeUpper and KneeLower to Knee), and the arm names shift by one, so L_Shoulder maps to
        /// L_UpArm.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> BuildNewRigMap()
        {
            Dictionary<string, string> map = new Dictionary<string, string> {
                { "Root", FallbackBone }, { "Pelvis", "hip" }, { "Spine1", "spine" }, { "Spine2", "chest" },
                { "Spine3", "chest" }, { "Neck", "neck" }, { "Head", "head" }, { "Jaw", "jaw" },
                { "Hair1", "hair" }, { "Hair2", "hair_b" }, { "F_Hair", "F_hair" },
                { "F_Belt1", "F_Belt" }, { "F_Belt2", "F_Belt_b" } };
            // The same pattern is added for both sides, for example R_Elbow to R_ForeArm.
            foreach (string side in new[] { "L", "R" })
            {
                map[side + "_Clavicle"] = side + "_Shoulder";
                map[side + "_Shoulder"] = side + "_UpArm";
                map[side + "_Elbow"] = side + "_ForeArm";
                map[side + "_Hand"] = side + "_Hand";
                map[side + "_Hip"] = side + "_Thigh";
                map[side + "_KneeUpper"] = side + "_Knee";
                map[side + "_KneeLower"] = side + "_Knee";
                map[side + "_Foot"] = side + "_Foot";
                map[side + "_Toe"] = side + "_Toe";
                // The four finger chains map onto successive suffixed names of one Finger_Index
                // chain, so L_Ring1 becomes L_Finger_Index_e.
                map[side + "_Index1"] = side + "_Finger_Index";
                map[side + "_Index2"] = side + "_Finger_Index_b";
                map[side + "_Middle1"] = side + "_Finger_Index_c";
                map[side + "_Middle2"] = side + "_Finger_Index_d";
                map[side + "_Ring1"] = side + "_Finger_Index_e";
                map[side + "_Ring2"] = side + "_Finger_Index_f";
                map[side + "_Pinky1"] = side + "_Finger_Index_g";
                map[side + "_Pinky2"] = side + "_Finger_Index_h";
                map[side + "_Thumb1"] = side + "_Thumb_Index";
                map[side + "_Thumb2"] = side + "_Thumb_Index_b";

                // Per-side cloth chains.
                map["B_" + side + "_Cloth1"] = "B_" + side + "_Cloth";
                map["B_" + side + "_Cloth2"] = "B_" + side + "_Cloth_b";
                map["F_" + side + "_Cloth1"] = "F_" + side + "_Cloth";
                map[side + "_Cloth1"] = side + "_Cloth";
            }
            return map;
        }

        /// <summary>
        /// Builds every catalogued League skin onto the body model (and onto the display model, when there is
        /// one) and registers the new renderers with the character model.
        /// </summary>
        internal static List<BuiltLeagueSkin> BuildAll(GameObject bodyModel, SkinnedMeshRenderer bodyRenderer,
            CharacterModel characterModel, GameObject displayModel)
        {
            // Every early failure returns this list empty, so a caller always gets a list and not
            // an exception.
            List<BuiltLeagueSkin> built = new List<BuiltLeagueSkin>();
            // Unity's bool conversion treats destroyed objects the same as null.
            if (!bodyModel || !bodyRenderer || !characterModel)
            {
                return built;
            }

            try
            {
                // The skeleton is read only on the first successful call; a missing file leaves it
                // null so a later call tries again.
                if (baseSkeleton == null)
                {
                    byte[] skl = LeagueResources.Load(BaseFolder, BaseSkeletonFile);
                    if (skl == null)
                    {
                        return built;
                    }

                    baseSkeleton = LeagueSkeleton.Read(skl);
                }
            }
            catch (Exception)
            {
                // A parse failure leaves baseSkeleton null as well, because the assignment never
                // happens.
                return built;
            }

            RigSpace rig;
            try {
                // Without a rig space no skin can be placed, so a failure ends the whole build.
                rig = RigSpace.Create(baseSkeleton, bodyModel, bodyRenderer);
            } catch (Exception) {
                return built;
            }
            // Stays null when creation fails; BuildPartMesh then turns weight transfer off for
            // every part.
            BaseWeightSource weightSource = null;
            try
            {
                weightSource = BaseWeightSource.Create(baseSkeleton, rig);
            }
            catch
            {
                // Without a weight source the skins are still built, only without weight transfer.
            }

            // The first base renderer's material is the template every League material copies;
            // GetMaterial falls back to another material when there is none.
            Material template = characterModel.baseRendererInfos.Length > 0 ? characterModel.baseRendererInfos[0].defaultMaterial : null;
            // Working copy that each built part appends its renderer info to; it is written back
            // to the character model once all definitions are done.
            List<CharacterModel.RendererInfo> rendererInfos = characterModel.baseRendererInfos.ToList();
            foreach (LeagueSkinDefinition definition in LeagueSkinCatalog.definitions)
            {
                try
                {
                    // Build returns null when the mesh or skeleton file is missing, and such a
                    // skin is skipped.
                    BuiltLeagueSkin result = Build(definition, rig, template, displayModel, rendererInfos, weightSource);
                    if (result != null)
                    {
                        built.Add(result);
                    }
                }
                catch
                {
                    // A damaged optional asset should not remove the default survivor or the remaining skins.
                }
            }
            // The array is replaced, not changed in place, so this assignment is what makes the
            // new parts known to the character model.
            characterModel.baseRendererInfos = rendererInfos.ToArray();

            return built;
        }

        /// <summary>Hides the League parts in the existing skins and adds one skin definition per League skin.</summary>
        internal static void AddSkins(List<SkinDef> skins, List<BuiltLeagueSkin> leagueSkins, GameObject bodyModel,
            GameObject[] baseObjects, CharacterModel characterModel)
        {
            // With nothing built, the existing skins are left untouched.
            if (leagueSkins.Count == 0)
            {
                return;
            }

            // Destroyed or null base objects are dropped before they are used in activations.
            baseObjects = baseObjects.Where(o => o).ToArray();
            List<GameObject> leagueObjects = leagueSkins.SelectMany(s => s.parts).ToList();

            // Each existing skin is extended to switch the base objects on and every League part
            // off, so selecting it restores the plain survivor.
            foreach (SkinDef skin in skins)
            {
                // A skin with no activations is treated as having an empty list.
                List<SkinDef.GameObjectActivation> activations = (skin.gameObjectActivations ?? new SkinDef.GameObjectActivation[0]).ToList();
                foreach (GameObject part in baseObjects)
                {
                    activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = true });
                }
                foreach (GameObject part in leagueObjects)
                {
                    activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = false });
                }
                skin.gameObjectActivations = activations.ToArray();
            }

            // The first existing skin's icon stands in for League skins that have no icon of their
            // own.
            Sprite baseIcon = skins.Count > 0 ? skins[0].icon : null;
            foreach (BuiltLeagueSkin skin in leagueSkins)
            {
                // Registers the name token with the display name wrapped in a colour tag.
                LanguageAPI.Add(skin.definition.nameToken, "<color=#ffa700>" + skin.definition.displayName + "</color>");

                List<SkinDef.GameObjectActivation> activations = new List<SkinDef.GameObjectActivation>();
                foreach (GameObject part in baseObjects)
                {
                    activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = false });
                }
                foreach (GameObject part in leagueObjects)
                {
                    // Only this skin's own parts are switched on; the parts of every other League
                    // skin are switched off.
                    activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = skin.parts.Contains(part) });
                }

                // Uses characterModel.baseRendererInfos, which BuildAll has already extended, so
                // AddSkins is meant to run after BuildAll.
                SkinDef def = Skins.CreateSkinDef(skin.definition.nameToken, skin.icon ? skin.icon : baseIcon, characterModel.baseRendererInfos, bodyModel, null);
                def.gameObjectActivations = activations.ToArray();

                skins.Add(def);
            }
        }

        // ------------------------------------------------------------------
        // Placing a skin's own rig onto Lux's native skeleton.
        // ------------------------------------------------------------------

        private static Dictionary<string, Transform> CollectBones(GameObject root)
        {
            // Maps every transform name under the root, including inactive objects and the root
            // itself, to a Transform.
            Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                // On duplicate names the first transform in the order GetComponentsInChildren
                // returns is kept.
                if (!bones.ContainsKey(t.name))
                {
                    bones[t.name] = t;
                }
            }
            return bones;
        }

        /// <summary>The slash-separated path from root down to target.</summary>
        private static string PathFrom(Transform root, Transform target)
        {
            // Walks up from the target and prepends each name; the root's own name is left out, so
            // root Model and target Model/Mesh/Body give "Mesh/Body" for Transform.Find.
            List<string> names = new List<string>();
            for (Transform t = target; t && t != root; t = t.parent)
            {
                names.Insert(0, t.name);
            }
            return string.Join("/", names);
        }

        private static bool IsNewRig(LeagueSkeleton skeleton)
        {
            // A skeleton with either "Pelvis" or "Spine1" uses the new naming and goes through
            // NewRigMap.
            return skeleton.index.ContainsKey("Pelvis") || skeleton.index.ContainsKey("Spine1");
        }

        /// <summary>The base rig joint a League skin joint belongs to, or null when it has none of its own.</summary>
        private static string BaseName(LeagueSkeleton skeleton, bool newRig, string name)
        {
            // Old-rig names are used as they are and are expected to match base names directly.
            if (!newRig)
            {
                return name;
            }

            // New-rig names missing from the map yield null, meaning the joint has no base joint
            // of its own.
            return NewRigMap.TryGetValue(name, out string mapped) ? mapped : null;
        }

        /// <summary>True when the joint or one of its ancestors is named like a weapon or wand.</summary>
        private static bool IsWeaponJoint(LeagueSkeleton skeleton, int joint)
        {
            // Walks the parent chain until a negative parent; a case-insensitive substring match
            // on any ancestor marks the whole subtree.
            for (int j = joint; j >= 0; j = skeleton.parents[j])
            {
                string n = skeleton.names[j];
                if (n.IndexOf("weapon", StringComparison.OrdinalIgnoreCase) >= 0
                    || n.IndexOf("wand", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static Vector3 Position(Matrix4x4 m)
        {
            // The fourth column of a rest matrix holds the joint's position.
            return m.GetColumn(3);
        }

        /// <summary>
        /// Fits one skin skeleton onto the base rig using its core joints: a uniform scale about the centroids,
        /// with or without a mirror, whichever leaves the smaller error.  With fewer than three core joints the
        /// identity is used.
        /// </summary>
        private static SkinFit FitSkin(LeagueSkeleton skeleton, bool newRig)
        {
            List<Vector3> skin = new List<Vector3>();
            List<Vector3> baseRig = new List<Vector3>();
            HashSet<string> seen = new HashSet<string>();
            // Each skin joint is translated to its base name and paired with the base rest
            // position of that name.
            for (int i = 0; i < skeleton.names.Length; i++)
            {
                string name = BaseName(skeleton, newRig, skeleton.names[i]);
                // Only the first skin joint mapping to each core name is kept, so Spine2 and
                // Spine3 do not both pair with chest.
                if (name != null && Array.IndexOf(CoreJoints, name) >= 0 && !seen.Contains(name) && baseSkeleton.index.ContainsKey(name))
                {
                    seen.Add(name);
                    skin.Add(Position(skeleton.rest[i]));
                    baseRig.Add(Position(baseSkeleton.rest[baseSkeleton.index[name]]));
                }
            }

            // The error starts at the largest float so the first candidate fit always replaces it.
            SkinFit best = new SkinFit { linear = Matrix4x4.identity, error = float.MaxValue, scale = 1f };
            // With fewer than three pairs the identity is returned with both centres at zero, so
            // placement relies only on the anchor points Build chooses.
            if (skin.Count < 3)
            {
                best.error = 0f;
                return best;
            }

            Vector3 skinCenter = Vector3.zero, baseCenter = Vector3.zero;
            for (int i = 0; i < skin.Count; i++)
            {
                skinCenter += skin[i];
                baseCenter += baseRig[i];
            }
            // Centroids of the paired points; the fit scales about the skin centroid and moves it
            // onto the base centroid.
            skinCenter /= skin.Count;
            baseCenter /= baseRig.Count;

            // Some skins are baked mirrored, so the mirrored fit is tried as well.
            foreach (bool mirror in new[] { false, true })
            {
                // Scaling by (-1, 1, -1) is a half turn about the vertical axis, since two flipped
                // axes keep the handedness.
                Matrix4x4 m = mirror ? Matrix4x4.Scale(new Vector3(-1f, 1f, -1f)) : Matrix4x4.identity;

                // The scale is the ratio of the spreads of both point sets around their centroids.
                float baseVariance = 0f;
                // The base spread is the same in both passes and is recomputed each time.
                foreach (Vector3 point in baseRig)
                {
                    baseVariance += (point - baseCenter).sqrMagnitude;
                }
                float variance = 0f;
                for (int i = 0; i < skin.Count; i++)
                {
                    variance += (m.MultiplyVector(skin[i] - skinCenter)).sqrMagnitude;
                }
                // The square root of the spread ratio gives the uniform scale; a base spread of 4
                // against a skin spread of 1 gives a scale of 2. If every skin point coincides,
                // the scale falls back to 1.
                float scale = variance > 0f ? Mathf.Sqrt(baseVariance / variance) : 1f;

                float error = 0f;
                for (int i = 0; i < skin.Count; i++)
                {
                    // Residual of each fitted skin joint against its base joint.
                    error += (m.MultiplyVector(skin[i] - skinCenter) * scale + baseCenter - baseRig[i]).sqrMagnitude;
                }
                // Root-mean-square error; for example, residuals squared of 0.02 and 0.06 over two
                // pairs give the square root of 0.04, which is 0.2.
                error = Mathf.Sqrt(error / skin.Count);

                // The comparison is strict, so on an exact tie the unturned fit is kept.
                if (error < best.error)
                {
                    // The scale is applied after the half turn; both are uniform about the origin,
                    // so the order does not change the result.
                    best = new SkinFit { linear = Matrix4x4.Scale(Vector3.one * scale) * m, skinCenter = skinCenter,
                        baseCenter = baseCenter, error = error, turned = mirror, scale = scale };
                }
            }
            return best;
        }

        // ------------------------------------------------------------------
        // Meshes.
        // ------------------------------------------------------------------

        private static BuiltLeagueSkin Build(LeagueSkinDefinition definition, RigSpace rig, Material template,
            GameObject displayModel, List<CharacterModel.RendererInfo> rendererInfos, BaseWeightSource weightSource)
        {
            // Both the mesh and the skeleton file are needed; a missing one skips this skin.
            byte[] skn = LeagueResources.Load(definition.folder, definition.meshFile);
            byte[] skl = LeagueResources.Load(definition.folder, definition.skeletonFile);
            if (skn == null || skl == null)
            {
                return null;
            }

            LeagueMesh mesh = LeagueMesh.Read(skn);
            LeagueSkeleton skeleton = LeagueSkeleton.Read(skl);
            bool newRig = IsNewRig(skeleton);
            int count = skeleton.names.Length;

            // Each skin joint follows the base rig bone of its nearest mapped ancestor.  The weapon and its
            // chain ride the carried-weapon bone.  Joints that map nowhere follow the fallback bone.
            SkinFit fit = FitSkin(skeleton, newRig);
            // Per skin joint: the rig bone it rides, the matrix placing its rest-space vertices in
            // renderer space, and whether it is an extra joint borrowing another's bone.
            Transform[] jointTargets = new Transform[count];
            Matrix4x4[] jointMatrices = new Matrix4x4[count];
            bool[] jointIsExtra = new bool[count];
            // The rig's fallback bone, or the renderer's root bone when the rig lacks it.
            Transform fallback = rig.Bone(FallbackBone) ?? rig.renderer.rootBone;
            Transform weapon = rig.Bone(WeaponBone) ?? rig.Bone("R_Hand") ?? fallback;
            // The weapon anchor is the first of "Weapon", the weapon-centre bone and the weapon
            // bone found in the skin skeleton; with none, the fit centre is used.
            int center = skeleton.index.TryGetValue("Weapon", out int weaponJoint) ? weaponJoint
                : skeleton.index.TryGetValue(WeaponCenterBone, out int centerJoint) ? centerJoint
                : skeleton.index.TryGetValue(WeaponBone, out int weaponBone) ? weaponBone : -1;
            Vector3 skinCenter = center >= 0 ? Position(skeleton.rest[center]) : fit.skinCenter;
            // The base-side weapon anchor comes from the base skeleton's weapon-centre joint, or
            // from the fit centre when it is absent.
            Vector3 baseCenter = baseSkeleton.index.TryGetValue(WeaponCenterBone, out int baseCenterJoint)
                ? Position(baseSkeleton.rest[baseCenterJoint]) : fit.baseCenter;

            for (int j = 0; j < count; j++)
            {
                Vector3 skinPoint;
                Vector3 basePoint;
                // Weapon joints are placed by moving the skin weapon anchor onto the base weapon
                // anchor, whatever their own mapped ancestor would say.
                if (IsWeaponJoint(skeleton, j))
                {
                    jointTargets[j] = weapon;
                    skinPoint = skinCenter;
                    basePoint = baseCenter;
                }
                else
                {
                    // A joint that is not among Lux's own bones follows its nearest mapped ancestor.
                    int ancestor = j;
                    string name = null;
                    // The search stops at the first ancestor (the joint itself included) whose
                    // base name exists both in the base skeleton and as a rig bone.
                    while (ancestor >= 0)
                    {
                        name = BaseName(skeleton, newRig, skeleton.names[ancestor]);
                        if (name != null && baseSkeleton.index.ContainsKey(name) && rig.Bone(name))
                        {
                            break;
                        }
                        ancestor = skeleton.parents[ancestor];
                    }
                    if (ancestor >= 0)
                    {
                        jointTargets[j] = rig.Bone(name);
                        // A joint that borrows an ancestor's bone is an extra joint.
                        jointIsExtra[j] = ancestor != j;

                        // The nearest snap joint at or above the ancestor anchors the placement: its skin rest
                        // position is moved onto the matching base rest position.
                        int home = ancestor;
                        // The anchor walk starts at the ancestor already found, so the anchor is
                        // that joint or lies above it.
                        string snapName = name;
                        while (home >= 0)
                        {
                            snapName = BaseName(skeleton, newRig, skeleton.names[home]);
                            if (snapName != null && SnapJoints.Contains(snapName) && baseSkeleton.index.ContainsKey(snapName))
                            {
                                break;
                            }
                            home = skeleton.parents[home];
                        }
                        // With no snap joint above, the fit centroids act as anchors.
                        if (home >= 0)
                        {
                            skinPoint = Position(skeleton.rest[home]);
                            basePoint = Position(baseSkeleton.rest[baseSkeleton.index[snapName]]);
                        }
                        else
                        {
                            // Here the fit's own centroids anchor the placement.
                            skinPoint = fit.skinCenter;
                            basePoint = fit.baseCenter;
                        }
                    }
                    else
                    {
                        // Nothing similarly named; its weights are transferred from the base mesh instead.
                        jointTargets[j] = fallback;
                        jointIsExtra[j] = true;
                        skinPoint = fit.skinCenter;
                        basePoint = fit.baseCenter;
                    }
                }

                // Reads right to left: subtract the skin anchor, scale and turn, add the base
                // anchor, then convert to renderer space. With skin anchor (0,1,0), base anchor
                // (0,2,0) and scale 2, the rest point (0,1.5,0) becomes (0,0.5,0), then (0,1,0),
                // then (0,3,0) before the last conversion.
                jointMatrices[j] = rig.leagueToRenderer * Matrix4x4.Translate(basePoint) * fit.linear * Matrix4x4.Translate(-skinPoint);
            }

            // Only extra joints of hair or cloth chains stay extra; the others simply ride their target bone.
            for (int j = 0; j < count; j++)
            {
                // Extra joints that match no hair or cloth keyword lose the flag here, so their
                // vertices ride the target bone directly with neither weight transfer nor spring
                // bones.
                if (jointIsExtra[j] && SpringKind(skeleton.names[j]) == 0)
                {
                    jointIsExtra[j] = false;
                }
            }

            BuiltLeagueSkin result = new BuiltLeagueSkin { definition = definition };

            // The icon comes from the icon folder or, when none is set, from the skin folder; a
            // definition without an icon texture gets no icon.
            byte[] iconFile = string.IsNullOrEmpty(definition.iconTexture) ? null
                : LeagueResources.Load(definition.iconFolder ?? definition.folder, definition.iconTexture);
            if (iconFile != null)
            {
                result.icon = LeagueTextures.LoadIcon(iconFile, definition.nameToken + "_Icon");
            }

            // Materials are shared between parts of this skin only, keyed by texture file name
            // without regard to case.
            Dictionary<string, Material> materialCache = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
            // Hidden part names are compared without regard to case; a null list hides nothing.
            HashSet<string> hidden = new HashSet<string>(definition.hiddenParts ?? new string[0], StringComparer.OrdinalIgnoreCase);

            Transform rendererTransform = rig.renderer.transform;
            Transform displayTemplate = null;
            Dictionary<string, Transform> displayBones = null;
            // The display copy is found by the renderer's path under the body model, and its bones
            // are indexed by name for remapping.
            if (displayModel)
            {
                displayTemplate = displayModel.transform.Find(PathFrom(rig.model.transform, rendererTransform));
                displayBones = CollectBones(displayModel);
            }

            // Dynamic bones are created once per skin, on the body and mirrored on the display model, so that
            // every part can share them.
            List<SpringChainBone> bodySprings = new List<SpringChainBone>();
            List<SpringChainBone> displaySprings = new List<SpringChainBone>();
            // Must run before any part mesh is built: it replaces the targets, matrices and extra
            // flags of spring joints, which BuildPartMesh then reads.
            CreateDynamicBones(definition, mesh, skeleton, hidden, jointTargets, jointMatrices, jointIsExtra, rig, displayBones, bodySprings, displaySprings);
            GameObject displayParent = null;

            // Each visible part becomes its own mesh, material and inactive renderer object.
            foreach (LeagueMeshPart part in mesh.parts)
            {
                if (hidden.Contains(part.name))
                {
                    continue;
                }

                List<Transform> partBones = new List<Transform>();
                Mesh partMesh = BuildPartMesh(definition, part, mesh, skeleton, jointTargets,
                    jointMatrices, jointIsExtra, weightSource, rig, partBones);
                // Bind poses are in the same order as partBones, which BuildPartMesh filled in
                // bone-slot order, so the indices in the bone weights line up with them.
                Matrix4x4[] bindposes = new Matrix4x4[partBones.Count];
                for (int i = 0; i < partBones.Count; i++)
                {
                    bindposes[i] = rig.Bindpose(partBones[i]);
                }
                partMesh.bindposes = bindposes;

                // The material is chosen after the mesh exists because the cutout test samples the
                // mesh's UVs.
                Material material = GetMaterial(definition, part.name, template, materialCache, partMesh);
                string objectName = "LeagueSkin_" + definition.folder + "_" + part.name;
                // The body copy sits beside the body renderer with the same local transform, root
                // bone and bounds.
                GameObject copy = CreatePart(objectName, rendererTransform, partMesh, material, partBones.ToArray(), rig.renderer.rootBone, rig.renderer.localBounds);
                result.parts.Add(copy);

                // Registered with the character model so its overlays and visibility apply to the part.
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = copy.GetComponent<SkinnedMeshRenderer>(),
                    defaultMaterial = material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    hideOnDeath = false
                });

                if (displayTemplate && displayBones != null)
                {
                    // Display bones are matched by name and left null where missing; spring bones
                    // were added to displayBones earlier, so they resolve too.
                    Transform[] displayPartBones = partBones
                        .Select(b => displayBones.TryGetValue(b.name, out Transform t) ? t : null).ToArray();
                    Transform displayRoot = rig.renderer.rootBone && displayBones.TryGetValue(rig.renderer.rootBone.name, out Transform dr) ? dr : null;
                    GameObject displayCopy = CreatePart(objectName, displayTemplate, partMesh, material, displayPartBones, displayRoot, rig.renderer.localBounds);
                    // The first display part created hosts the display spring component.
                    if (!displayParent)
                    {
                        displayParent = displayCopy;
                    }
                }
            }

            // The body spring component goes on the first body part and drives every spring bone
            // of this skin.
            if (bodySprings.Count > 0 && result.parts.Count > 0)
            {
                result.parts[0].AddComponent<LuxSpringBones>().Setup(bodySprings, rig.model.transform);
                // The display chain is only attached when it is complete; CreateDynamicBones
                // empties it otherwise, and the counts then differ.
                if (displayParent && displaySprings.Count == bodySprings.Count)
                {
                    displayParent.AddComponent<LuxSpringBones>().Setup(displaySprings, displayModel.transform);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 1 for hair, 2 for cloth and 0 for anything else, matching names as lowercase
        /// substrings with hair checked first.
        /// </summary>
        private static int SpringKind(string jointName)
        {
            string normalised = jointName.ToLowerInvariant();
            if (SpringHairKeywords.Any(k => normalised.Contains(k)))
            {
                return 1;
            }
            if (SpringClothKeywords.Any(k => normalised.Contains(k)))
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Turns every weighted extra hair or cloth joint, together with its extra hair or cloth ancestors, into a
        /// bone of its own that the spring simulation drives.  Chain roots hang from their joint's target bone,
        /// the rest from their dynamic parent.  The same chain is mirrored on the display model when every root
        /// finds its bone there.
        /// </summary>
        private static void CreateDynamicBones(LeagueSkinDefinition definition, LeagueMesh mesh, LeagueSkeleton skeleton, HashSet<string> hidden,
            Transform[] jointTargets, Matrix4x4[] jointMatrices, bool[] jointIsExtra, RigSpace rig, Dictionary<string, Transform> displayBones,
            List<SpringChainBone> body, List<SpringChainBone> display)
        {
            int count = skeleton.names.Length;
            // A joint counts as weighted when any vertex of a visible part gives it more than 0.01
            // of its weight.
            bool[] weighted = new bool[count];
            foreach (LeagueMeshPart part in mesh.parts)
            {
                if (hidden.Contains(part.name))
                {
                    continue;
                }
                // The vertex loop also stops at the end of the position buffer, so an overlong
                // part range cannot read past it.
                for (int v = part.vertexStart; v < part.vertexStart + part.vertexCount && v < mesh.positions.Length; v++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        if (mesh.weights[v * 4 + k] > 0.01f)
                        {
                            int joint = Joint(mesh, skeleton, v, k);
                            if (joint >= 0 && joint < count)
                            {
                                weighted[joint] = true;
                            }
                        }
                    }
                }
            }

            // Joints without a declared parent are attached to the longest joint name theirs extends with an
            // underscore ("Head_003" under "Head"), and take over that joint's placement.
            int[] parentOf = new int[count];
            for (int j = 0; j < count; j++)
            {
                // Declared parents are kept; only root joints (parent below zero) look for a
                // name-prefix parent.
                parentOf[j] = skeleton.parents[j];
                if (parentOf[j] >= 0)
                {
                    continue;
                }
                int best = -1;
                // Of all joints whose name plus "_" begins this joint's name, the longest wins, so
                // "Head_003" picks "Head_00" over "Head" if both exist... only when "Head_003"
                // starts with "Head_00_", which it does not, so "Head" is chosen.
                for (int c = 0; c < count; c++)
                {
                    if (c == j)
                    {
                        continue;
                    }
                    string candidate = skeleton.names[c];
                    if (skeleton.names[j].StartsWith(candidate + "_", StringComparison.OrdinalIgnoreCase)
                        && (best < 0 || candidate.Length > skeleton.names[best].Length))
                    {
                        best = c;
                    }
                }
                if (best >= 0)
                {
                    parentOf[j] = best;
                    // Taking the adopted parent's matrix keeps the joint placed like the joint it
                    // now hangs from.
                    jointMatrices[j] = jointMatrices[best];
                }
            }

            bool[] dynamic = new bool[count];
            for (int j = 0; j < count; j++)
            {
                if (!weighted[j])
                {
                    continue;
                }
                // From each weighted joint the walk marks itself and its ancestors while they stay
                // extra, non-weapon and hair or cloth, so the topmost such joint becomes the chain
                // root.
                for (int k = j; k >= 0 && jointIsExtra[k] && !IsWeaponJoint(skeleton, k) && SpringKind(skeleton.names[k]) != 0; k = parentOf[k])
                {
                    dynamic[k] = true;
                }
            }

            int[] depth = new int[count];
            for (int j = 0; j < count; j++)
            {
                // Depth counts ancestors; the walk is capped at count steps so a parent cycle
                // cannot loop forever.
                for (int k = 0, p = parentOf[j]; p >= 0 && k < count; k++, p = parentOf[p])
                {
                    depth[j]++;
                }
            }
            // Sorting by depth puts every parent before its children, which bone creation needs
            // since a child's parent bone must already exist.
            int[] order = Enumerable.Range(0, count).Where(j => dynamic[j]).OrderBy(j => depth[j]).ToArray();
            if (order.Length == 0)
            {
                return;
            }

            // Cloth chains that stick out are turned into a downward drape before their bones are created.
            DrapeClothChains(skeleton, order, parentOf, dynamic, depth, jointMatrices, rig);

            // Bones for the body and the display model, each joint's placed rest position, and
            // each joint's index in the body spring list, with -1 meaning none.
            Transform[] bones = new Transform[count];
            Transform[] dBones = new Transform[count];
            Vector3[] restWorld = new Vector3[count];
            int[] bodyIndex = new int[count];
            for (int j = 0; j < count; j++)
            {
                bodyIndex[j] = -1;
            }
            bool withDisplay = displayBones != null;
            foreach (int j in order)
            {
                // The joint's rest position placed in renderer space by its final, possibly
                // draped, matrix.
                Vector3 world = jointMatrices[j].MultiplyPoint3x4(Position(skeleton.rest[j]));
                restWorld[j] = world;

                int p = parentOf[j];
                bool underDynamic = p >= 0 && dynamic[p];
                Transform parentBone = underDynamic ? bones[p] : jointTargets[j];
                // Under a dynamic parent the bone sits at a plain offset from the parent's placed
                // position; otherwise the parent's bind pose turns the renderer-space position
                // into that bone's local space.
                Matrix4x4 local = underDynamic ? Matrix4x4.Translate(world - restWorld[p])
                    : rig.Bindpose(parentBone) * Matrix4x4.Translate(world);

                string boneName = "LeagueBone_" + definition.folder + "_" + skeleton.names[j];
                Transform bone = NewBone(boneName, parentBone, local);
                bones[j] = bone;
                // A pure translation bind pose, so a vertex at the joint's placed position lies at
                // this bone's origin in bind space.
                rig.SetBindpose(bone, Matrix4x4.Translate(-world));
                // From here on vertices weighted to this joint bind straight to the new bone and
                // take no transfer.
                jointTargets[j] = bone;
                jointIsExtra[j] = false;

                // Recorded before the add so children can name this bone's index as their parent.
                bodyIndex[j] = body.Count;
                body.Add(new SpringChainBone { bone = bone, parent = underDynamic ? bodyIndex[p] : -1, kind = SpringKind(skeleton.names[j]) });

                if (withDisplay)
                {
                    Transform displayParentBone;
                    if (underDynamic)
                    {
                        displayParentBone = dBones[p];
                    }
                    else
                    {
                        // A chain root finds its display parent by the body parent bone's name.
                        displayParentBone = displayBones.TryGetValue(parentBone.name, out Transform t) ? t : null;
                        // Without a matching display bone the display chain is dropped; the body keeps its own.
                        if (!displayParentBone)
                        {
                            // Once one root misses its display bone, no further display bones are
                            // made and the list is cleared at the end.
                            withDisplay = false;
                            continue;
                        }
                    }
                    Transform dBone = NewBone(boneName, displayParentBone, local);
                    dBones[j] = dBone;
                    // Registering the new bone lets Build map part bones to display bones by name.
                    displayBones[boneName] = dBone;
                    // Body indices serve for the display list too, because both lists grow
                    // together while the display mirror is kept.
                    display.Add(new SpringChainBone { bone = dBone, parent = underDynamic ? bodyIndex[p] : -1, kind = SpringKind(skeleton.names[j]) });
                }
            }
            if (!withDisplay)
            {
                display.Clear();
            }
        }

        /// <summary>
        /// Drapes each dynamic cloth chain whose tip points more than <see cref="MaxDrapeAngle"/> away from
        /// straight down: every segment, from the root outward, is turned towards straight down until it is at
        /// most <see cref="DrapeAngle"/> from it, carrying the joints below along.
        /// </summary>
        private static void DrapeClothChains(LeagueSkeleton skeleton, int[] order, int[] parentOf, bool[] dynamic, int[] depth,
            Matrix4x4[] jointMatrices, RigSpace rig)
        {
            // Straight down in renderer space, derived from the League up axis through the
            // conversion matrix.
            Vector3 down = -rig.leagueToRenderer.MultiplyVector(Vector3.up).normalized;
            foreach (int root in order)
            {
                // Only chain roots are handled; joints under a dynamic parent are moved as part of
                // their root's chain.
                if (parentOf[root] >= 0 && dynamic[parentOf[root]])
                {
                    continue;
                }
                if (SpringKind(skeleton.names[root]) != 2)
                {
                    continue;
                }

                // The chain is every dynamic joint that descends from the root, in depth order.
                List<int> chain = order.Where(j => IsInChain(j, root, parentOf)).ToList();
                // The deepest joint is the tip; on a depth tie the first in order is taken.
                int tip = chain.OrderByDescending(j => depth[j]).First();
                if (tip == root)
                {
                    continue;
                }

                Vector3 rootPoint = jointMatrices[root].MultiplyPoint3x4(Position(skeleton.rest[root]));
                Vector3 span = jointMatrices[tip].MultiplyPoint3x4(Position(skeleton.rest[tip])) - rootPoint;
                // Chains of zero length, or whose root-to-tip line is already within MaxDrapeAngle
                // of down, are left as they are.
                if (span.sqrMagnitude < 1e-8f || Vector3.Angle(down, span) <= MaxDrapeAngle)
                {
                    continue;
                }

                // Segments are turned from the root outward, so each segment is measured after its
                // parents' turns have moved it.
                foreach (int joint in chain.Where(c => c != root).OrderBy(c => depth[c]))
                {
                    int parent = parentOf[joint];
                    Vector3 pivot = jointMatrices[parent].MultiplyPoint3x4(Position(skeleton.rest[parent]));
                    Vector3 segment = jointMatrices[joint].MultiplyPoint3x4(Position(skeleton.rest[joint])) - pivot;
                    if (segment.sqrMagnitude < 1e-8f)
                    {
                        continue;
                    }
                    float angle = Vector3.Angle(down, segment);
                    if (angle <= DrapeAngle)
                    {
                        continue;
                    }

                    // Slerp by DrapeAngle / angle lands exactly DrapeAngle from down; a segment 60
                    // degrees off gives t = 0.2, which is 12 degrees.
                    Vector3 target = Vector3.Slerp(down, segment.normalized, DrapeAngle / angle);
                    // A rotation about the parent's placed position, taking the segment onto the
                    // target direction.
                    Matrix4x4 turn = Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.FromToRotation(segment, target)) * Matrix4x4.Translate(-pivot);
                    foreach (int other in chain)
                    {
                        // The joint and every chain joint below it are turned together, keeping
                        // the chain connected.
                        if (other == joint || other != root && IsInChain(other, joint, parentOf))
                        {
                            jointMatrices[other] = turn * jointMatrices[other];
                        }
                    }
                }
            }
        }

        private static bool IsInChain(int joint, int root, int[] parentOf)
        {
            // The walk is capped at the array length so a parent cycle cannot loop forever.
            for (int j = joint, steps = 0; j >= 0 && steps < parentOf.Length; j = parentOf[j], steps++)
            {
                if (j == root)
                {
                    return true;
                }
            }
            return false;
        }

        private static Transform NewBone(string name, Transform parent, Matrix4x4 local)
        {
            Transform bone = new GameObject(name).transform;
            bone.SetParent(parent, false);
            // The matrix is split into position, rotation and scale on the new child's local
            // transform.
            bone.localPosition = local.GetColumn(3);
            bone.localRotation = local.rotation;
            bone.localScale = local.lossyScale;
            return bone;
        }

        /// <summary>
        /// Builds the mesh of one part in the renderer's space.  Weight held by extra joints is transferred from
        /// the nearest base mesh vertices and then smoothed over the part's edges; the bones the mesh uses are
        /// appended to <paramref name="bones"/>.
        /// </summary>
        private static Mesh BuildPartMesh(LeagueSkinDefinition definition, LeagueMeshPart part, LeagueMesh mesh, LeagueSkeleton skeleton,
            Transform[] jointTargets, Matrix4x4[] jointMatrices, bool[] jointIsExtra, BaseWeightSource weightSource, RigSpace rig, List<Transform> bones)
        {
            // Maps each bone to its index in the caller's bone list; slots are handed out in order
            // of first use.
            Dictionary<Transform, int> boneSlots = new Dictionary<Transform, int>();
            Dictionary<int, int> remap = new Dictionary<int, int>();
            List<int> sourceVertices = new List<int>();

            // A part's indices address either the whole vertex buffer or only its own vertex range.
            bool inRange = true;
            bool fitsLocal = true;
            // Checks at once whether every index lies in the part's absolute range and whether
            // every index fits below the part's vertex count.
            for (int i = 0; i < part.indexCount; i++)
            {
                int index = mesh.indices[part.indexStart + i];
                if (index < part.vertexStart || index >= part.vertexStart + part.vertexCount)
                {
                    inRange = false;
                }
                if (index >= part.vertexCount)
                {
                    fitsLocal = false;
                }
            }
            // Indices are treated as local only when they are not all in the absolute range but
            // all fit the local one; with vertexStart 100, count 50 and indices 0 to 49, each
            // index gets 100 added.
            bool local = !inRange && fitsLocal;

            int[] triangles = new int[part.indexCount];
            // Each source vertex gets one compact index in order of first use; vertices no
            // triangle uses are left out.
            for (int i = 0; i < part.indexCount; i++)
            {
                int source = mesh.indices[part.indexStart + i] + (local ? part.vertexStart : 0);
                if (!remap.TryGetValue(source, out int target))
                {
                    target = sourceVertices.Count;
                    sourceVertices.Add(source);
                    remap[source] = target;
                }
                triangles[i] = target;
            }
            int vertexCount = sourceVertices.Count;

            // A part weighted only to extra joints that share a single bone rides that bone without transfer.
            bool transfer = weightSource != null;
            if (transfer)
            {
                // Transfer is skipped when every influence of the part is extra and all extra
                // joints share at most one target bone.
                bool onlyExtra = true;
                HashSet<Transform> targets = new HashSet<Transform>();
                foreach (int v in sourceVertices)
                {
                    for (int k = 0; k < 4 && onlyExtra; k++)
                    {
                        if (mesh.weights[v * 4 + k] > 0f)
                        {
                            int joint = Joint(mesh, skeleton, v, k);
                            if (joint >= 0 && joint < jointIsExtra.Length)
                            {
                                if (!jointIsExtra[joint])
                                {
                                    onlyExtra = false;
                                }
                                else
                                {
                                    targets.Add(jointTargets[joint]);
                                }
                            }
                        }
                    }
                    if (!onlyExtra)
                    {
                        break;
                    }
                }
                if (onlyExtra && targets.Count <= 1)
                {
                    transfer = false;
                }
            }

            Vector3[] vertices = new Vector3[vertexCount];
            Vector3[] normals = new Vector3[vertexCount];
            Vector2[] uvs = new Vector2[vertexCount];
            BoneWeight[] boneWeights = new BoneWeight[vertexCount];
            Dictionary<Transform, float>[] vertexWeights = new Dictionary<Transform, float>[vertexCount];
            bool[] transferred = new bool[vertexCount];
            bool anyTransferred = false;
            // Each vertex is placed by blending its joints' matrices with its weights, then
            // dividing by the weight total.
            for (int i = 0; i < vertexCount; i++)
            {
                int v = sourceVertices[i];
                Vector3 position = mesh.positions[v];
                Vector3 normal = mesh.normals[v];
                Vector3 placed = Vector3.zero;
                Vector3 placedNormal = Vector3.zero;
                float total = 0f;
                float extraWeight = 0f;
                int strongestExtra = -1;
                float strongestWeight = 0f;
                Dictionary<Transform, float> weights = new Dictionary<Transform, float>();
                for (int k = 0; k < 4; k++)
                {
                    float weight = mesh.weights[v * 4 + k];
                    if (weight <= 0f)
                    {
                        continue;
                    }
                    int joint = Joint(mesh, skeleton, v, k);
                    if (joint < 0 || joint >= jointMatrices.Length)
                    {
                        continue;
                    }
                    Matrix4x4 matrix = jointMatrices[joint];
                    placed += weight * matrix.MultiplyPoint3x4(position);
                    placedNormal += weight * matrix.MultiplyVector(normal);
                    total += weight;
                    // With transfer on, extra-joint weight is set aside for borrowing, and the
                    // strongest extra joint chooses the transfer rule.
                    if (jointIsExtra[joint] && transfer)
                    {
                        extraWeight += weight;
                        if (weight > strongestWeight)
                        {
                            strongestWeight = weight;
                            strongestExtra = joint;
                        }
                    }
                    else
                    {
                        AddWeight(weights, jointTargets[joint], weight);
                    }
                }
                // A vertex with no usable influence is placed by joint 0 and bound fully to joint
                // 0's target.
                if (total <= 0f)
                {
                    placed = jointMatrices[0].MultiplyPoint3x4(position);
                    placedNormal = jointMatrices[0].MultiplyVector(normal);
                    total = 1f;
                    AddWeight(weights, jointTargets[0], 1f);
                }
                Vector3 point = placed / total;

                // Extra weight is borrowed from the nearest base vertices, weighted by inverse distance.
                if (extraWeight > 0f)
                {
                    // Borrowing weights use inverse distance, with distances clamped up to
                    // minDistance; neighbours at distance 1 and 2 get shares of 2/3 and 1/3.
                    List<KeyValuePair<int, float>> nearest = weightSource.Nearest(point, TransferNeighbors);
                    float inverseTotal = 0f;
                    foreach (KeyValuePair<int, float> neighbour in nearest)
                    {
                        inverseTotal += 1f / Mathf.Max(neighbour.Value, weightSource.minDistance);
                    }
                    // An empty joint name gets the default rule, which allows every bone.
                    TransferRule rule = TransferRuleFor(strongestExtra >= 0 ? skeleton.names[strongestExtra] : "", rig);
                    Dictionary<Transform, float> borrowed = new Dictionary<Transform, float>();
                    foreach (KeyValuePair<int, float> neighbour in nearest)
                    {
                        float share = 1f / Mathf.Max(neighbour.Value, weightSource.minDistance) / inverseTotal;
                        for (int k = 0; k < 4; k++)
                        {
                            Transform bone = weightSource.bones[neighbour.Key * 4 + k];
                            float weight = weightSource.weights[neighbour.Key * 4 + k];
                            if (!bone || weight <= 0f)
                            {
                                continue;
                            }
                            if (rule.allowed != null && !rule.allowed.Contains(bone))
                            {
                                continue;
                            }
                            // Damped bones keep only part of their weight; with damping 0.4, a
                            // thigh weight of 0.5 becomes 0.2.
                            if (rule.damped != null && rule.damped.Contains(bone))
                            {
                                weight *= rule.damping;
                            }
                            AddWeight(borrowed, bone, share * weight);
                        }
                    }
                    float borrowedTotal = borrowed.Values.Sum();
                    // When the rule lets nothing through, the whole extra weight goes to the
                    // strongest extra joint's target bone.
                    if (borrowedTotal <= 1e-5f && strongestExtra >= 0)
                    {
                        AddWeight(weights, jointTargets[strongestExtra], extraWeight);
                    }
                    else
                    {
                        foreach (KeyValuePair<Transform, float> pair in borrowed)
                        {
                            // Borrowed weights are rescaled to the extra weight; extra 0.6 with
                            // hip 0.3 and spine 0.1 gives hip 0.45 and spine 0.15.
                            AddWeight(weights, pair.Key, extraWeight * pair.Value / borrowedTotal);
                        }
                    }
                    // Only vertices that actually found neighbours are smoothed afterwards.
                    if (nearest.Count > 0)
                    {
                        transferred[i] = true;
                        anyTransferred = true;
                    }
                }

                // A vertex left with no bone is bound fully to joint 0's target.
                if (weights.Count == 0)
                {
                    AddWeight(weights, jointTargets[0], 1f);
                }
                vertexWeights[i] = weights;
                vertices[i] = point;
                normals[i] = placedNormal.normalized;
                uvs[i] = mesh.uvs[v];
            }

            // Transferred weights are averaged with their edge neighbours so borrowed bones blend smoothly.
            if (anyTransferred)
            {
                // Edge adjacency is built from the triangles, without duplicate entries.
                List<int>[] neighbours = new List<int>[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    neighbours[i] = new List<int>();
                }
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    for (int e = 0; e < 3; e++)
                    {
                        int from = triangles[t + e];
                        int to = triangles[t + (e + 1) % 3];
                        if (!neighbours[from].Contains(to))
                        {
                            neighbours[from].Add(to);
                        }
                        if (!neighbours[to].Contains(from))
                        {
                            neighbours[to].Add(from);
                        }
                    }
                }
                for (int iteration = 0; iteration < TransferSmoothIterations; iteration++)
                {
                    // Each pass reads the previous pass's weights and writes them back only after
                    // every vertex is done, so vertex order does not change the result.
                    Dictionary<Transform, float>[] smoothed = new Dictionary<Transform, float>[vertexCount];
                    for (int i = 0; i < vertexCount; i++)
                    {
                        if (!transferred[i])
                        {
                            continue;
                        }
                        // The vertex's own weights and each neighbour's are summed and then
                        // normalised to total 1; untransferred neighbours contribute but are never
                        // changed.
                        Dictionary<Transform, float> sum = new Dictionary<Transform, float>(vertexWeights[i]);
                        foreach (int other in neighbours[i])
                        {
                            foreach (KeyValuePair<Transform, float> pair in vertexWeights[other])
                            {
                                AddWeight(sum, pair.Key, pair.Value);
                            }
                        }
                        float sumTotal = sum.Values.Sum();
                        if (sumTotal > 0f)
                        {
                            foreach (Transform bone in sum.Keys.ToList())
                            {
                                sum[bone] /= sumTotal;
                            }
                        }
                        smoothed[i] = sum;
                    }
                    for (int i = 0; i < vertexCount; i++)
                    {
                        if (smoothed[i] != null)
                        {
                            vertexWeights[i] = smoothed[i];
                        }
                    }
                }
            }

            int[] ids = new int[4];
            float[] strongest = new float[4];
            for (int i = 0; i < vertexCount; i++)
            {
                int used = 0;
                // Only the four largest weights per vertex are kept, and bones enter the bone list
                // as they are first used.
                foreach (KeyValuePair<Transform, float> pair in vertexWeights[i].OrderByDescending(p => p.Value).Take(4))
                {
                    if (!boneSlots.TryGetValue(pair.Key, out int slot))
                    {
                        slot = bones.Count;
                        bones.Add(pair.Key);
                        boneSlots[pair.Key] = slot;
                    }
                    ids[used] = slot;
                    strongest[used] = pair.Value;
                    used++;
                }
                // ToBoneWeight renormalises the kept weights, so the dropped fifth and later
                // weights are spread over the rest.
                boneWeights[i] = ToBoneWeight(ids, strongest, used);
            }

            // When most triangles face against their vertex normals the winding is reversed.
            int agreeing = 0;
            int opposing = 0;
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                Vector3 a = vertices[triangles[t]];
                Vector3 b = vertices[triangles[t + 1]];
                Vector3 c = vertices[triangles[t + 2]];
                // The sum of the three vertex normals serves as the triangle's expected facing.
                Vector3 facing = normals[triangles[t]] + normals[triangles[t + 1]] + normals[triangles[t + 2]];
                // A zero dot, as on a degenerate triangle, counts toward neither side.
                float dot = Vector3.Dot(Vector3.Cross(b - a, c - a), facing);
                if (dot > 0f)
                {
                    agreeing++;
                }
                else if (dot < 0f)
                {
                    opposing++;
                }
            }
            if (opposing > agreeing)
            {
                // Swapping the second and third index reverses each triangle's winding.
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    int swap = triangles[t + 1];
                    triangles[t + 1] = triangles[t + 2];
                    triangles[t + 2] = swap;
                }
            }

            Mesh result = new Mesh { name = "LeagueSkin_" + definition.folder + "_" + part.name };
            // Above 65000 vertices 32-bit indices are used, as the default 16-bit format addresses
            // at most 65535.
            if (vertexCount > 65000)
            {
                result.indexFormat = IndexFormat.UInt32;
            }
            result.vertices = vertices;
            result.normals = normals;
            result.uv = uvs;
            result.boneWeights = boneWeights;
            result.triangles = triangles;
            // Bounds cover the placed vertices, but the renderer uses the expanded bounds
            // CreatePart sets.
            result.RecalculateBounds();
            return result;
        }

        private static TransferRule TransferRuleFor(string jointName, RigSpace rig)
        {
            // Rules are made once per joint name and then reused for every vertex and skin.
            if (!transferRules.TryGetValue(jointName, out TransferRule rule))
            {
                rule = MakeTransferRule(jointName, rig);
                transferRules[jointName] = rule;
            }
            return rule;
        }

        /// <summary>Hair borrows only from the head and upper body; skirts from the hips, with damped thighs.</summary>
        private static TransferRule MakeTransferRule(string jointName, RigSpace rig)
        {
            string normalised = jointName.ToLowerInvariant();
            if (HairKeywords.Any(k => normalised.Contains(k)))
            {
                // When none of these rig bones exist, the set is empty, nothing can be borrowed,
                // and the vertex keeps its own extra joint's target.
                return new TransferRule { allowed = Bones(rig, "head", "neck", "chest", "spine") };
            }
            if (SkirtKeywords.Any(k => normalised.Contains(k)))
            {
                return new TransferRule
                {
                    allowed = Bones(rig, "hip", FallbackBone, "spine", "L_Thigh", "R_Thigh"),
                    damped = Bones(rig, "L_Thigh", "R_Thigh"),
                    damping = 0.4f
                };
            }
            // The default rule has no allowed or damped set, so any bone may lend weight
            // unchanged.
            return default(TransferRule);
        }

        private static HashSet<Transform> Bones(RigSpace rig, params string[] names)
        {
            HashSet<Transform> result = new HashSet<Transform>();
            foreach (string name in names)
            {
                // Names the rig lacks are skipped.
                Transform bone = rig.Bone(name);
                if (bone)
                {
                    result.Add(bone);
                }
            }
            return result;
        }

        private static int Joint(LeagueMesh mesh, LeagueSkeleton skeleton, int vertex, int k)
        {
            // Mesh bone indices go through the skeleton's influence table; an index past the
            // table's end yields -1 and the influence is ignored.
            int influence = mesh.boneIndices[vertex * 4 + k];
            if (influence >= skeleton.influences.Length)
            {
                return -1;
            }
            return skeleton.influences[influence];
        }

        private static void AddWeight(Dictionary<Transform, float> weights, Transform bone, float weight)
        {
            // Null or destroyed bones are ignored; repeated bones add up.
            if (!bone)
            {
                return;
            }
            weights.TryGetValue(bone, out float current);
            weights[bone] = current + weight;
        }

        private static BoneWeight ToBoneWeight(int[] ids, float[] weights, int used)
        {
            // Slots are ordered by weight and normalised to sum 1; weights 0.6 and 0.3 become
            // about 0.667 and 0.333, and unused slots stay zero.
            int[] order = Enumerable.Range(0, used).OrderByDescending(j => weights[j]).ToArray();
            float total = 0f;
            foreach (int i in order)
            {
                total += weights[i];
            }
            if (total <= 0f)
            {
                // A zero total is replaced by 1 so the division stays finite.
                total = 1f;
            }

            BoneWeight result = default(BoneWeight);
            if (order.Length > 0)
            {
                result.boneIndex0 = ids[order[0]];
                result.weight0 = weights[order[0]] / total;
            }
            if (order.Length > 1)
            {
                result.boneIndex1 = ids[order[1]];
                result.weight1 = weights[order[1]] / total;
            }
            if (order.Length > 2)
            {
                result.boneIndex2 = ids[order[2]];
                result.weight2 = weights[order[2]] / total;
            }
            if (order.Length > 3)
            {
                result.boneIndex3 = ids[order[3]];
                result.weight3 = weights[order[3]] / total;
            }
            return result;
        }

        /// <summary>
        /// One material per texture, copied from the template with its extra maps cleared.  A part that samples
        /// transparent texels gets a two-sided cutout variant.
        /// </summary>
        private static Material GetMaterial(LeagueSkinDefinition definition, string partName, Material template,
            Dictionary<string, Material> cache, Mesh partMesh)
        {
            // A part uses its own texture when the definition maps one, else the default texture;
            // a missing part texture falls back to the default.
            string textureFile = definition.partTextures != null && definition.partTextures.TryGetValue(partName, out string partTexture)
                ? partTexture : definition.defaultTexture;
            byte[] textureData = LeagueResources.Load(definition.folder, textureFile);
            if (textureData == null && textureFile != definition.defaultTexture)
            {
                textureFile = definition.defaultTexture;
                textureData = LeagueResources.Load(definition.folder, textureFile);
            }

            // The clear-texel test is keyed by folder and file, so each texture is decoded for it
            // once.
            bool cutout = textureData != null && UsesClearTexels(definition.folder + "/" + textureFile, textureData, partMesh);
            // The cutout flag is part of the cache key, so one texture can yield both an opaque
            // and a cutout material.
            string key = textureFile + (cutout ? "|cutout" : "");
            if (cache.TryGetValue(key, out Material cached))
            {
                return cached;
            }

            Texture2D texture = textureData != null ? LeagueTextures.Load(textureData, textureFile, out bool _) : null;
            // Copies the template or, without one, a new material from Materials.hotpoo.
            Material material = template ? new Material(template) : new Material(Materials.hotpoo);
            material.name = "LeagueSkin_" + definition.folder + "_" + Path.GetFileNameWithoutExtension(textureFile) + (cutout ? "_cutout" : "");
            material.mainTexture = texture;
            // The template's normal and emission maps and tint are cleared so they do not show
            // through the League texture.
            if (material.HasProperty("_NormalTex"))
            {
                material.SetTexture("_NormalTex", null);
            }
            if (material.HasProperty("_EmTex"))
            {
                material.SetTexture("_EmTex", null);
            }
            if (material.HasProperty("_EmColor"))
            {
                material.SetColor("_EmColor", Color.black);
            }
            if (material.HasProperty("_Color"))
            {
                material.SetColor("_Color", Color.white);
            }
            if (cutout)
            {
                // Cutout parts enable the cutout keyword and flag and set culling to 0 so both
                // faces are drawn.
                material.EnableKeyword("CUTOUT");
                if (material.HasProperty("_EnableCutout"))
                {
                    material.SetFloat("_EnableCutout", 1f);
                }
                if (material.HasProperty("_Cull"))
                {
                    material.SetFloat("_Cull", 0f);
                }
            }

            cache[key] = material;
            return material;
        }

        /// <summary>True when more than half a percent of the mesh's triangles sit on transparent texels.</summary>
        private static bool UsesClearTexels(string key, byte[] texture, Mesh mesh)
        {
            // Computed once per texture key; a null result is cached as well and means no cutout.
            if (!clearCache.TryGetValue(key, out bool[] clear))
            {
                clear = LeagueTextures.ClearTexels(texture, out int width, out int height);
                clearCache[key] = clear;
                clearSize[key] = new Vector2Int(width, height);
            }
            if (clear == null || !mesh)
            {
                return false;
            }

            Vector2Int size = clearSize[key];
            Vector2[] uv = mesh.uv;
            int[] triangles = mesh.triangles;
            int clearTriangles = 0;
            int triangleCount = triangles.Length / 3;
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                // Only each triangle's UV centroid is sampled.
                Vector2 centre = (uv[triangles[t]] + uv[triangles[t + 1]] + uv[triangles[t + 2]]) / 3f;
                // Repeat wraps tiled UVs into [0,1) and the clamp keeps the texel index inside the
                // image; rows are width apart in the flags.
                int x = Mathf.Clamp((int)(Mathf.Repeat(centre.x, 1f) * size.x), 0, size.x - 1);
                int y = Mathf.Clamp((int)(Mathf.Repeat(centre.y, 1f) * size.y), 0, size.y - 1);
                if (clear[y * size.x + x])
                {
                    clearTriangles++;
                }
            }
            // More than half a percent is needed: 1000 triangles need at least 6 clear centroids.
            return triangleCount > 0 && clearTriangles > triangleCount * 0.005f;
        }

        /// <summary>Creates an inactive renderer object beside the template, with the given mesh and bones.</summary>
        private static GameObject CreatePart(string objectName, Transform template, Mesh mesh, Material material,
            Transform[] bones, Transform rootBone, Bounds localBounds)
        {
            GameObject part = new GameObject(objectName);
            // The part becomes a sibling of the template, copying its local transform and layer so
            // it lines up with it.
            part.transform.SetParent(template.parent, false);
            part.transform.localPosition = template.localPosition;
            part.transform.localRotation = template.localRotation;
            part.transform.localScale = template.localScale;
            part.layer = template.gameObject.layer;

            SkinnedMeshRenderer renderer = part.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            renderer.sharedMaterial = material;
            renderer.bones = bones;
            renderer.rootBone = rootBone;
            Bounds bounds = localBounds;
            // Bounds.Expand grows the box by half its diagonal length on each axis; with
            // updateWhenOffscreen off, these bounds are what culling uses.
            bounds.Expand(bounds.size.magnitude * 0.5f);
            renderer.localBounds = bounds;
            renderer.updateWhenOffscreen = false;

            // Parts start inactive; the skin definitions from AddSkins switch them on.
            part.SetActive(false);
            return part;
        }
    }
}

/*
 * Fits a transform that takes League skeleton space into the body renderer's local space, and
 * provides name and bindpose lookups over the model's bones. Create indexes every transform under
 * the model by name and gathers bindposes from all skinned renderers, re-expressed relative to the
 * body renderer. It then pairs base-skeleton joints with bones of the same name and tries each of
 * the 48 signed axis permutations with a uniform scale, keeping the one with the lowest RMS error.
 * BaseWeightSource uses the resulting leagueToRenderer to place base-mesh vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;

namespace LuxMod.Modules.LeagueSkins {
    internal class RigSpace {
        internal UnityEngine.GameObject model;
        internal UnityEngine.SkinnedMeshRenderer renderer;
        internal UnityEngine.Matrix4x4 leagueToRenderer;
        internal bool mirrored;

        /// <summary>
        /// For duplicate names, the first transform returned by GetComponentsInChildren is kept.
        /// </summary>
        private Dictionary<string, Transform> bones;
        private readonly Dictionary<Transform, Matrix4x4> bindposes = new Dictionary<Transform, Matrix4x4>();

        private const string Log = "[Lux LeagueSkins] ";

        internal Transform Bone(string name) {
            Transform bone;
            return name != null && bones.TryGetValue(name, out bone) ? bone : null;
        }

        internal void SetBindpose(Transform bone, Matrix4x4 bindpose) {
            bindposes[bone] = bindpose;
        }

        /// <summary>
        /// A bone that no renderer binds falls back to its current pose relative to the body
        /// renderer, not to a rest pose.
        /// </summary>
        internal Matrix4x4 Bindpose(Transform bone) {
            Matrix4x4 bindpose;
            return bindposes.TryGetValue(bone, out bindpose)
                ? bindpose
                : bone.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
        }

        internal static RigSpace Create(LeagueSkeleton baseSkeleton, GameObject model, SkinnedMeshRenderer bodyRenderer) {
            RigSpace rig = new RigSpace {
                model = model,
                renderer = bodyRenderer
            };

            rig.bones = new Dictionary<string, Transform>();
            foreach (Transform transform in model.GetComponentsInChildren<Transform>(true)) {
                if (!rig.bones.ContainsKey(transform.name)) {
                    rig.bones[transform.name] = transform;
                }
            }

            // The body renderer is listed first so its own bindposes take precedence over another
            // renderer's entry for the same bone.
            List<SkinnedMeshRenderer> meshes = new List<SkinnedMeshRenderer> {
                bodyRenderer
            };
            meshes.AddRange(model.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(r => r != bodyRenderer));

            foreach (SkinnedMeshRenderer renderer in meshes) {
                if (!renderer.sharedMesh) {
                    continue;
                }

                // Maps body-local space to this renderer's local space, so bindpose * toBody gives
                // a bindpose that starts from body-local coordinates.
                Matrix4x4 toBody = renderer.transform.worldToLocalMatrix * bodyRenderer.transform.localToWorldMatrix;
                Transform[] rendererBones = renderer.bones;
                Matrix4x4[] rendererBindposes = renderer.sharedMesh.bindposes;
                for (int i = 0; i < rendererBones.Length && i < rendererBindposes.Length; i++) {
                    if (rendererBones[i] && !rig.bindposes.ContainsKey(rendererBones[i])) {
                        rig.bindposes[rendererBones[i]] = rendererBindposes[i] * toBody;
                    }
                }
            }

            List<Vector3> leaguePoints = new List<Vector3>();
            List<Vector3> renderPoints = new List<Vector3>();
            for (int i = 0; i < baseSkeleton.names.Length; i++) {
                Transform bone = rig.Bone(baseSkeleton.names[i]);
                if (!bone) {
                    continue;
                }

                // Each pair is a joint's rest translation in League space and the matching bone's
                // origin in body space, taken from the inverted bindpose.
                leaguePoints.Add(baseSkeleton.rest[i].GetColumn(3));
                renderPoints.Add(rig.Bindpose(bone).inverse.GetColumn(3));
            }

            // At least four matched joints are required; with fewer, Create throws.
            if (leaguePoints.Count < 4) {
                throw new Exception("only " + leaguePoints.Count + " League joints found on the model");
            }

            Vector3 leagueCentroid = Vector3.zero;
            Vector3 renderCentroid = Vector3.zero;
            for (int i = 0; i < leaguePoints.Count; i++) {
                leagueCentroid += leaguePoints[i];
                renderCentroid += renderPoints[i];
            }
            leagueCentroid /= leaguePoints.Count;
            renderCentroid /= renderPoints.Count;

            float best = float.MaxValue;
            Matrix4x4 bestTransform = Matrix4x4.identity;

            int[][] axisPermutations = {
                new[] { 0, 1, 2 }, new[] { 0, 2, 1 }, new[] { 1, 0, 2 },
                new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 2, 1, 0 }
            };

            foreach (int[] permutation in axisPermutations) {
                for (int signs = 0; signs < 8; signs++) {
                    // Each candidate puts exactly one ±1 in each of the first three rows, so it
                    // only reorders and flips axes and never blends them.
                    Matrix4x4 rotation = Matrix4x4.zero;
                    for (int row = 0; row < 3; row++) {
                        rotation[row, permutation[row]] = ((signs >> row) & 1) == 0 ? 1f : -1f;
                    }
                    rotation[3, 3] = 1f;

                    float renderSpread = 0f;
                    float leagueSpread = 0f;
                    for (int i = 0; i < leaguePoints.Count; i++) {
                        renderSpread += (renderPoints[i] - renderCentroid).sqrMagnitude;
                        leagueSpread += rotation.MultiplyVector(leaguePoints[i] - leagueCentroid).sqrMagnitude;
                    }

                    // A signed permutation keeps lengths, so leagueSpread and therefore scale are
                    // the same for every candidate; render spread 4 against League spread 400
                    // gives 0.1.
                    float scale = leagueSpread > 0f ? Mathf.Sqrt(renderSpread / leagueSpread) : 1f;
                    float error = 0f;
                    for (int i = 0; i < leaguePoints.Count; i++) {
                        error += (rotation.MultiplyVector(leaguePoints[i] - leagueCentroid) * scale + renderCentroid - renderPoints[i]).sqrMagnitude;
                    }
                    error = Mathf.Sqrt(error / leaguePoints.Count);

                    // The comparison is strict, so on a tie the earlier candidate wins, and the
                    // identity is tried first.
                    if (error < best) {
                        best = error;
                        bestTransform = Matrix4x4.Translate(renderCentroid) * Matrix4x4.Scale(Vector3.one * scale) * rotation * Matrix4x4.Translate(-leagueCentroid);
                    }
                }
            }

            rig.leagueToRenderer = bestTransform;
            // An odd number of axis flips combined with an even permutation, or a swap such as y
            // with z and no flips, gives a negative determinant and marks the fit as mirrored.
            rig.mirrored = bestTransform.determinant < 0f;

            return rig;
        }
    }
}

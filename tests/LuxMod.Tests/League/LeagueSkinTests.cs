using System.Linq;
using LuxMod.Modules.LeagueSkins;
using RoR2;
using UnityEngine;
using Xunit;

namespace LuxMod.Tests.League
{
    /// <summary>The League files of <see cref="LeagueFiles.Write"/> (Skin01 and Skin08), built into skins at the plug-in's start.</summary>
    public class LeagueSkinTests
    {
        [Fact]
        public void LeagueSkinsArePartsOnLuxsRigSwitchedOnOnlyByTheirSkin()
        {
            Play.Scene();
            var body = LuxHost.Game.BodyPrefab("LuxBody");
            var model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
            var display = SurvivorCatalog.allSurvivorDefs.Single(s => s.bodyPrefab == body).displayPrefab;
            var skins = model.GetComponent<ModelSkinController>().skins;
            Assert.Equal(new[] { "Default", "<color=#ffa700>Sorceress</color>", "<color=#ffa700>Lunar Empress</color>" }, skins.Select(s => Language.GetString(s.nameToken)));
            Assert.Equal(skins, display.GetComponent<ModelSkinController>().skins);
            for (int i = 0; i < skins.Length; i++)
            {
                Assert.Equal(new[] { i == 1, i == 1 }, skins[i].gameObjectActivations.Where(a => a.gameObject.name.StartsWith("LeagueSkin_Skin01_")).Select(a => a.shouldActivate));
            }

            foreach (var root in new[] { model.transform, display.transform })
            {
                var parts = new[] { "Body", "Hair" }.Select(p => root.Find("LeagueSkin_Skin01_" + p).GetComponent<SkinnedMeshRenderer>()).ToArray();
                Assert.All(parts.SelectMany(p => p.bones), b => Assert.True(b.IsChildOf(root.Find("Armature"))));
                Assert.Equal(new[] { "chest", "L_Hand", "R_Hand" }, parts[0].bones.Select(b => b.name));
                // Each body vertex sits on the bone it is weighted to, and the BC3 texture is its material's.
                Assert.All(parts[0].sharedMesh.vertices.Zip(parts[0].bones), p => Assert.True((p.First - parts[0].transform.InverseTransformPoint(p.Second.position)).magnitude < 1e-4f));
                Assert.Equal(("lux_witch_tx_cm.tex", "LUX_LUX_LEAGUE_SKIN01_NAME_Icon"), (parts[0].sharedMaterial.mainTexture.name, skins[1].icon.name));
                // The hair hangs from spring bones of its own under Lux's head, driven from the skin's first part.
                Assert.Equal(new[] { "LeagueBone_Skin01_Hair_A", "LeagueBone_Skin01_Hair_B" }, parts[1].bones.Select(b => b.name));
                Assert.All(parts[1].bones, b => Assert.True(b.IsChildOf(root.Find("Armature/root/hip/spine/chest/neck/head"))));
                Assert.NotNull(parts[0].GetComponent<LuxSpringBones>());
                Assert.NotNull(root.Find("LeagueSkin_Skin08_Body"));
                Assert.Null(root.Find("LeagueSkin_Skin08_Skin08_PetA_Mat"));
            }

            var lobby = Object.Instantiate(display).transform;
            lobby.GetComponent<ModelSkinController>().ApplySkin(1);
            Assert.Equal((true, true, false, false), (lobby.Find("LeagueSkin_Skin01_Hair").gameObject.activeSelf, lobby.Find("LeagueSkin_Skin01_Body").gameObject.activeSelf,
                lobby.Find("LeagueSkin_Skin08_Body").gameObject.activeSelf, lobby.Find("Model").gameObject.activeSelf));
        }

        /// <summary>Stands in for an animation that keys a bone: it writes the pose after Update, before LateUpdate.</summary>
        private class KeyedBone : MonoBehaviour
        {
            public Transform bone;
            public Quaternion rotation;

            private void Update() => bone.localRotation = rotation;
        }

        [Fact]
        public void SpringHairStartsFromThePoseTheAnimationKeys()
        {
            var g = Play.WithLux();
            var model = g.player.GetComponent<ModelLocator>().modelTransform;
            model.GetComponent<ModelSkinController>().ApplySkin(1);
            // The springs capture their rest pose on their first frame; the animation starts after.
            g.Run(2);
            var hair = model.GetComponentsInChildren<Transform>(true).Single(t => t.name == "LeagueBone_Skin01_Hair_A");
            var keyed = new GameObject("Animation").AddComponent<KeyedBone>();
            keyed.bone = hair;
            keyed.rotation = Quaternion.AngleAxis(90f, Vector3.forward) * hair.localRotation;
            // The strand swings over to the keyed pose and settles near it, the sway moving it a little.
            g.Run(60);
            Assert.True(Quaternion.Angle(hair.localRotation, keyed.rotation) < 10f);
        }
    }
}

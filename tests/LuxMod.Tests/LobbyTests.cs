/*
 * Checks what Lux does in the lobby. Each time her body takes the loadout panel, her voice line is
 * posted once and her skin buttons are wrapped in a scrolling row. That row is taken down when
 * another body replaces her. The row-scroll setup also adds no hook while a separate
 * lobby-scrolling plugin's id is registered.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using LuxMod.Survivors.Lux.Components;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static LuxMod.Tests.Play;

namespace LuxMod.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// Counts how often Lux's lobby voice event has been posted; the test expects one more each
        /// time Lux takes the panel.
        /// </summary>
        private static int Voices() => AkSoundEngine.postedEvents.Count(e => e.name == "Play_Lux_vo_Move2DFirst");

        [Fact]
        public void LuxDisplaySpeaksAndHerSkinRowScrollsUntilAnotherBodyTakesThePanel()
        {
            var g = Scene();
            var panel = g.Lobby("LuxBody");
            Assert.Equal(1, Voices());
            var scroller = panel.GetComponentInChildren<LuxSkinRowScroller>();
            Assert.NotNull(scroller);
            var buttons = panel.GetComponentsInChildren<Button>();
            Assert.Equal(LuxHost.Game.BodyPrefab("LuxBody").GetComponentInChildren<ModelSkinController>(true).skins.Length, buttons.Length);
            var scroll = scroller.GetComponentInChildren<ScrollRect>();
            Assert.All(buttons, b => Assert.True(b.transform.IsChildOf(scroll.content)));
            var container = scroll.content;

            g.Lobby("CommandoBody");
            Assert.Null(panel.GetComponentInChildren<LuxSkinRowScroller>());
            Assert.Null(panel.GetComponentInChildren<ScrollRect>());
            // The scroll content was captured before the swap, and its parent is now named Row, so
            // the buttons' container was put back into the plain row when the scroller and
            // ScrollRect were removed.
            Assert.Equal("Row", container.parent.name);

            g.Lobby("LuxBody");
            Assert.Equal(2, Voices());
            Assert.NotNull(panel.GetComponentInChildren<LuxSkinRowScroller>());
        }

        [Fact]
        public void NoHookIsInstalledBesideScrollableLobbyUI()
        {
            // FromSkin is the static backing delegate of the hook event, so its invocation list
            // length is the number of attached handlers; a null delegate counts as zero.
            var field = typeof(On.RoR2.UI.LoadoutPanelController.Row).GetField("FromSkin", BindingFlags.Static | BindingFlags.NonPublic);
            int Hooks() => ((Delegate)field.GetValue(null))?.GetInvocationList().Length ?? 0;
            Play.Scene();
            int before = Hooks();
            // A bare entry under the plugin's id is enough for the Chainloader lookup; the finally
            // block removes it so later tests in the shared game never see it.
            Chainloader.PluginInfos["com.KingEnderBrine.ScrollableLobbyUI"] = new PluginInfo();
            try
            {
                LuxSkinRowScroll.Init();
            }
            finally
            {
                Chainloader.PluginInfos.Remove("com.KingEnderBrine.ScrollableLobbyUI");
            }
            Assert.Equal(before, Hooks());
            // Init already ran when the mod loaded, so a nonzero count shows the equality above
            // compares real hooks rather than 0 with 0.
            Assert.True(before > 0);
        }
    }
}

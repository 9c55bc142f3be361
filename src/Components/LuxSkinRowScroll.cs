using System;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// Makes the loadout panel's skin row scroll for Lux by attaching a <see cref="LuxSkinRowScroller"/>
    /// to the row's panel, and restores rows that are reused for other bodies.
    /// </summary>
    internal static class LuxSkinRowScroll
    {
        /// <summary>
        /// If this plugin is loaded, Init returns without installing any hooks.
        /// </summary>
        private const string ScrollableLobbyUIGuid = "com.KingEnderBrine.ScrollableLobbyUI";

        private static Type rowType;
        private static FieldInfo rowPanelField;
        private static FieldInfo buttonContainerField;
        private static FieldInfo highlightField;

        internal static void Init()
        {
            // ScrollableLobbyUI already makes the loadout rows scroll; yield to it.
            if (Chainloader.PluginInfos.ContainsKey(ScrollableLobbyUIGuid))
            {
                return;
            }

            // Row is looked up by reflection. If it is missing, no hooks are installed.
            rowType = typeof(LoadoutPanelController).GetNestedType("Row", BindingFlags.Public | BindingFlags.NonPublic);
            if (rowType == null)
            {
                return;
            }

            rowPanelField = rowType.GetField("rowPanelTransform", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            buttonContainerField = rowType.GetField("buttonContainerTransform", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            highlightField = rowType.GetField("choiceHighlightRect", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // The highlight field is optional; the panel and button container fields are required.
            if (rowPanelField == null || buttonContainerField == null)
            {
                return;
            }

            // Runs for every row built, so a leftover scroller is restored before the row is used.
            On.RoR2.UI.LoadoutPanelController.Row.ctor += (orig, self, owner, bodyIndex, titleToken) =>
            {
                orig(self, owner, bodyIndex, titleToken);
                AfterRowSetup(self);
            };
            // Runs after the skin row is built, with that row's body index.
            On.RoR2.UI.LoadoutPanelController.Row.FromSkin += (orig, owner, bodyIndex) =>
            {
                var row = orig(owner, bodyIndex);
                AfterSkinRow(row, bodyIndex);
                return row;
            };
        }

        private static void AfterRowSetup(object self)
        {
            // Any exception is swallowed, and the row stays as built.
            try
            {
                // Rows are reused; a scroller left over from an earlier skin row is put back to normal.
                var rowPanel = rowPanelField.GetValue(self) as RectTransform;
                var scroller = rowPanel ? rowPanel.GetComponent<LuxSkinRowScroller>() : null;
                if (scroller)
                {
                    scroller.Restore();
                }
            }
            catch
            {
            }
        }

        private static void AfterSkinRow(object row, BodyIndex bodyIndex)
        {
            // Any exception is swallowed, and the row keeps its default layout.
            try
            {
                var rowPanel = rowPanelField.GetValue(row) as RectTransform;
                if (!rowPanel)
                {
                    return;
                }

                var scroller = rowPanel.GetComponent<LuxSkinRowScroller>();
                // The BodyIndex.None check keeps a missing LuxBody (FindBodyIndex returns None)
                // from matching a None body index.
                if (!(bodyIndex != BodyIndex.None && bodyIndex == BodyCatalog.FindBodyIndex("LuxBody")))
                {
                    if (scroller)
                    {
                        scroller.Restore();
                    }
                    return;
                }

                // Already set up on this panel: just point it at the new row.
                if (scroller && scroller.isActiveAndEnabled)
                {
                    scroller.row = row;
                    scroller.ResetScroll();
                    return;
                }

                var buttonContainer = buttonContainerField.GetValue(row) as RectTransform;
                var highlight = highlightField != null ? highlightField.GetValue(row) as RectTransform : null;
                // Without a button container, no scroller is attached.
                if (buttonContainer)
                {
                    var attached = rowPanel.gameObject.AddComponent<LuxSkinRowScroller>();
                    // The row is assigned before Setup runs.
                    attached.row = row;
                    attached.Setup(rowPanel, buttonContainer, highlight);
                }
            }
            catch
            {
            }
        }
    }
}

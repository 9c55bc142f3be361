using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HG;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LuxMod.Survivors.Lux.Components
{
    // Puts Lux's skin row in the loadout panel into a horizontal scroll view, so a long row
    // of skins stays inside the panel. Stands aside when ScrollableLobbyUI is installed.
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
            // If ScrollableLobbyUI is loaded, no hook is installed at all, so only one mod ever
            // rewraps the skin row.
            if (Chainloader.PluginInfos.ContainsKey(ScrollableLobbyUIGuid))
            {
                return;
            }

            // Row is looked up by reflection. If it is missing, no hooks are installed.
            // Row is a nested type found by name. If it or either required field is missing, Init
            // returns before hooking and the lobby is left as the game builds it.
            rowType = typeof(LoadoutPanelController).GetNestedType("Row", BindingFlags.Public | BindingFlags.NonPublic);
            if (rowType == null)
            {
                return;
            }

            rowPanelField = rowType.GetField("rowPanelTransform", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            buttonContainerField = rowType.GetField("buttonContainerTransform", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // This field may be null. The row still scrolls, but its highlight is then never moved
            // into the content.
            highlightField = rowType.GetField("choiceHighlightRect", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // The highlight field is optional; the panel and button container fields are required.
            if (rowPanelField == null || buttonContainerField == null)
            {
                return;
            }

            // Runs for every row built, so a leftover scroller is restored before the row is used.
            On.RoR2.UI.LoadoutPanelController.Row.ctor += (orig, self, owner, bodyIndex, titleToken) =>
            {
                // orig runs first so that rowPanelTransform is assigned before AfterRowSetup reads
                // it.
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

        // A row is being built on a panel that may still hold our scroller - undo it first.
        private static void AfterRowSetup(object self)
        {
            // Any exception is swallowed, and the row stays as built.
            // Any failure is swallowed, which leaves the row as the game built it instead of
            // breaking the lobby.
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
                // Only Lux's skin row scrolls; any other body gets its panel back as it was.
                if (!(bodyIndex != BodyIndex.None && bodyIndex == BodyCatalog.FindBodyIndex("LuxBody")))
                {
                    if (scroller)
                    {
                        scroller.Restore();
                    }
                    return;
                }

                // Already set up on this panel: just point it at the new row.
                // A panel that already scrolls just takes the new row.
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
                    // The scroller lives on the panel, so the next row built on the same panel can
                    // find it and restore it.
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

    /// <summary>
    /// Wraps a row's button container in a masked viewport with a ScrollRect and a scrollbar. It
    /// records every value it changes so that Restore can put the panel back.
    /// </summary>
    internal class LuxSkinRowScroller : MonoBehaviour
    {
        private RectTransform panel;
        private RectTransform content;
        private RectTransform highlight;
        private RectTransform viewport;
        private ScrollRect scroll;
        private Transform contentParent;
        private int contentSibling;
        private Vector2 contentAnchorMin, contentAnchorMax, contentPivot, contentPosition, contentSize;
        private Transform highlightParent;
        private int highlightSibling;
        private bool highlightCanvasSorting;
        private Behaviour highlightRefresh;
        private bool highlightRefreshEnabled;
        private GameObject spacer;
        private bool spacerActive;
        private ContentSizeFitter fitter;
        private LayoutElement highlightLayout;
        private HorizontalLayoutGroup layout;
        private float layoutSpacing;
        private const float IconSpacing = -4f;
        private GameObject lastSelected;
        private int framesToReveal;

        // The row whose current choice the highlight follows.
        internal object row;
        private static FieldInfo rowDataField;
        private static FieldInfo findChoiceField;
        private static FieldInfo userProfileField;
        private static FieldInfo rowButtonField;
        private static FieldInfo loadoutField;
        private static bool reflectionReady;
        private static bool reflectionFailed;

        internal void Setup(RectTransform panel, RectTransform buttons, RectTransform highlight)
        {
            this.panel = panel;
            content = buttons;
            this.highlight = highlight;

            // The viewport takes the container's place, with the same parent, sibling index,
            // anchors and size, so the panel's own layout sees no change.
            viewport = new GameObject("LuxSkinScrollViewport", typeof(RectTransform)).GetComponent<RectTransform>();
            viewport.gameObject.layer = buttons.gameObject.layer;
            viewport.SetParent(buttons.parent, false);
            viewport.SetSiblingIndex(buttons.GetSiblingIndex());
            viewport.anchorMin = buttons.anchorMin;
            viewport.anchorMax = buttons.anchorMax;
            viewport.pivot = buttons.pivot;
            viewport.anchoredPosition = buttons.anchoredPosition;
            viewport.sizeDelta = buttons.sizeDelta;
            // RectMask2D clips the icons. The clear Image gives the viewport a raycast target, so
            // dragging or wheeling over gaps between icons still reaches the ScrollRect.
            viewport.gameObject.AddComponent<RectMask2D>();
            var mask = viewport.gameObject.AddComponent<Image>();
            mask.color = Color.clear;

            // These values are saved before the container is reparented, and Restore depends on
            // them.
            contentParent = buttons.parent;
            contentSibling = buttons.GetSiblingIndex();
            contentAnchorMin = buttons.anchorMin;
            contentAnchorMax = buttons.anchorMax;
            contentPivot = buttons.pivot;
            contentPosition = buttons.anchoredPosition;
            contentSize = buttons.sizeDelta;

            // The content is pinned to the viewport's left edge and stretched vertically. Its
            // width comes from the ContentSizeFitter, so it grows with the number of skins and can
            // exceed the viewport.
            buttons.SetParent(viewport, false);
            buttons.anchorMin = new Vector2(0f, 0f);
            buttons.anchorMax = new Vector2(0f, 1f);
            buttons.pivot = new Vector2(0f, 0.5f);
            buttons.anchoredPosition = Vector2.zero;
            buttons.sizeDelta = new Vector2(buttons.rect.width, 0f);
            fitter = buttons.gameObject.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

            layout = buttons.GetComponent<HorizontalLayoutGroup>();
            if (layout)
            {
                layoutSpacing = layout.spacing;
                // Negative spacing makes neighbouring icons overlap slightly. The original spacing
                // is put back by Restore.
                layout.spacing = IconSpacing;
            }
            var rowSpacer = buttons.Find("Spacer");
            if (rowSpacer)
            {
                spacer = rowSpacer.gameObject;
                spacerActive = spacer.activeSelf;
                // The spacer is hidden so it adds no width to the scrolled content.
                spacer.SetActive(false);
            }

            // The highlight moves into the content while the row scrolls, with its own canvas
            // sorting and draw-order refresh switched off; Restore puts it all back.
            if (highlight)
            {
                highlightParent = highlight.parent;
                highlightSibling = highlight.GetSiblingIndex();
                // The world position is reapplied after reparenting, so the highlight doesn't
                // jump.
                var pos = highlight.position;
                highlight.SetParent(buttons, true);
                highlight.position = pos;
                highlightLayout = highlight.gameObject.AddComponent<LayoutElement>();
                // ignoreLayout keeps the layout group from placing the highlight as if it were
                // another button.
                highlightLayout.ignoreLayout = true;
                var canvas = highlight.GetComponent<Canvas>();
                if (canvas)
                {
                    highlightCanvasSorting = canvas.overrideSorting;
                    canvas.overrideSorting = false;
                }
                highlightRefresh = highlight.GetComponent("RefreshCanvasDrawOrder") as Behaviour;
                if (highlightRefresh)
                {
                    highlightRefreshEnabled = highlightRefresh.enabled;
                    highlightRefresh.enabled = false;
                }
            }

            scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.content = buttons;
            scroll.viewport = viewport;
            scroll.horizontal = true;
            scroll.vertical = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.inertia = true;
            // A low deceleration rate makes inertia die out quickly.
            scroll.decelerationRate = 0.05f;
            // The negative sensitivity reverses the wheel direction from ScrollRect's default.
            scroll.scrollSensitivity = -40f;

            // A thin scrollbar along the bottom of the viewport: a dark track with a gold handle.
            var bar = new GameObject("LuxSkinScrollbar", typeof(RectTransform)).GetComponent<RectTransform>();
            bar.gameObject.layer = viewport.gameObject.layer;
            bar.SetParent(viewport, false);
            bar.anchorMin = new Vector2(0f, 0f);
            bar.anchorMax = new Vector2(1f, 0f);
            bar.pivot = new Vector2(0.5f, 0f);
            bar.anchoredPosition = new Vector2(0f, 1f);
            // The bar stretches across the viewport's bottom, inset 4 units on each side (-8 in
            // total), 5 units tall and lifted 1 unit.
            bar.sizeDelta = new Vector2(-8f, 5f);
            var track = bar.gameObject.AddComponent<Image>();
            track.color = new Color(0f, 0f, 0f, 0.45f);

            var area = new GameObject("Sliding Area", typeof(RectTransform)).GetComponent<RectTransform>();
            area.SetParent(bar, false);
            area.anchorMin = Vector2.zero;
            area.anchorMax = Vector2.one;
            area.sizeDelta = Vector2.zero;
            var handle = new GameObject("Handle", typeof(RectTransform)).GetComponent<RectTransform>();
            handle.SetParent(area, false);
            handle.anchorMin = Vector2.zero;
            handle.anchorMax = Vector2.one;
            handle.sizeDelta = Vector2.zero;
            var grip = handle.gameObject.AddComponent<Image>();
            grip.color = new Color(1f, 0.85f, 0.45f, 0.8f);
            var scrollbar = bar.gameObject.AddComponent<Scrollbar>();
            scrollbar.handleRect = handle;
            scrollbar.targetGraphic = grip;
            scrollbar.direction = Scrollbar.Direction.LeftToRight;
            // The scrollbar takes no part in navigation.
            scrollbar.navigation = new Navigation { mode = Navigation.Mode.None };
            scroll.horizontalScrollbar = scrollbar;
            // With AutoHide, the bar disappears whenever the content fits the viewport.
            scroll.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            ResetScroll();
        }

        internal void ResetScroll()
        {
            // The layout settles over a few frames; LateUpdate reveals the highlight once it has.
            framesToReveal = 3;
        }

        // Keeps the highlight on the button of the row's current choice, read from the row
        // through reflection.
        private void FollowChoice()
        {
            if (!highlight || row == null || reflectionFailed) return;
            try
            {
                if (!reflectionReady)
                {
                    var type = row.GetType();
                    rowDataField = type.GetField("rowData", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    findChoiceField = type.GetField("findCurrentChoice", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    userProfileField = type.GetField("userProfile", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    var rowDataType = typeof(LoadoutPanelController).GetNestedType("RowData", BindingFlags.Public | BindingFlags.NonPublic);
                    rowButtonField = rowDataType?.GetField("button", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    loadoutField = typeof(UserProfile).GetField("loadout", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    reflectionReady = true;
                    reflectionFailed = rowDataField == null || findChoiceField == null || userProfileField == null || rowButtonField == null || loadoutField == null;
                    if (reflectionFailed) return;
                }
                var profile = userProfileField.GetValue(row) as UserProfile;
                var findChoice = findChoiceField.GetValue(row) as Delegate;
                var rowData = rowDataField.GetValue(row) as System.Collections.IList;
                if (profile == null || findChoice == null || rowData == null) return;
                // findCurrentChoice takes the profile's loadout and returns an index into rowData.
                // An index out of range leaves the highlight where it is.
                int choice = (int)findChoice.DynamicInvoke(loadoutField.GetValue(profile));
                if (choice < 0 || choice >= rowData.Count) return;
                var button = rowButtonField.GetValue(rowData[choice]) as Component;
                var target = button ? button.transform as RectTransform : null;
                if (!target) return;
                // Centers are compared in world space, so differing pivots and sizes don't matter;
                // the highlight is shifted by the difference.
                var targetCenter = target.TransformPoint(target.rect.center);
                var ours = highlight.TransformPoint(highlight.rect.center);
                highlight.position += targetCenter - ours;
            }
            catch (Exception)
            {
                // Once the row doesn't look as expected, stop trying.
                reflectionFailed = true;
            }
        }

        private void LateUpdate()
        {
            if (!scroll || !content || !viewport) return;
            FollowChoice();
            if (framesToReveal > 0 && --framesToReveal == 0 && highlight) Reveal(highlight);

            // Scroll a newly selected button of the row into view.
            var current = EventSystem.current;
            var selected = current ? current.currentSelectedGameObject : null;
            // Reveal runs only when the selection changes, so the user can still scroll away from
            // the selected button.
            if (selected && selected != lastSelected && selected.transform.IsChildOf(content)
                && selected.transform as RectTransform is RectTransform target)
            {
                Reveal(target);
            }
            lastSelected = selected;
        }

        private void Reveal(RectTransform target)
        {
            Canvas.ForceUpdateCanvases();
            float viewW = viewport.rect.width;
            float contentW = content.rect.width;
            // There is nothing to scroll when the content is no more than 1 unit wider than the
            // viewport.
            if (contentW <= viewW + 1f) return;
            var corners = new Vector3[4];
            target.GetWorldCorners(corners);
            float left = content.InverseTransformPoint(corners[0]).x;
            float right = content.InverseTransformPoint(corners[2]).x;
            // The content has a left pivot and a left anchor, so the scroll offset is minus
            // anchoredPosition.x.
            float pos = -content.anchoredPosition.x;
            float scrolled = pos;
            const float margin = 4f;
            if (left - margin < pos) scrolled = left - margin;
            else if (right + margin > pos + viewW) scrolled = right + margin - viewW;
            // For example, with contentW 500 and viewW 300, a button spanning 350..400 while pos
            // is 0 gives scrolled = 404 - 300 = 104. The normalized position is then 104 / 200 =
            // 0.52.
            scrolled = Mathf.Clamp(scrolled, 0f, contentW - viewW);
            if (!Mathf.Approximately(scrolled, pos))
            {
                // Stopping movement first keeps leftover inertia from carrying the view past the
                // target.
                scroll.StopMovement();
                scroll.horizontalNormalizedPosition = scrolled / (contentW - viewW);
            }
        }

        internal void Restore()
        {
            if (content)
            {
                // The fitter goes first; otherwise it would keep overriding the restored width.
                if (fitter) DestroyImmediate(fitter);
                content.SetParent(contentParent, false);
                content.SetSiblingIndex(contentSibling);
                content.anchorMin = contentAnchorMin;
                content.anchorMax = contentAnchorMax;
                content.pivot = contentPivot;
                content.anchoredPosition = contentPosition;
                content.sizeDelta = contentSize;
            }
            if (layout) layout.spacing = layoutSpacing;
            if (spacer) spacer.SetActive(spacerActive);
            if (highlight)
            {
                if (highlightLayout) DestroyImmediate(highlightLayout);
                highlight.SetParent(highlightParent, true);
                highlight.SetSiblingIndex(highlightSibling);
                var canvas = highlight.GetComponent<Canvas>();
                if (canvas) canvas.overrideSorting = highlightCanvasSorting;
                if (highlightRefresh) highlightRefresh.enabled = highlightRefreshEnabled;
            }
            // The viewport is destroyed only after the content has left it, so the buttons
            // survive, and the scrollbar goes with it. The component itself goes immediately, so a
            // row built in the same frame no longer finds it on the panel.
            if (viewport) Destroy(viewport.gameObject);
            DestroyImmediate(this);
        }
    }
}

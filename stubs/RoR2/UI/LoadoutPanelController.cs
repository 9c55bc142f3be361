// Stand-in for RoR2.UI.LoadoutPanelController (the lobby's loadout panel) with its nested Row and
// RowData, and RefreshCanvasDrawOrder: plain C#, no game here. The panel builds a body's skin row,
// one button per skin of the body's ModelSkinController. The row's panel is kept and reused when
// the panel is rebuilt for another body. Row's constructor and FromSkin run through their On hooks.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RowHooks = On.RoR2.UI.LoadoutPanelController.Row;

namespace RoR2.UI
{
    public partial class LoadoutPanelController : MonoBehaviour
    {
        public struct DisplayData
        {
            public UserProfile userProfile;
            public BodyIndex bodyIndex;
        }

        private class RowData
        {
            public Button button;
        }

        /// <summary>A row's UI objects, kept by the panel for reuse.</summary>
        private class RowPanel
        {
            public RectTransform panel, buttonContainer, highlight;
        }

        private RowPanel rowPanel;
        private Row skinRow;
        private DisplayData currentDisplayData;

        private RectTransform RowContainer => (RectTransform)transform;

        private void Awake()
        {
            var container = gameObject.AddComponent<RectTransform>();
            container.sizeDelta = new Vector2(480f, 320f);
        }

        /// <summary>Shows the loadout of displayData's body for its user: rebuilds the rows.</summary>
        public void SetDisplayData(DisplayData displayData)
        {
            currentDisplayData = displayData;
            Rebuild();
        }

        private void Rebuild()
        {
            skinRow?.Dispose();
            skinRow = BodyCatalog.GetBodyPrefab(currentDisplayData.bodyIndex) ? Row.FromSkin(this, currentDisplayData.bodyIndex) : null;
            if (rowPanel != null) rowPanel.panel.gameObject.SetActive(skinRow != null);
        }

        /// <summary>The row panel, made the first time a row needs it.</summary>
        private RowPanel TakeRowPanel()
        {
            if (rowPanel == null) rowPanel = MakeRowPanel();
            rowPanel.panel.gameObject.SetActive(true);
            return rowPanel;
        }

        private RowPanel MakeRowPanel()
        {
            var panel = NewRect("Row", RowContainer, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 80f));
            panel.pivot = new Vector2(0.5f, 1f);
            panel.anchoredPosition = Vector2.zero;
            var buttons = NewRect("ButtonContainer", panel, new Vector2(0.25f, 0f), Vector2.one, Vector2.zero);
            var layout = buttons.gameObject.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 4f;
            NewRect("Spacer", buttons, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 64f)).gameObject.AddComponent<LayoutElement>();
            var highlight = NewRect("ButtonSelectionHighlight", panel, new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.5f), new Vector2(72f, 72f));
            highlight.gameObject.AddComponent<Image>();
            highlight.gameObject.AddComponent<Canvas>().overrideSorting = true;
            highlight.gameObject.AddComponent<RefreshCanvasDrawOrder>();
            return new RowPanel { panel = panel, buttonContainer = buttons, highlight = highlight };
        }

        private static RectTransform NewRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = Vector2.zero;
            return rect;
        }

        private class Row : IDisposable
        {
            private RectTransform rowPanelTransform;
            private RectTransform buttonContainerTransform;
            private RectTransform choiceHighlightRect;
            private readonly List<RowData> rowData = new List<RowData>();
            private Func<Loadout, int> findCurrentChoice;
            private UserProfile userProfile;

            public Row(LoadoutPanelController owner, BodyIndex bodyIndex, string titleToken)
            {
                RowHooks.InvokeCtor((self, o, b, t) => ((Row)self).Setup(o), this, owner, bodyIndex, titleToken);
            }

            private void Setup(LoadoutPanelController owner)
            {
                userProfile = owner.currentDisplayData.userProfile;
                var panel = owner.TakeRowPanel();
                rowPanelTransform = panel.panel;
                buttonContainerTransform = panel.buttonContainer;
                choiceHighlightRect = panel.highlight;
            }

            public static Row FromSkin(LoadoutPanelController owner, BodyIndex bodyIndex) => (Row)RowHooks.InvokeFromSkin(BuildSkinRow, owner, bodyIndex);

            /// <summary>One button per skin of the body's model, in skin order; the choice is the
            /// loadout's skin of that body.</summary>
            private static object BuildSkinRow(LoadoutPanelController owner, BodyIndex bodyIndex)
            {
                var row = new Row(owner, bodyIndex, "LOADOUT_SKIN");
                var skins = BodyCatalog.GetBodyPrefab(bodyIndex).GetComponentInChildren<ModelSkinController>(true)?.skins;
                foreach (var skin in skins ?? Array.Empty<SkinDef>())
                {
                    if (skin) row.AddButton(skin.icon, skin.nameToken);
                }
                row.findCurrentChoice = loadout => (int)loadout.bodyLoadoutManager.GetSkinIndex(bodyIndex);
                return row;
            }

            private void AddButton(Sprite icon, string nameToken)
            {
                var rect = NewRect(nameToken, buttonContainerTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(64f, 64f));
                var spacer = buttonContainerTransform.Find("Spacer");
                if (spacer) rect.SetSiblingIndex(spacer.GetSiblingIndex());
                var image = rect.gameObject.AddComponent<Image>();
                image.sprite = icon;
                var button = rect.gameObject.AddComponent<Button>();
                button.targetGraphic = image;
                rowData.Add(new RowData { button = button });
            }

            /// <summary>Removes the row's buttons; its panel is left to the next row built.</summary>
            public void Dispose()
            {
                foreach (var data in rowData)
                {
                    if (data.button) DestroyImmediate(data.button.gameObject);
                }
                rowData.Clear();
            }
        }
    }

    /// <summary>Keeps a nested canvas drawn above the canvas it sits in.</summary>
    public partial class RefreshCanvasDrawOrder : MonoBehaviour
    {
        public int canvasSortingOrderDelta = 1;

        private void LateUpdate()
        {
            var canvas = GetComponent<Canvas>();
            var parentCanvas = transform.parent ? transform.parent.GetComponentInParent<Canvas>() : null;
            if (canvas && parentCanvas) canvas.sortingOrder = parentCanvas.sortingOrder + canvasSortingOrderDelta;
        }
    }
}

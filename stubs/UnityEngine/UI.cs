// Stand-in for UnityEngine's RectTransform, Canvas, UnityEngine.UI (Image, ScrollRect, Scrollbar,
// RectMask2D, layout groups, ContentSizeFitter, LayoutElement) and UnityEngine.EventSystems:
// plain C#, no Unity here. Rects follow Unity's anchor maths; Canvas.ForceUpdateCanvases runs the
// content size fitters of horizontal layout groups; nothing is drawn.
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        private Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
                    pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set
            {
                var r = AnchorReference + value;
                localPosition = new Vector3(r.x, r.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>Sizes every content size fitter to its children, deepest first.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (var fitter in Engine.Find<ContentSizeFitter>().OrderByDescending(f => Depth(f.transform))) fitter.Fit();
        }

        private static int Depth(Transform t)
        {
            int d = 0;
            for (; t != null; t = t.parent) d++;
            return d;
        }
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        /// <summary>
        /// Nothing in this stub assigns it, so it stays null, while Unity reports the object the
        /// event system has selected.
        /// </summary>
        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable()
        {
            if (current == null) current = this;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RectMask2D : UIBehaviour { }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public Graphic targetGraphic { get; set; }
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
    }

    public class Button : Selectable { }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public float value { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }

        public void StopMovement() => velocity = Vector2.zero;

        /// <summary>0 shows the content's left edge, 1 its right edge.</summary>
        public float horizontalNormalizedPosition
        {
            get
            {
                float hidden = content.rect.width - viewport.rect.width;
                return hidden <= 0f ? 0f : -content.anchoredPosition.x / hidden;
            }
            set
            {
                float hidden = Mathf.Max(0f, content.rect.width - viewport.rect.width);
                content.anchoredPosition = new Vector2(-hidden * value, content.anchoredPosition.y);
                if (horizontalScrollbar) horizontalScrollbar.value = value;
            }
        }
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>Width of the laid-out children, with spacing and padding.</summary>
        internal float PreferredWidth()
        {
            var children = Enumerable.Range(0, transform.childCount).Select(transform.GetChild)
                .Where(c => c.gameObject.activeSelf && !(c.GetComponent<LayoutElement>()?.ignoreLayout ?? false))
                .OfType<RectTransform>().ToList();
            float width = padding.left + padding.right + spacing * Math.Max(0, children.Count - 1);
            foreach (var c in children)
            {
                var element = c.GetComponent<LayoutElement>();
                width += element != null && element.preferredWidth >= 0f ? element.preferredWidth : c.rect.width;
            }
            return width;
        }

        /// <summary>Places the children left to right from the left padding, in sibling order.</summary>
        internal void Arrange()
        {
            float x = rectTransform.rect.xMin + padding.left;
            for (int i = 0; i < transform.childCount; i++)
            {
                var c = transform.GetChild(i) as RectTransform;
                if (c == null || !c.gameObject.activeSelf || (c.GetComponent<LayoutElement>()?.ignoreLayout ?? false)) continue;
                float w = c.rect.width;
                // Only x moves: children keep their size, y and z, whereas Unity's horizontal
                // layout group also places children vertically by its alignment.
                c.localPosition = new Vector3(x + c.pivot.x * w, c.localPosition.y, c.localPosition.z);
                x += w + spacing;
            }
        }

        private RectTransform rectTransform => transform as RectTransform;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float preferredWidth { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        internal void Fit()
        {
            var layout = GetComponent<HorizontalLayoutGroup>();
            var rt = transform as RectTransform;
            if (layout == null || rt == null) return;
            // MinSize and PreferredSize both fit to the preferred width here, and verticalFit is
            // never read, while Unity's MinSize uses the minimum width and Unity fits the vertical
            // axis too.
            if (horizontalFit != FitMode.Unconstrained)
            {
                float parentWidth = rt.rect.width - rt.sizeDelta.x;
                rt.sizeDelta = new Vector2(layout.PreferredWidth() - parentWidth, rt.sizeDelta.y);
            }
            layout.Arrange();
        }
    }
}

/*
 * Drives this object's height through Unity's layout system. Vertically it sizes both this rect
 * and Root to Target's preferred plus flexible height. That height is capped so Root's bottom edge
 * stays BottomMargin above the bottom of Root's parent. Enabling, disabling or resizing marks the
 * layout for rebuild, and the rebuilder then calls SetLayoutHorizontal before SetLayoutVertical.
 * The horizontal pass clears the tracker, and the vertical pass then registers the driven height
 * again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tavern.Common
{
    public class ExpandSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public RectTransform Target;
        public RectTransform Root;
        public int BottomMargin;
        /// <summary>
        /// Cached lookup of this object's RectTransform; it is not serialized, so it is filled
        /// lazily by the getter below.
        /// </summary>
        [System.NonSerialized]
        private RectTransform m_Rect;
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        /// <summary>
        /// Records which RectTransform properties this component drives, so the inspector locks
        /// them; clearing it hands them back.
        /// </summary>
        private DrivenRectTransformTracker m_Tracker;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            // Rebuilding after the tracker is cleared lets the surrounding layout recompute once
            // this component stops driving the height.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            if (axis == 0)
            {
                // The width is left free, but the component still registers with the tracker on
                // this pass.
                m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
            }
            else
            {
                m_Tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaY);

                if (Target != null && Root != null && Root.parent != null)
                {
                    var h = LayoutUtility.GetPreferredHeight(Target);
                    var f = LayoutUtility.GetFlexibleHeight(Target);
                    var parentRect = (RectTransform)Root.parent;
                    // The cap is the height at which Root's bottom lands BottomMargin above the
                    // parent's bottom, taking the parent's local origin at its centre. Example:
                    // parent height 1000, Root y 100, margin 20, pivot.y 1 gives (500 + 100 - 20)
                    // / 1 = 580, so the bottom sits at -480, which is 20 above -500.
                    var screenH = (parentRect.rect.height / 2 + Root.localPosition.y - BottomMargin) / Root.pivot.y;
                    var newH = Mathf.Min(h + f, screenH);
                    Root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newH);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newH);
                }
                else
                {
                    // m_Rect is already set here, because the rectTransform getter ran in the
                    // tracker call above.
                    rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(m_Rect, axis));
                }
            }
        }

        public virtual void SetLayoutHorizontal()
        {
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        protected void SetDirty()
        {
            // Skips the rebuild when the component is disabled or its object is inactive.
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }
}

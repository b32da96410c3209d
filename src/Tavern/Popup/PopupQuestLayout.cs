/*
 * Layout element that gives layout groups Target's preferred height as its flexible height, and
 * -1, meaning no value, for every other size or when Target is null. Both calculate methods do
 * nothing because the values are read live from Target. LayoutPriority decides which element wins
 * when several on one object report values.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupQuestLayout : UIBehaviour, ILayoutElement
    {
        public RectTransform Target;
        public int LayoutPriority = 1;

        #region ILayoutable

        public void CalculateLayoutInputHorizontal() { }

        public void CalculateLayoutInputVertical() { }

        #endregion

        #region ILayoutElement

        public float flexibleHeight
        {
            get { return Target != null ? LayoutUtility.GetPreferredHeight(Target) : -1f; }
        }

        public int layoutPriority
        {
            get { return LayoutPriority; }
        }

        public float minWidth { get { return -1f; } }

        public float preferredWidth { get { return -1f; } }

        public float flexibleWidth { get { return -1f; } }

        public float minHeight { get { return -1f; } }

        public float preferredHeight { get { return -1f; } }

        #endregion
    }
}

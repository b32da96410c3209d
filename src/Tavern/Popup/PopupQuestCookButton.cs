/*
 * Chosen-cook quest row: cook icon, name, and one image per material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupQuestCookButton : MonoBehaviour
    {
        public Image IconImage;
        public Text NameText;
        public Image[] MaterialImage;
    }
}

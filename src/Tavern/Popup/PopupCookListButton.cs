/*
 * Holds a dish button's image and name, plus arrays of ingredient images and number texts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupCookListButton : MonoBehaviour
    {
        public Image CookImage;
        public Text NameText;
        public Image[] MaterialImage;
        public Text[] NumText;
    }

}

/*
 * Buddy list row: hero icon, name, and hearts trimmed to the story stage.
 */
using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupListButton : MonoBehaviour
    {
        public HeroIcon Hero;
        public Text BodyText;
        public Image[] HeartImage;
    }
}

/*
 * Chosen-buddy quest row: hero icon, name, and hearts that reloadQuest trims.
 */
using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupQuestBuddyButton : MonoBehaviour
    {
        public HeroIcon Hero;
        public Text NameText;
        public Image[] HeartImage;
    }
}

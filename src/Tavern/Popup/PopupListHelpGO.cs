/*
 * Help row whose message text onDungeonClick and onCookClick set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupListHelpGO : MonoBehaviour
    {
        public Image IconImage;
        public Text MessageText;
    }
}

/*
 * Placeholder quest row whose text names a choice not yet made.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class PopupQuestButton : MonoBehaviour
    {
        public Text BodyText;
    }
}

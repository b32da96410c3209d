/*
 * Holds inspector references to a list entry's icon, body text and description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
    public class ListItemButton : MonoBehaviour
    {
        public Image IconImage;
        public Text BodyText;
        public Text DescText;
    }
}

/*
 * Exposes one Text reference for a list entry's body.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
    public class TextListItem : MonoBehaviour
    {
        public Text BodyText;
    }
}

/*
 * Holds the icon and label of a heart marker placed between two heroes on the graph.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Graph
{
    public class GraphHeartGO : MonoBehaviour
    {
        public Image IconImage;
        public Text MessageText;
    }
}

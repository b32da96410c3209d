/*
 * Holds a table's chair RectTransforms, assigned in the Inspector.
 */
using UnityEngine;

namespace Tavern.Tavern {
public class TableGameObject : MonoBehaviour {
  public RectTransform[] Chair;

}
}

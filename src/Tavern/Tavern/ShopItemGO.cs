/*
 * Holds references to a shop row's icon, title, description, price and overlay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern {
public class ShopItemGO : MonoBehaviour {
  public Image IconImage;
  public Text TitleText;
  public Text DescText;
  public Text PriceText;
  public Image SwallowImage;

}
}

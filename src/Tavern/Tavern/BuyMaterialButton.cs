/*
 * Row for one dropped material in BuyGO; clicking the row flips BuyToggle, which fires BuyGO's
 * repricing listener.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Tavern.Tavern
{
	public class BuyMaterialButton : MonoBehaviour
	{
		public Image IconImage;
		public Text NameText;
		public Text PriceText;
		public Image CookAImage;
		public Image CookBImage;
		public Text CookText;
		public Toggle BuyToggle;


		void Start(){
			GetComponent<Button> ().onClick.AddListener (() => {
				BuyToggle.isOn = !BuyToggle.isOn;
			});
		}
	}
}

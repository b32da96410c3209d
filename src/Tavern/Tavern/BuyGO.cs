/*
 * Shop panel for the materials in Store.Drop. Start maps each material ID to the distinct cook IDs
 * that use it, then scales the frame in. Only when that tween completes does it create one toggle
 * row per dropped material, in Drop order. buttons[i] therefore matches Store.Drop[i], which
 * calcPrice and OnCommitClick rely on. Each toggle change reprices; committing buys the toggled
 * materials through Store.BuyDrop and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Tavern.Common;
using Material = Tavern.Common.Material;


namespace Tavern.Tavern
{
	public class BuyGO : MonoBehaviour
	{
		public Image FrameImage;
		public ScrollRect MaterialScroll;
		public GameObject MaterialPrefab;
		public Text PriceText;
		public StoreSO Store;
		public LevelSO LevelSO;
		public BackKeySO BackStack;
		public CommonAudioSource Audio;

		public Action Callback = () => { };

		List<BuyMaterialButton> buttons = new List<BuyMaterialButton>();

		void Start ()
		{

			// Cook IDs are kept in first-seen order without repeats, so the first two in each list
			// are the ones shown as icons.
			Dictionary<int,List<int>> material2cook = new Dictionary<int,List<int>> ();
			foreach (Cook c in LevelSO.Cook) {
				foreach (int m in c.Material) {
					if(!material2cook.ContainsKey(m)){
						material2cook[m] = new List<int>();
					}
					if(!material2cook[m].Contains(c.ID)){
						material2cook[m].Add(c.ID);
					}
				}
			}

			FrameImage.transform.localScale = Vector3.zero;
			FrameImage.transform.DOScale (Vector3.one, 0.2f)
				.OnComplete (() => {
					foreach (int id in Store.Drop) {
						Material m = LevelSO.Material [id];
						GameObject go = Instantiate (MaterialPrefab, MaterialScroll.content);
						BuyMaterialButton b = go.GetComponent<BuyMaterialButton> ();
						b.IconImage.sprite = Resources.Load<Sprite> (string.Format ("Material/{0}", id));
						b.NameText.text = m.Name;
						b.PriceText.text = string.Format ("{0}", m.Price);

						List<int> c = material2cook [id];
						b.CookAImage.sprite = Resources.Load<Sprite> (string.Format ("Cook/{0}", c [0]));
						// One cook hides the second icon, two show both, and three or more show
						// the first two with the other caption.
						if (c.Count == 1) {
							Destroy (b.CookBImage.gameObject);
							b.CookText.text = "可以做成";
						} else if (c.Count == 2) {
							b.CookBImage.sprite = Resources.Load<Sprite> (string.Format ("Cook/{0}", c [1]));
							b.CookText.text = "可以做成";
						} else {
							b.CookBImage.sprite = Resources.Load<Sprite> (string.Format ("Cook/{0}", c [1]));
							b.CookText.text = "等可以做成";
						}
					
						b.BuyToggle.onValueChanged.AddListener ((_) => {
							setPrice ();
						});
						
						buttons.Add (b);
					}

					setPrice ();
				});

			BackStack.Push (OnCloseClick);
		}

		void OnDestroy ()
		{
			BackStack.Pop ();
		}

		public void OnCloseClick ()
		{
			FrameImage.transform.DOScale (Vector3.zero, 0.2f)
				.OnComplete (() => {
					Callback ();
					Destroy (gameObject);
				});
		}

		public void OnCommitClick()
		{
			int price = calcPrice();
			// Refused when nothing is toggled or the total exceeds Store.Money: with rows at 30
			// and 50 both toggled and Money 70, the price 80 shakes and beeps.
			if(price <= 0 || Store.Money < price){
				PriceText.transform.DOShakePosition(0.5f, 10, 10);
				if(Audio != null){
					Audio.PlayBeep ();
				}
				return;
			}

			List<Material> bought = new List<Material>();
			for (int i =0; i < Store.Drop.Length; i++) {
				if(buttons[i].BuyToggle.isOn){
					bought.Add(LevelSO.Material [Store.Drop [i]]);
				}
			}
			Store.BuyDrop (bought);
			OnCloseClick ();

			if(Audio != null){
				Audio.PlayMoney ();
			}
		}

		int calcPrice ()
		{
			int price = 0;
			for (int i =0; i < Store.Drop.Length; i++) {
				if(buttons[i].BuyToggle.isOn){
					price += LevelSO.Material [Store.Drop [i]].Price;
				}
			}

			return price;
		}

		void setPrice(){
			int price = calcPrice();
			PriceText.text = string.Format ("{0}", price);
			// Red marks a total the player cannot afford, the same limit OnCommitClick enforces.
			PriceText.color = price > Store.Money ? Color.red : Color.white;
		}
	}
}

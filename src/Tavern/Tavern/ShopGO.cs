/*
 * Builds a three-tab shop list inside a scroll view: tab 0 sells tavern grade upgrades plus a
 * final new-game entry, tab 1 sells cooking recipes, and tab 2 sells dungeons. refresh is the
 * rebuild path for tab switches and purchases. It restyles the tabs, destroys every row recorded
 * in items, calls the builder for the chosen tab and scrolls back to the top. Each builder
 * instantiates ItemPrefab rows, fills them from StoreSO and LevelSO, and wires click listeners
 * only on rows the player can act on. Purchases confirmed in the dialog call Store.Unlock and then
 * refresh the same tab.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern {

  public class ShopGO : MonoBehaviour {

    public GameObject TabGO;
    public Text[] TabLabelText;
    public Image[] TabBarImage;
    public ScrollRect ListScroll;
    public GameObject NewGameGO;
    public GameObject ItemPrefab;
    public StoreSO Store;
    public LevelSO Level;
    public CommonAudioSource Audio;
    /// <summary>
    /// Starts as an empty lambda so the tavern upgrade handler can call Invoke without a null
    /// check; it receives the hero ID returned by Store.Upgrade.
    /// </summary>
    public Action<int> UnlockCallback = (int newHeroID) => { };

    private int tabIdx;
    private List<GameObject> items = new List<GameObject>();

    public GameObject DialogPrefab;
    public GameObject TextListItemPrefab;
    private void Start(){
      // Builds tab 0 directly without going through refresh, so the tab styling is left as it is,
      // and a first click on tab 0 is ignored because tabIdx already defaults to 0.
      showTavern ();
    }

    public void OnTabClick(int idx) {
      if (idx == tabIdx) {
        return;
      }

      refresh (idx);
      Audio.PlayOK ();
    }

    private void refresh(int idx) {
      tabIdx = idx;
      for (int i = 0; i < TabLabelText.Length; i++) {
        TabLabelText[i].fontSize = i == idx ? 96 : 60;
        TabBarImage [i].gameObject.SetActive (i == idx);
      }

      // The old rows are destroyed and the list is cleared before the builder runs, otherwise rows
      // of the previous tab would stay under the new one.
      foreach (var item in items) {
        Destroy (item);
      }
      items.Clear ();
      if (idx == 0) {
        showTavern ();
      } else if (idx == 1) {
        showCook ();
      } else if (idx == 2) {
        showDungeon ();
      }
      ListScroll.content.localPosition = Vector3.zero;
    } 

    private void showTavern() {
      for (int i = 0; i < ShopItem.Tavern.Length; i++) {
        var shopItem = ShopItem.Tavern [i];
        var itemObject = Instantiate (ItemPrefab, ListScroll.content);
        var itemGO = itemObject.GetComponent<ShopItemGO> ();
        // The last Tavern entry is the new-game row; its icon is a sub-sprite of the Icon/emo
        // sheet instead of its own Icon path.
        var isNewGame = i == ShopItem.Tavern.Length - 1;
            if (isNewGame) {
                itemGO.IconImage.sprite = Resources.LoadAll<Sprite>("Icon/emo")[1];
            } else {
                itemGO.IconImage.sprite = Resources.Load<Sprite>(shopItem.Icon);
            }
            
        itemGO.TitleText.text = shopItem.Title;
        itemGO.DescText.text = shopItem.Desc;
        itemGO.PriceText.text = string.Format ("{0}", shopItem.Price);
        // Rows are tiered by Store.Grade. With Grade 3, rows 0 and 1 show UNLOCK, row 2 is the one
        // purchasable tier, and rows 3 onward get the lock overlay. Only the Grade - 1 row can get
        // a click listener, and only when Money covers its Price.
        if (i < Store.Grade - 1) {
          itemGO.PriceText.text = "UNLOCK";
        } else if (i >= Store.Grade) {
          itemGO.SwallowImage.gameObject.SetActive (true);
        } else if (shopItem.Price > Store.Money) {
          itemGO.PriceText.color = Color.red;
        } else {
          itemObject.GetComponent<Button> ().onClick.AddListener (() => {
            if (isNewGame) {
              NewGameGO.SetActive(true);
              Audio.PlayOK ();
            } else {
              var heroID = Store.Upgrade ();
              UnlockCallback.Invoke(heroID);
              Audio.PlayMoney ();
            }
          });
        }
        items.Add (itemObject);
      }
    }

    private void showCook() {
      var textListItem = Instantiate (TextListItemPrefab, ListScroll.content.transform).GetComponent<TextListItem> ();
      textListItem.BodyText.text = "可以购买料理的食谱。携带料理前去冒险，勇者的状态会变得更好。";
      items.Add (textListItem.gameObject);
      for (int i = 0; i < Level.Cook.Count; i++) {
        var cook = Level.Cook [i];
        var itemObject = Instantiate (ItemPrefab, ListScroll.content.transform);
        var item = itemObject.GetComponent<ShopItemGO> ();
        item.IconImage.sprite = Resources.Load<Sprite>(string.Format("Cook/{0}", i));
        item.TitleText.text = cook.Name;
        item.DescText.text = cook.Desc;
        item.PriceText.text = string.Format ("{0}", cook.Unlock);
        // Owned recipes show a fixed label and get no listener; unaffordable ones shake the price
        // text and beep instead of opening the dialog.
        if (Store.Recipe [i]) {
          item.PriceText.text = "携带";
        } else if (cook.Unlock > Store.Money) {
          item.PriceText.color = Color.red;
          itemObject.GetComponent<Button> ().onClick.AddListener (() => {
            item.PriceText.rectTransform.DOShakePosition(0.5f, 10, 10, 0);
            Audio.PlayBeep();
          });
        } else {
          // Copies the loop index so each listener keeps its own value, because the for variable
          // is shared by all iterations.
          var id = i;
          var btn = itemObject.GetComponent<Button> ();
          btn.onClick.AddListener (() => {
            var dialog = Instantiate (DialogPrefab, btn.image.canvas.transform).GetComponent<DialogGO>();
            dialog.IconImage.sprite = Resources.Load<Sprite>(string.Format("Cook/{0}", id));
            dialog.MessageText.text = string.Format("要购买{0}的食谱嘛？", cook.Name);
            dialog.LeftText.text = "否";
            dialog.RightText.text = "是";
            // Only the right-hand button gets a handler here: it unlocks the recipe, closes the
            // dialog and rebuilds tab 1 from Store, which destroys and recreates this row.
            dialog.RightButton.onClick.AddListener(() => {
              Store.Unlock(cook);
              Destroy(dialog.gameObject);
              refresh(1);
              Audio.PlayMoney ();
            });
            dialog.Audio = Audio;
            Audio.PlayOK ();
          });
        }
        items.Add (itemObject);
      }
    }

    private void showDungeon() {
      var textListItem = Instantiate (TextListItemPrefab, ListScroll.content.transform).GetComponent<TextListItem> ();
      textListItem.BodyText.text = "冒险可以去的场所增加了。难易度越高，攻略成功后，关系将会越亲密。";
      items.Add (textListItem.gameObject);
      // Loops over the Store.Dungeon flags while reading names and prices from Level.Dungeon at
      // the same index, so Level.Dungeon needs at least as many entries.
      for (int i = 0; i < Store.Dungeon.Length; i++) {
        var itemObject = Instantiate (ItemPrefab, ListScroll.content.transform);
        var item = itemObject.GetComponent<ShopItemGO> ();
        item.IconImage.sprite = Resources.Load<Sprite>(string.Format("Icon/dungeon_{0}", i));
        item.TitleText.text = Level.Dungeon [i].Name;
        item.DescText.text = string.Format ("难度：{0}", i + 1);
        item.PriceText.text = string.Format ("{0}", Level.Dungeon [i].Unlock);
        if (Store.Dungeon[i]) {
          item.PriceText.text = "UNLOCK";
        } else if (Level.Dungeon [i].Unlock > Store.Money) {
          item.PriceText.color = Color.red;
        } else {
          var id = i;
          var btn = itemObject.GetComponent<Button> ();
          btn.onClick.AddListener (() => {
            var dialog = Instantiate (DialogPrefab, btn.image.canvas.transform).GetComponent<DialogGO>();
            dialog.IconImage.sprite = Resources.Load<Sprite>(string.Format("Icon/dungeon_{0}", id));
            dialog.MessageText.text = string.Format("要购买{0}吗？", Level.Dungeon[id].Name);
            dialog.LeftText.text = "否";
            dialog.RightText.text = "是";
            dialog.RightButton.onClick.AddListener(() => {
              Store.Unlock(Level.Dungeon[id]);
              Destroy(dialog.gameObject);
              refresh(2);
              Audio.PlayMoney ();
            });
            dialog.Audio = Audio;
            Audio.PlayOK ();
          });
        }
        items.Add (itemObject);
      }
    }


  }

}

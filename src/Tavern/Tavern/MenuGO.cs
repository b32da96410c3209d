/*
 * Tavern menu: four tab buttons open graph, shop, memory and config panels inside FrameImage one
 * at a time, with a smoke overlay behind them. tabNow decides whether a click opens, switches or
 * closes a tab and keeps the back stack in step, and Close tears down the shown panel and
 * refreshes the map icons. A shop unlock closes the shop, runs MapScroll.UnlockGrade and may then
 * show the new hero panel.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Tavern.Common;
using Tavern.Graph;
using Tavern.Ralvaro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tavern.Tavern
{
	public class MenuGO : MonoBehaviour 
	{
		public Image SmokeImage;
		public Image FrameImage;
		public Image[] ButtonImage;
		public MapScroll MapScroll;
		public Image NewHeroPanel;
		public Image SwallowImage;
		public GameObject NewGameGO;
		public TavernCanvas TavernCanvas;

		public GameObject GraphPrefab;
		public GameObject ShopPrefab;
		public GameObject MemoryPrefab;
		public GameObject ConfigPrefab;
		public GameObject NewHeroPrefab;
		
		public StoreSO Store;
		public BackKeySO BackStack;
		public CommonAudioSource Audio;

		private int showIdx = -1;
		private int backDepth;
		private GameObject contentGO;
		private Sequence shopJump;

		public void Awake() 
		{
		}

		IEnumerator Start() 
		{
			// && binds tighter than ||: the shop button bounces when the next tavern upgrade
			// exists and is affordable, or when no hero is on a quest.
			if (Store.Grade - 1 < ShopItem.Tavern.Length && ShopItem.Tavern[Store.Grade - 1].Price <= Store.Money
			|| Store.HeroQuest == -1) 
			{
				yield return null;
				var rt = ButtonImage[1].rectTransform;
				// Three rounds of two 20-unit jumps and a 1 s pause; the first tab click stops it.
				shopJump = DOTween.Sequence().Append(rt.DOJumpAnchorPos(rt.anchoredPosition, 20f, 2, 0.5f)).AppendInterval(1f).SetLoops(3);
			}
		}

		public void OnGraphClick()
		{
			AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.insert, 20);
			// tabNow returns true when this click closed the tab, so no panel is created.
			if (tabNow(0))
			{
				return;
			}
			SmokeImage.gameObject.SetActive(true);
			contentGO = Instantiate(GraphPrefab, FrameImage.transform);
			contentGO.GetComponent<GraphGO>().Parent = this;
			contentGO.GetComponent<GraphGO>().Audio = Audio;
		}

		public void OnShopClick()
		{
			AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.insert, 20);
			if (tabNow(1))
			{
				return;
			}
			SmokeImage.gameObject.SetActive(true);
			contentGO = Instantiate(ShopPrefab, FrameImage.transform);
			var shopGO = contentGO.GetComponent<ShopGO>();
			shopGO.NewGameGO = NewGameGO;
			shopGO.Audio = Audio;
			shopGO.UnlockCallback = (int newHeroID) =>
			{
				SwallowImage.gameObject.SetActive(true);
				// The shop tab is open here, so this call closes it before the unlock animation.
				tabNow(1);
				MapScroll.UnlockGrade(() =>
				{
					SwallowImage.gameObject.SetActive(false);
					
					if (newHeroID != -1)
					{
						NewHeroPanel.gameObject.SetActive(true);
						var go = Instantiate(NewHeroPrefab, NewHeroPanel.transform);
						var newHeroImage = go.GetComponent<NewHeroImage>();
						newHeroImage.HeroID = newHeroID;
						newHeroImage.Audio = Audio;
						newHeroImage.CancelCallback = () =>
						{
							NewHeroPanel.gameObject.SetActive(false);
							// Ranks are cached only after the new hero panel is dismissed.
							Picker.CacheRank(this, Store);
						};
					}
				});
			};
		}

		public void OnBookClick() 
		{ 
			AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.insert, 20);
			if (tabNow(2))
			{
				return;
			}
			SmokeImage.gameObject.SetActive(true);
			contentGO = Instantiate(MemoryPrefab, FrameImage.transform);
			contentGO.GetComponent<MemoryGO>().Audio = Audio;
		}

		public void OnConfigClick() 
		{ 
			AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.insert, 20);
			if (tabNow(3))
			{
				return;
			}
			SmokeImage.gameObject.SetActive(true);
			contentGO = Instantiate(ConfigPrefab, FrameImage.transform);
			contentGO.GetComponent<ConfigGO>().CouponCallback = () => 
			{};
			contentGO.GetComponent<ConfigGO>().Audio = Audio;
		}

		public void OnNewGameClick()
		{
			Store.NewGame();
			BackStack.Clear();
			SceneManager.LoadScene("tavern");
		}

		private bool tabNow(int idx) 
		{
			if (shopJump != null)
			{
				// Rewinds the jump first so the shop button is left at its start position.
				shopJump.Goto(0,false);
				shopJump.Kill(false);
				shopJump = null;
			}

			if (showIdx == -1)
			{
				// The first open pushes one entry that toggles the current tab closed, and
				// backDepth records the stack height with that entry on top.
				BackStack.Push(() => tabNow(showIdx));
				backDepth = BackStack.Count;
			}
			else 
			{
				// The open page's own entries go with it, leaving the menu's on top.
				while (BackStack.Count > backDepth)
				{
					BackStack.Pop();
				}
				Close();
			}
			// Clicking the open tab closes it and also pops the menu's own entry.
			if (showIdx == idx)
			{
				showIdx = -1;
				ButtonImage[idx].transform.localScale = Vector3.one;
				Audio.PlayNG();
				BackStack.Pop();
				return true;
			}

			showIdx = idx;
			for (int i = 0; i < ButtonImage.Length; i++)
			{
				// The selected button is scaled to 1.2 and the others are reset.
				ButtonImage[i].transform.localScale = Vector3.one * (i == idx? 1.2f: 1.0f);
			}
			Audio.PlayOK();
			return false;
		}

		public void Close() 
		{
			SmokeImage.gameObject.SetActive(false);
			Destroy(contentGO);
			contentGO = null;
			MapScroll.ResolveIcon();
		}
	}
}

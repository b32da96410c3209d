/*
 * Memory book panel: one button per Store.Memory flag, and opening an unlocked entry slides in a
 * detail page whose buttons replay that memory. Entry ids come five per couple, stories 0 to 3 and
 * then a hearth scene at 4, and ids past Story.Length * 5 belong to rival memories. The detail
 * page pushes a back-key handler that OnBackClick pops. Each replay clears the back stack before
 * loading its scene and passes its choice through static fields of the target scene's classes.
 */
using DG.Tweening;
using System;
using System.Linq;
using Tavern.Common;
using Tavern.Popup;
using Tavern.Quest;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tavern.Tavern
{
	public class MemoryGO : MonoBehaviour 
	{
		public RectTransform Page1;
		public RectTransform Page2;
		public ScrollRect ItemScroll;
		public Text TitleText;
		public Text BodyText;
		public Image IconImage;
		public Button[] HearthButton;
		public Text[] ButtonText;
		public GameObject ButtonsGO;
		public Button RivalButton;
		public GameObject ItemPrefab;
		
		public StoreSO Store;
		public LevelSO LevelSO;
		public BackKeySO BackStack;
		public CommonAudioSource Audio;
		
		private int selectedID = 0;

		void Start() 
		{
			var memoryArr = Store.Memory.ToArray();
			for (int i = 0; i < memoryArr.Length; i++)
			{
				var item = Instantiate(ItemPrefab, ItemScroll.content);
				var button = item.GetComponent<Button>();
				if (memoryArr[i])
				{
					button.image.sprite = Resources.Load<Sprite>(string.Format("Memory/{0}", i));
					// Copies the loop index so each listener keeps its own id rather than the
					// shared loop variable.
					var id = i;
					button.onClick.AddListener(() => onItemClick(id));
				}
				else 
				{
					// Locked entries get no listener, so they cannot be opened.
					button.image.sprite = Resources.Load<Sprite>("Icon/lock");
					button.image.color = Color.gray;
				}
			}
		}

		void onItemClick(int id)
		{
			selectedID = id;

			TitleText.text = LevelSO.Memory[id].Name;
			string desc = LevelSO.Memory[id].Desc;
			for (int i = 0; i < Store.Hero.Length; i++)
			{
				// Placeholders c0, c1 and so on in the description become hero names wrapped in
				// the Talk name tags.
				desc = desc.Replace($"c{i}", Talk.NameOpenTag + Store.Hero[i].Name + Talk.NameCloseTag);
			}
			BodyText.text = desc;
			IconImage.sprite = Resources.Load<Sprite>(string.Format("Memory/{0}", id));
			// E.g. with Story.Length 15, ids from 75 up are rival memories; id 9 is couple 1,
			// story 4, and shows the four confession buttons; id 13 is couple 2, story 3.
			if (selectedID >= Store.Story.Length * 5)
			{
				ButtonsGO.SetActive(false);
				foreach (var i in HearthButton)
				{
					i.gameObject.SetActive(false);
				}
				RivalButton.gameObject.SetActive(true);
			}
			else if (selectedID % 5 == 4)
			{
				ButtonsGO.gameObject.SetActive(true);
				foreach (var i in HearthButton)
				{
					i.gameObject.SetActive(true);
				}
				var couple = selectedCouple();
				ButtonText[0].text = $"{Store.Hero[couple.Chief].Name}的表白成功";
				ButtonText[1].text = $"{Store.Hero[couple.Chief].Name}的表白失败";
				ButtonText[2].text = $"{Store.Hero[couple.Buddy].Name}的表白成功";
				ButtonText[3].text = $"{Store.Hero[couple.Buddy].Name}的表白失败";
				RivalButton.gameObject.SetActive(false);
			}
			else 
			{
				ButtonsGO.gameObject.SetActive(true);
				foreach (var i in HearthButton)
				{
					i.gameObject.SetActive(false);
				}
				ButtonText[2].text = "成功的回忆";
				ButtonText[3].text = "失败的回忆";
				RivalButton.gameObject.SetActive(false);
			}
			Page1.DOAnchorPosX(-Page1.rect.width, 0.2f).SetEase(Ease.Linear);
			Page2.gameObject.SetActive(true);
			Page2.anchoredPosition = new Vector2(Page2.rect.width, 0);
			Page2.DOAnchorPosX(0, 0.2f).SetEase(Ease.Linear);
			if (Audio != null) { Audio.PlayOK(); }
			// Registered so the back key runs OnBackClick, which pops it again.
			BackStack.Push(OnBackClick);
		}

		public void OnBackClick()
		{
			Page1.DOAnchorPosX(0, 0.2f).SetEase(Ease.Linear);
			Page2.DOAnchorPosX(Page2.rect.width, 0.2f).SetEase(Ease.Linear);
			if (Audio != null) { Audio.PlayNG(); }
			BackStack.Pop();
		}

		public void OnQuestClick(int success)
		{
			var couple = selectedCouple();
			int story = selectedID % 5;
			// Story 4 replays the hearth scene with the buddy attacking, the mirror of
			// OnHearthClick.
			if (story >= 4)
			{
				HearthCanvas.Result = new AttackResult
				{
					Success = success > 0,
					Offense = couple.Buddy,
					Defense = couple.Chief,
				};
				BackStack.Clear();
				SceneManager.LoadScene("hearth");
			}
			else
			{
				// Story, couple and outcome reach the quest scene through static fields.
				SwallowImage.Story = story;
				SwallowImage.ChiefID = couple.Chief;
				SwallowImage.BuddyID = couple.Buddy;
				SwallowImage.Success = success > 0;
				BackStack.Clear();
				SceneManager.LoadScene("quest");
				AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.banner, 100);
				AdManager.InstanceUnityAds.ShowBanner();
			}
		}

		public void OnHearthClick(int success)
		{
			var couple = selectedCouple();
			HearthCanvas.Result = new AttackResult
			{
				Success = success > 0,
				Offense = couple.Chief,
				Defense = couple.Buddy,
			};
			BackStack.Clear();
			SceneManager.LoadScene("hearth");
		}

		public void OnRivalClick()
		{
			// E.g. with Story.Length 15, id 77 gives hero 2.
			RivalCanvas.HeroID = selectedID - Store.Story.Length * 5;
			BackStack.Clear();
			SceneManager.LoadScene("rival");
		}

		private Couple selectedCouple()
		{
			// Walks Couple.All(6) to the coupleID-th pair; an id beyond the list falls back to
			// Couple(0, 0).
			int coupleID = selectedID / 5;
			foreach (var i in Couple.All(6))
			{
				if (coupleID == 0)
				{
					return i;
				}
				coupleID--;
			}
			return new Couple(0, 0);
		}
	}
}

/*
 * Builds the tavern map when the scene starts: the background for the current grade, heroes at
 * their quest, offense, defense or dining seats, an optional rival copy of one hero, and a random
 * number of mob figures in the free chairs. Chairs are handed out from one shuffled list through a
 * shared cursor, so each placement after the fixed seats takes the next free chair. The heros list
 * keeps the regular hero objects so ResolveIcon can refresh them later. Focus zooms the scroll
 * content onto a rect and stores the unscaled offset that Unfocus returns to, while UnlockGrade
 * pans to a grade marker and swaps the background.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using Tavern.Common;
using Tavern.Quest;
using Tavern.Ralvaro;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern
{
	public class MapScroll : MonoBehaviour 
	{
		public Image BgImage;
		public RectTransform QuestRT;
		public RectTransform OffenseRT;
		public RectTransform DefenseRT;
		public TableGameObject[] Table;
		public RectTransform[] GradeFocus;
		public PopupPanel PopupPanel;
		public Image SmokeImage;
		public Transform UIContentRT;
		public EmoImage HearthEmo;
		public GameObject HeroPrefab;
		public GameObject MobPrefab;
		
		public StoreSO Store;
		public CommonAudioSource Audio;

		private const float focusScale = 2.0f;
		private Vector3 focusPosition;
		private List<GameObject> heros = new List<GameObject>();
		/// <summary>
		/// Index of the table whose chairs 0 and 2 are reserved for the first attending hero and
		/// the fixed mobs; it is kept out of the shuffled chair list.
		/// </summary>
		private int qaTable;

		void Start() 
		{
			// Before the tutorial is done nothing is placed and HearthEmo keeps its scene state.
			if (!Store.TutorialDone)
			{
				return;
			}

			BgImage.sprite = Resources.Load<Sprite>(string.Format("Bg/{0}", Store.Grade));

			int tableNum = Level.TableNum(Store.Grade);
			int chairNum = 4;
			// With more than two tables the reserved table is index 3, otherwise index 0.
			qaTable = tableNum > 2? 3: 0;

			// 打乱
			List<int> chairIds = new List<int>();
			for (int i = 0; i < tableNum; i++)
			{
				if (i == qaTable)
				{
					continue;
				}
				for (int j = 0; j < chairNum; j++)
				{
					// Chair ids encode table and seat as table * 4 + seat, e.g. id 7 is table 1,
					// chair 3.
					chairIds.Add(i * chairNum + j);
				}
			}
			chairIds = Util.Shuffle(chairIds, e => UnityEngine.Random.Range(0, e));

			int chairCursor = 0;
			// Returns the next shuffled chair and advances chairCursor, so no two calls hand out
			// the same seat.
			Func<RectTransform> RandomChair = () =>
			{
				int i = chairIds[chairCursor] / chairNum;
				int j = chairIds[chairCursor] % chairNum;
				var rt = Table[i].Chair[j];
				chairCursor++;
				return rt;
			};
				
			// 设置居民和朋友
			int rival = -1;
			bool MC = false, LJ = false;
			// Heroes are visited in random order, so which attending hero gets the reserved seat,
			// and which candidate ends up as rival, varies between runs.
			foreach (var I in Util.RandList(Store.Hero.Length, e => UnityEngine.Random.Range(0, e)))
			{
				// 随机位置
				RectTransform posRT = null;
				if (I == Store.HeroQuest)
				{
					posRT = QuestRT;
				}
				else if (I == Store.HeroOffense)
				{
					posRT = OffenseRT;
				}
				else if (I == Store.HeroDefense)
				{
					posRT = DefenseRT;
				}
				else if (Store.Hero[I].State == StoreHeroState.Attend)
				{
					// 餐厅
					if (!MC)
					{
						posRT = Table[qaTable].Chair[0];
						MC = true;
					} 
					else
					{
						posRT = RandomChair();
					}
					
					{
						// 是否为碧依斯
						if (Store.Hero[I].Rival == 0 
						&& Store.Grade >= 4 
						&& Store.LoveMap[I] == -1)
						{
							// A hero qualifies as rival when its Rival is 0, the grade is 4 or
							// more, its LoveMap entry is -1 and its story with at least one of the
							// other five heroes is 1 or more; the last qualifying hero visited
							// wins.
							bool loved = false;
							for (int J = 0; J < 6; J++)
							{
								if (J == I)
								{
									continue;
								}
								loved |= Store.Story[new Couple(I, J).IndexIn(6)] >= 1;
							}
							if (loved)
							{
								rival = I;
							};
						}
					}
				}

				// Heroes that hold no special slot and are not attending are not shown.
				if (posRT == null)
				{
					continue;
				}

				// 实例化
				var go = UnityEngine.Object.Instantiate(HeroPrefab, posRT);

				// 初始化Image
				var heroImage = go.GetComponent<HeroImage>();
				heroImage.HeroID = I;
				heroImage.MapScroll = this;
				heroImage.PopupPanel = PopupPanel;
				heroImage.UIContentRT = UIContentRT;
				heroImage.Audio = Audio;

				// 初始化头像
				var heroIcon = go.GetComponent<HeroIcon>();
				heroIcon.HeroID = I;

				heros.Add(go);
			}

			// 蓝妹妹碧依斯
			if (rival != -1)
			{
				// The rival copy takes a random chair and is kept out of heros, so ResolveIcon
				// does not touch it.
				var go = UnityEngine.Object.Instantiate(HeroPrefab, RandomChair());

				// 初始化Image
				var heroImage = go.GetComponent<HeroImage>();
				heroImage.Rival = true;
				heroImage.HeroID = rival;
				heroImage.MapScroll = this;

				// 初始化头像
				var heroIcon = go.GetComponent<HeroIcon>();
				heroIcon.RivalID = "a";
				heroIcon.HeroID = rival;
			}

			// The int Range excludes its upper bound: e.g. 9 free chairs gives 9 / 2 = 4, so 2 or
			// 3 mobs.
			int count = UnityEngine.Random.Range(2, (chairIds.Count - chairCursor) / 2);
			int[] offsetX = { 1, 4, 10, 7 };
			for (int i = 0; i < count; i++)
			{
				int j = 0;
				RectTransform posRT = null;
				// Mobs fill reserved chair 0 if no hero took it, then reserved chair 2, then
				// random chairs.
				if (MC == false) 
				{
					MC = true;
					j = 0;
					posRT = Table[qaTable].Chair[j];
				} 
				else if (LJ == false)
				{
					LJ = true;
					j = 2;
					posRT = Table[qaTable].Chair[j];
				}
				else 
				{
					// The seat index is read before RandomChair advances the cursor, so it matches
					// the chair returned.
					j = chairIds[chairCursor] % chairNum;
					posRT = RandomChair();
				}

				var go = UnityEngine.Object.Instantiate(MobPrefab, posRT);
				// One of four sprite sheets is picked at random and offsetX[j] selects the frame
				// for seat j.
				go.GetComponent<Image>().sprite = Resources.LoadAll<Sprite>(string.Format("Mob/{0}", UnityEngine.Random.Range(0, 4)))[offsetX[j]];
			}

			// 设置集市锅的反馈
			if (Store.HeroOffense != -1)
			{
				HearthEmo.Ex();
			}
			else
			{
				HearthEmo.gameObject.SetActive(false);
			}
		}

		public void UnlockGrade(TweenCallback callback)
		{
			var scrollRect = GetComponent<ScrollRect>();
			// Pans to the marker for the new grade (GradeFocus[0] for grade 2), waits 1 s, swaps
			// the background and plays the unlock sound, then waits 2 s before the callback.
			DOTween.Sequence()
				.Append(scrollRect.content.DOAnchorPos(-GradeFocus[Store.Grade - 2].localPosition, 0.2f))
				.AppendInterval(1f)
				.AppendCallback(() => {
					BgImage.sprite = Resources.Load<Sprite>(string.Format("Bg/{0}", Store.Grade));
					Audio.PlayUnlock();
				})
				.AppendInterval(2f)
				.AppendCallback(callback);
		}

		public void ResolveIcon()
		{
			foreach (var i in heros)
			{
				var heroIcon = i.GetComponent<HeroIcon>();
				// Assigns each HeroID back to itself so whatever the HeroIcon setter does runs
				// again; MenuGO.Close calls this after a panel is destroyed.
				heroIcon.HeroID = heroIcon.HeroID;
			}
		}

		public Sequence Focus(RectTransform rect, bool center = false)
		{
			GetComponent<ScrollRect>().StopMovement();
			Vector3 pos = -rect.localPosition;
			if (!center)
			{
				// Unless centering, shifts by half the rect's height.
				pos.y += rect.sizeDelta.y / 2f;
			}
			var parent = rect.parent;
			var content = GetComponent<ScrollRect>().content;
			// Adds up the offsets of rect's parents up to the scroll content, so rect must sit
			// somewhere under content.
			for (; parent != content; parent = parent.parent)
			{
				pos -= parent.localPosition;
			}
			pos += new Vector3(0, 24, 0);
			// Saved unscaled; Unfocus animates back to this same point at scale 1.
			focusPosition = pos;
			return DOTween.Sequence()
				.Insert(0, content.DOAnchorPos(pos * focusScale, 0.2f))
				.Insert(0, content.DOScale(Vector3.one * focusScale, 0.2f));
		}

		public Sequence Unfocus()
		{
			var content = GetComponent<ScrollRect>().content;
			// Until Focus has run, focusPosition is the zero vector.
			return DOTween.Sequence()
				.Insert(0, content.DOAnchorPos(focusPosition, 0.2f))
				.Insert(0, content.DOScale(Vector3.one, 0.2f));
		}

		public Sequence FocusQA()
		{
			return Focus(Table[qaTable].GetComponent<RectTransform>(), true);
		}
	}
}

/*
 * Drives the two cats: the black cat's dialogue leads to QuestionGO for asking, and the white
 * cat's leads to AnswerGO for answering. Each panel opens under UIContentTransform and shares this
 * Audio. Start checks whether the player's stored post has answers and, if so, puts a marker above
 * the black cat that opens the same dialogue. The close callbacks of both panels decide whether a
 * closing popup runs before MapScroll.Unfocus.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Tavern.Common;
using Tavern.Social;
using Stubs;


namespace Tavern.Tavern
{
	public class CatGO : MonoBehaviour
	{
		public RectTransform BlackRT;
		public RectTransform WhiteRT;
		public MapScroll MapScroll;
		public PopupPanel PopupPanel;
		public Transform UIContentTransform;
		public GameObject FocusGameObject;
		public GameObject[] HideOnFocus;
		public Text FocusQuestionText;
		public Text FocusAnswerText;
		public GameObject QuestionPrefab;
		public GameObject AnswerPrefab;
		public GameObject EmoPrefab;
		public CommonAudioSource Audio;
		GameObject emoGO;

		/// <summary>
		/// Passed whole to PopupPanel.ShowPopup; the result it reports selects the branch in
		/// OnBlackClick.
		/// </summary>
		string[] scriptBlack = new string[]{
			"喵，我是烦恼猫小黑",
			"我会倾听大家的烦恼，帮忙寻找商量的人",
			"你也有烦恼吧？",
			"fork",
			"没有",
			"有",
			"branch0",
			"喵，那很好呢",
			"branch1",
			"聊聊看呀"
		};

		string[] scriptWhite = new string[]{
			"早上好～～～！　我是烦恼猫小黑～～～！",
			"小白呢，特别擅长倾听和探讨大家烦恼的事情",
			"也陪你聊聊吧？",
			"fork",
			"不聊",
			"聊聊",
			"branch0",
			"起床啦～～～～～",
			"branch1",
			"说说看嘛",
		};

		void Start ()
		{
			checkUnread ();
		}

		void checkUnread ()
		{
			string key = PlayerPrefs.GetString (QuestionGO.StoreKey);
			// Without a stored post there is nothing to check and no marker appears.
			if (key.Length == 0) {
				return;
			}
			StartCoroutine (QAServer.Get ("posts/" + key, (value) => {
				if (Post.Parse ((Dictionary<string,object>)value).answers.Count > 0) {
					showEmo ();
				}
			}));
		}

		public void OnBlackClick ()
		{
			MapScroll.Focus (BlackRT);
			// Answer 1 is "有".
			PopupPanel.DoneCallback = (result) => {
				if (result.Answer == 1) {
					showQuestion ();
				} else {
					MapScroll.Unfocus ();
				}
			};
			PopupPanel.ShowPopup (scriptBlack);
			// Removes the unread marker once the dialogue opens.
			Destroy (emoGO);
			Audio.PlayOK ();
		}

		void showQuestion ()
		{
			QuestionGO q = Instantiate (QuestionPrefab, UIContentTransform).GetComponent<QuestionGO> ();
			q.FocusCallback = (string question, string answer, Action done) => {
				MapScroll.FocusQA ().AppendCallback (() => {
					this.FocusGameObject.SetActive (true);
					foreach (GameObject go in HideOnFocus) {
						go.SetActive (false);
					}
					FocusQuestionText.text = question;
					FocusAnswerText.text = answer;
					Button btn = FocusGameObject.GetComponent<Button> ();
					// On its first click the listener removes every listener, so each focus adds
					// exactly one and none pile up across focuses.
					btn.onClick.AddListener (() => {
						btn.onClick.RemoveAllListeners ();
						FocusGameObject.SetActive (false);
						foreach (GameObject go in HideOnFocus) {
							go.SetActive (true);
						}
						// Calling done only after the refocus sequence brings QuestionGO back once
						// MapScroll has returned to the black cat.
						MapScroll.Focus (BlackRT, false).AppendCallback (() => {
							done ();
						});
					});
				});
			};
			q.CloseCallback = onQuestionClose;
			q.Audio = Audio;
		}

		void onQuestionClose(bool send){
			if (send) {
				PopupPanel.DoneCallback = (_) => {
					MapScroll.Unfocus ();
				};
				PopupPanel.ShowPopup (new string[] {
					"一定会有人回答的"
				});
			} else {
				MapScroll.Unfocus ();
			}
		}

		public void OnWhiteClick ()
		{
			MapScroll.Focus (WhiteRT);
			// Answer 1 is "聊聊".
			PopupPanel.DoneCallback = (result) => {
				if (result.Answer == 1) {
					AnswerGO a = Instantiate (AnswerPrefab, UIContentTransform).GetComponent<AnswerGO> ();
					a.CloseCallback = onAnswerClose;
					a.Audio = Audio;
				} else {
					MapScroll.Unfocus ();
				}
			};
			PopupPanel.ShowPopup (scriptWhite);
			Audio.PlayOK ();
		}

		void onAnswerClose (int result)
		{
			if (result == 0) {
				 //取消
				MapScroll.Unfocus ();
			} else {
				// Results 1 and 2 come from AnswerGO after answering or finding an empty queue;
				// each shows its own line and unfocuses when dismissed.
				PopupPanel.DoneCallback = (_) => {
					MapScroll.Unfocus ();
				};
				PopupPanel.ShowPopup (new string[] {
					(result == 1 ? "太好啦！　烦恼解决！" : "没有人烦恼！　好棒！！")
				});
			}
		}

		void showEmo ()
		{
			emoGO = Instantiate (EmoPrefab, transform);
			emoGO.GetComponent<EmoImage> ().Dot ();
			// Tapping the marker runs the same path as tapping the black cat.
			emoGO.GetComponent<EmoImage> ().Callback = OnBlackClick;
			RectTransform rt = BlackRT;
			Vector3 p = rt.localPosition;
			// Raises the marker by half the rect height: height 200 at y 50 places it at y 150.
			p.y += rt.rect.height / 2;
			emoGO.GetComponent<RectTransform> ().localPosition = p;
		}
	}
}

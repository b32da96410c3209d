/*
 * Runs the pop-up where a hero is set up for the first time, showing the hero's icon and name and
 * saving the name on commit. Sub-pages for editing the name or picking an SNS account are
 * instantiated from prefabs and slide in from the right while Page1 slides left; going back
 * reverses the slide and destroys the sub-page. Store holds the shared state: SetHeroTw and
 * SetHeroName write to it, and HeroName and Hero[HeroID].TwID are read back to refresh NameText
 * and the button labels.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using Tavern.Common;
using Tavern.Ralvaro;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern {
	// Tavernのサブ画面「初めての冒険者」の画面をになうクラス
	public class NewHeroImage : MonoBehaviour {
		public int HeroID;  // どのキャラか。スクリプトの外で指示。
		public RectTransform Page1;  // 最初に出てくるページ
		public HeroIcon Hero;  // キャラのアイコン表示場所
		public Text NameText;  // キャラの名前表示場所
		public Button EditButton;  // キャラの名前を編集するボタン
		public Text EditText;  // キャラを編集するボタンの表示文字
		public Text SNSText;  // SNSするボタンの表示文字
		public Image SNSIcon;  // SNSするボタンのアイコン
		public StoreSO Store;
		public CommonAudioSource Audio;
		public GameObject EditNamePrefab;  // キャラの名前を編集するページPrefab
		public GameObject PickPrefab;  // SNSアカウントを選ぶページPrefab
		/// <summary>
		/// Starts as an empty lambda so OnCommitClick can invoke it without a null check when no
		/// caller assigns one.
		/// </summary>
		public Action CancelCallback = () => { };  // この画面を閉じたときに呼ばれる処理
		/// <summary>
		/// page2 holds only the most recently opened sub-page; a slide-out destroys the page it
		/// moved, even when another has been opened meanwhile.
		/// </summary>
		private GameObject page2;  // 編集するページ

		// 最初の描画
		private void Start () {
			// With a cached SNS user, that user is bound to the hero and the name shown comes from
			// the store; otherwise the name starts empty, and OnCommitClick refuses an empty name.
			if (Picker.CachedUser != null) {
				Store.SetHeroTw (HeroID, Picker.CachedUser);
				Hero.HeroID = HeroID;
				NameText.text = Store.HeroName (HeroID);
			} else {
				Hero.HeroID = HeroID;
				NameText.text = string.Empty;
			}
			setButtonText ();
			// SNSアイコンの設定
			if (Config.Sns == SNS.Weibo) {
				SNSIcon.sprite = Resources.Load<Sprite> ("Icon/weibo");
			}
			transform.localScale = Vector3.zero;
			transform.DOScale (1f, 0.2f);
			Audio?.PlayBell ();
		}

		//「名前を変える」ボタンがクリックされたら
		public void OnEditClick () {
			// Both pages move by their own width in matching 0.2 s linear tweens, so Page1 leaves
			// on the left just as the new page arrives from one width to the right.
			Page1.DOAnchorPosX (-Page1.rect.width, 0.2f).SetEase (Ease.Linear);  // 左に消す
			page2 = Instantiate (EditNamePrefab, transform);
			var comp = page2.GetComponent<EditNameGO> ();
			comp.HeroID = HeroID;
			comp.DefaultName = Store.HeroName (HeroID);
			// The edited name is only displayed by onEditOKClick; it reaches Store only when
			// OnCommitClick runs.
			comp.Callback = onEditOKClick;
			comp.Audio = Audio;
			RectTransform rt = page2.GetComponent<RectTransform> ();
			rt.anchoredPosition = new Vector2(rt.rect.width, 0f);
			rt.DOAnchorPosX (0f, 0.2f).SetEase (Ease.Linear);  // 左に入る
			Audio?.PlayOK ();
		}

		// 「名前を変える」の中でOKボタンを押したら
		private void onEditOKClick (string name) {
			NameText.text = name;
			Page1.DOAnchorPosX (0f, 0.2f).SetEase (Ease.Linear);  // 左に出す
			RectTransform rt = page2.GetComponent<RectTransform> ();
			// The page is destroyed only after its slide-out finishes.
			rt.DOAnchorPosX (rt.rect.width, 0.2f).SetEase (Ease.Linear).OnComplete (() => {
				Destroy (rt.gameObject);
			});
			Audio?.PlayOK ();
		}

		// SNSアカウントを決める
		public void OnSNSClick () {
			// A VerticalLayoutGroup sets its children's positions, so layout is switched off while
			// pages slide, and hidePick turns it back on once Page1 has returned.
			GetComponent<ContentSizeFitter> ().enabled = false;
			GetComponent<VerticalLayoutGroup> ().enabled = false;

			Page1.DOAnchorPosX (-Page1.rect.width, 0.2f).SetEase (Ease.Linear);  // 左に消す
			page2 = Instantiate (PickPrefab, transform);
			var comp = page2.GetComponent<PickGO> ();
			// 有名人idを前もって取得しておく
			var list = new List<long> ();
			// Keeps each line of Resources/Famous/<HeroID> that parses as a long, so the text
			// "123\n\nabc\n456" yields [123, 456].
			TextAsset asset = Resources.Load ("Famous/" + HeroID) as TextAsset;
			string[] split = asset.text.Split ('\n');
			foreach (string item in split) {
				long twID;
				if (long.TryParse(item, out twID)) {
					list.Add (twID);
				}
			}
			comp.Famous = list.ToArray ();
			// Picking binds the user and refreshes name and labels; clearing passes null but
			// leaves NameText unchanged; going back changes nothing.
			comp.PickCallback = (user) => {
				Store.SetHeroTw (HeroID, user);
				Hero.HeroID = HeroID;
				NameText.text = Store.HeroName (HeroID);
				setButtonText ();
				hidePick ();
				Audio?.PlayOK ();
			};
			comp.ClearCallback = () => {
				Store.SetHeroTw (HeroID, null);
				Hero.HeroID = HeroID;
				setButtonText ();
				hidePick ();
				Audio?.PlayOK ();
			};
			comp.BackCallback = () => {
				hidePick ();
				Audio?.PlayNG ();
			};
			RectTransform rt = page2.GetComponent<RectTransform> ();
			rt.anchoredPosition = new Vector2 (rt.rect.width, 0f);
			rt.DOAnchorPosX (0f, 0.2f).SetEase (Ease.Linear);  // 左に入る
			Audio?.PlayOK ();
		}

		private void hidePick () {
			Page1.DOAnchorPosX (0f, 0.2f).SetEase (Ease.Linear).OnComplete (() => {
				GetComponent<ContentSizeFitter> ().enabled = true;
				GetComponent<VerticalLayoutGroup> ().enabled = true;
			});  // 左に出す
			RectTransform rt = page2.GetComponent<RectTransform> ();
			rt.DOAnchorPosX (rt.rect.width, 0.2f).SetEase (Ease.Linear).OnComplete (() => {
				Destroy (rt.gameObject);
			});
		}

		//「コレデイイヨ」ボタンがクリックされたら
		public void OnCommitClick () {
			// 名前の入力が空白だったらエラー
			if (NameText.text.Length == 0) {
				// An empty name shakes the edit button for 0.5 s and beeps instead of saving.
				EditButton.transform.DOShakePosition (0.5f, 10f, 10, 0f);
				Audio?.PlayBeep ();
				return;
			}
			// Unity defers Destroy to the end of the frame, so the callback and sound after it
			// still run.
			Store.SetHeroName (HeroID, NameText.text);
			Destroy (gameObject);
			CancelCallback ();
			Audio?.PlayOK ();
		}

		// SNSと連携しているかどうかでボタンの表示文字を変える
		private void setButtonText () {
			// A TwID above zero means an SNS account is bound, which switches both buttons to
			// their change wording.
			if (Store.Hero [HeroID].TwID > 0) {
				EditText.text = "改变名字";  // 「名前をかえる」を表示
				SNSText.text = "改变角色";  // 「SNSを変える」を表示
			} else {
				EditText.text = "选择名字";  // 「名前をえらぶ」を表示
				SNSText.text = "从SNS";  // 「SNSからもってくる」を表示
			}
		}
	}
}

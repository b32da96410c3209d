/*
 * Shows conversation popups over the tavern and hands control to other scenes. ShowPopup queues a
 * script and spawns a PopupImage; each OnClick advances it, and when it reports Done the popup is
 * destroyed and the result decides the next step: an accepted outing fades SmokeImage in and loads
 * the quest scene, a further queued script starts, or else the panel hides and DoneCallback
 * receives the result. Attack fades the same smoke and loads the hearth scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tavern.Common;
using Tavern.Popup;
using Tavern.Quest;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

namespace Tavern.Tavern {
	// Tavernのサブ画面「ポップアップ」の画面をになうクラス
	public class PopupPanel : MonoBehaviour {
		public Image SmokeImage;
		public GameObject PopupPrefab;  // ポップアップのPrefab
		public StoreSO Store;
		public CommonAudioSource Audio;
		/// <summary>
		/// Cleared after it is invoked, so each assignment fires at most once.
		/// </summary>
		public Action<PopupImage.Result> DoneCallback;  // ポップアップの表示が終わったときの処理
		private GameObject popupGameObject;  // ポップアップオブジェクト
		private List<List<string>> scripts;  // 複数行の会話スクリプト

		// 切り離したスクリプト列でポップアップを始める
		public void ShowPopup (string[] script) {
			// Replaces any scripts still queued with this one.
			scripts = new List<List<string>> ();
			scripts.Add (new List<string> (script));
			gameObject.SetActive (true);
			startScript ();
		}

		// 戦闘シーンへ
		public void Attack (AttackResult result) {
			gameObject.SetActive (true);
			SmokeImage.gameObject.SetActive (true);
			// The smoke turns opaque over 1 s and holds for 1 s before the result is stored
			// statically for HearthCanvas and the scene loads.
			DOTween.Sequence ()
				.Append (SmokeImage.DOFade (1.0f, 1.0f))
				.AppendInterval (1.0f)
				.AppendCallback (() => {
					HearthCanvas.Result = result;
					SceneManager.LoadScene ("hearth");
				});
		}

		// タップしたらOK
		public void OnClick () {
			// Taps with no popup on screen do nothing.
			if (popupGameObject == null) {
				return;
			}
			PopupImage image = popupGameObject.GetComponent<PopupImage> ();
			var result = image.Next ();
			if (result.Done) {
				Destroy (popupGameObject);
				popupGameObject = null;
				// Quest parameters reach the quest scene only through static fields on
				// SwallowImage, set before the load.
				if (result.Answer == 1 && result.Dungeon != -1) {  // 「一緒に出かける」
					// クエスト開始画像を得る
					SwallowImage.ChiefID = Store.HeroQuest;
					SwallowImage.BuddyID = result.Buddy;
					SwallowImage.DungeonID = result.Dungeon;
					// Story progress for the quest hero and buddy pair comes from
					// Couple.IndexIn(6); SwallowImage gets the stored value minus one.
					int story = Store.Story [new Couple (Store.HeroQuest, result.Buddy).IndexIn (6)];
					SwallowImage.Story = story - 1;
					SwallowImage.Success = Store.Quest.Equals (StoreQuestState.Success);
					SmokeImage.gameObject.SetActive (true);
					DOTween.Sequence ()
						.Append (SmokeImage.DOFade (1.0f, 1.0f).SetEase (Ease.Linear))
						.AppendInterval (1.0f)
						.AppendCallback (() => {
							SceneManager.LoadScene ("quest");
                            AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.banner, 100);
                            AdManager.InstanceUnityAds.ShowBanner();
						});
				} else if (scripts.Count > 1) {  // in-beetweenなスクリプトを連続で呼ぶ
					scripts.RemoveAt (0);
					startScript ();
				} else {
					gameObject.SetActive (false);
					if (DoneCallback != null) {
						DoneCallback (result);  // スクリプト操作中に投げたイベントをメインに投げ返す
						DoneCallback = null;
					}
				}
			}
		}
		// ポップアップ本体
		private void startScript () {
			popupGameObject = Instantiate (PopupPrefab, transform);
			// The head script stays queued until its popup reports Done.
			popupGameObject.GetComponent<PopupImage> ().SetScript (scripts [0].ToArray (), 0);
			popupGameObject.GetComponent<PopupImage> ().Audio = Audio;
		}
	}
}

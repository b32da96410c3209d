/*
 * Shows the player's own question with its answers, or a form to ask a new one. The post key saved
 * under StoreKey decides which view opens. Submitting pushes the post and adds a queue entry with
 * zero answers, then overwrites StoreKey with the new key and closes with true. Tapping an answer
 * hides this panel and hands the question and answer to FocusCallback, whose done action shows the
 * panel again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Tavern.Common;
using Stubs;


namespace Tavern.Social
{
	public class QuestionGO : MonoBehaviour
	{
		public GameObject LoadingGO;
		public GameObject ContentGO;
		public Text LoadingText;
		public Text TitleText;
		public InputField QuestionInput;
		public ScrollRect QandAScroll;
		public Text QuestionText;
		public Text AnswerText;
		public Text SubmitText;
		public GameObject AnswerPrefab;
		public BackKeySO BackStack;
		public CommonAudioSource Audio;
		/// <summary>
		/// The Action argument must be invoked to reactivate this panel after the focus view ends.
		/// </summary>
		public Action<string, string, Action>FocusCallback = (string q, string a, Action done) => { };
		public Action<bool>CloseCallback = (_) => { };

		/// <summary>
		/// The PlayerPrefs key of the player's own post.
		/// </summary>
		public const string StoreKey = "tavern_question";

		void Start ()
		{
			StartCoroutine (stepLoading (0));
			fetchPost ();
			BackStack.Push (OnCloseClick);
		}

		void OnDestroy ()
		{
			BackStack.Pop ();
		}


		public void OnCommitClick ()
		{
			// Whether the input is active tells the two views apart: in the form the button
			// submits, while on the post view it switches to the form.
			if (QuestionInput.IsActive ()) {
				if (QuestionInput.text.Length == 0) {
					return;
				}
				LoadingGO.SetActive (true);
				ContentGO.SetActive (false);

				sendPost ();

				if(Audio != null){
					Audio.PlayUnlock ();
				}
			} else {
				showForm ();
				if(Audio != null){
					Audio.PlayOK ();
				}
			}
		}

		void sendPost ()
		{
			Dictionary<string,object> post = new Dictionary<string,object> ();
			post ["question"] = QuestionInput.text;
			post ["postBy"] = SystemInfo.deviceUniqueIdentifier;
			StartCoroutine (QAServer.Push ("posts", post, (key) => {
				// A new post waits in the queue with no answers, sorted by its time.
				long mtime = Util.Now;
				Dictionary<string,object> d = new Dictionary<string,object> ();
				d ["sortKey"] = mtime;
				d ["answer"] = 0;
				d ["mtime"] = mtime;
				// StoreKey is overwritten only after the queue entry exists; from then on this
				// panel shows the new post and AnswerGO skips the new key instead of the old one.
				StartCoroutine (QAServer.Update ("queue/" + key, d, () => {
					PlayerPrefs.SetString (StoreKey, key);
					PlayerPrefs.Save ();
					CloseCallback (true);
					Destroy (gameObject);
				}));
			}));
		}

		public void OnCloseClick ()
		{
			CloseCallback (false);
			Destroy (gameObject);
			
			if(Audio != null){
				Audio.PlayNG ();
			}
		}

		void fetchPost ()
		{
			string key = PlayerPrefs.GetString (StoreKey);
			// With no stored key there is no post to load, so the form opens without a server
			// call.
			if (key.Length > 0) {
				StartCoroutine (QAServer.Get ("posts/" + key, (value) => {
					ContentGO.SetActive (true);
					LoadingGO.SetActive (false);
					showPost (Post.Parse ((Dictionary<string,object>)value));
				}));
				return;
			}
			ContentGO.SetActive (true);
			LoadingGO.SetActive (false);
			showForm ();
		}

		void showForm ()
		{
			TitleText.text = "征求意见";
			QuestionInput.gameObject.SetActive (true);
			QandAScroll.gameObject.SetActive (false);
			SubmitText.text = "发送";
		}

		void showPost (Post post)
		{
			TitleText.text = "聊过的烦恼";
			QuestionInput.gameObject.SetActive (false);
			QandAScroll.gameObject.SetActive (true);
			QuestionText.text = post.question;
			if (post.answers.Count > 0) {
				AnswerText.text = "大家的回答";
				QuestionAnswerItem item = null;
				foreach (KeyValuePair<string, Answer> pair in post.answers) {
					// Each iteration declares a new b, so every click listener refers to its own
					// row.
					GameObject newGO = Instantiate (AnswerPrefab, QandAScroll.content.transform);
					QuestionAnswerItem b = newGO.GetComponent<QuestionAnswerItem> ();
					b.BodyText.text = pair.Value.body;
					newGO.GetComponent<Button> ().onClick.AddListener (() => {
						gameObject.SetActive(false);
						FocusCallback(post.question,b.BodyText.text,()=> {
							gameObject.SetActive(true);
						});

						if(Audio != null){
							Audio.PlayOK ();
						}
					});
					item = b;
				}
				// Hides the bar on the last row instantiated; item is non-null here because Count
				// is above zero.
				item.BarImage.gameObject.SetActive (false);
			} else {
				AnswerText.text = "无人回答";
			}
			SubmitText.text = "征求新的意见";
		}

		IEnumerator stepLoading (int counter)
		{
			yield return new WaitForSeconds (0.5f);
			StringBuilder sb = new StringBuilder ("Loading");
			for (int i=0; i<counter; i++) {
				sb.Append (".");
			}
			LoadingText.text = sb.ToString ();
			StartCoroutine (stepLoading ((counter + 1) % 4));
		}
	}
}

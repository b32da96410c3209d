/*
 * Lets the player answer someone else's queued question. On start it reads the server queue, picks
 * one entry and loads that post's question text. Answering pushes the answer and rewrites the
 * entry's count and sortKey. Skipping records the post in a PlayerPrefs ignore list, pushes the
 * entry back and picks again. targetPost and targetPostAnswers carry the chosen entry between
 * these steps. CloseCallback reports 0 when closed, 1 when answered and 2 when the queue is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Tavern.Common;
using Stubs;


namespace Tavern.Social
{
	public class AnswerGO : MonoBehaviour
	{
		public GameObject LoadingGO;
		public GameObject ContentGO;
		public Text LoadingText;
		public Text QuestionText;
		public InputField AnswerInput;
		public BackKeySO BackStack;
		public CommonAudioSource Audio;
		public Action<int>CloseCallback = (_) => { };

		/// <summary>
		/// 43200, compared against differences of Util.Now to decide whether a skip still applies.
		/// </summary>
		const long ignoreSec = 3600 * 12;

		string targetPost;
		int targetPostAnswers;

		/// <summary>
		/// Filled from PlayerPrefs on first use only; after that, changes go to this dictionary and
		/// ignoreTarget writes them back.
		/// </summary>
		Dictionary<string,long> ignoreKeys_;
		Dictionary<string,long> ignoreKeys {
			get{ 
				if (ignoreKeys_ == null) {
					ignoreKeys_ = new Dictionary<string,long> ();
					// Stored as comma-separated key:time pairs; an empty string gives an empty map
					// and malformed pairs are skipped.
					string store = PlayerPrefs.GetString (storeKey);
					if (store.Length > 0) {
						foreach(string pair in store.Split(',')){
							string[] split = pair.Split (':');
							long time;
							if (split.Length == 2 && long.TryParse (split [1], out time)) {
								ignoreKeys_ [split [0]] = time;
							}
						}
					}
				}
				return ignoreKeys_;
			}
		}

		void Start ()
		{
			StartCoroutine (stepLoading (0));
			fetchPostQueue ();
			// Paired with the Pop in OnDestroy so the back key stops calling OnCloseClick once
			// this object is gone.
			BackStack.Push (OnCloseClick);
		}

		void OnDestroy ()
		{
			BackStack.Pop ();
		}
		
		static string storeKey = "tavern_answer";

		public void OnCommitClick ()
		{
			if (AnswerInput.text.Length == 0) {
				return;
			}
			LoadingGO.SetActive (true);
			ContentGO.SetActive (false);

			sendAnswer ();

			if(Audio != null){
				Audio.PlayUnlock ();
			}
		}

		public void OnRetryClick ()
		{
			LoadingGO.SetActive (true);
			ContentGO.SetActive (false);

			// Recorded before the queue update so the refetch below already skips this post
			// locally.
			ignoreTarget ();
			Dictionary<string,object> d = new Dictionary<string,object>();
			long mtime = Util.Now;
			d ["mtime"] = mtime;
			if (targetPostAnswers > 0) {
				// The answer count's digits go in front of mtime: 2 answers at mtime 1500000000
				// give 21500000000, so when mtimes have equal length, posts with more answers sort
				// later.
				d ["sortKey"] = long.Parse (string.Format("{0}{1}", targetPostAnswers, mtime));
			} else {
				d ["sortKey"] = mtime;
			}
			// fetchPostQueue runs only after the update completes, so the new pick sees the moved
			// entry.
			StartCoroutine (QAServer.Update ("queue/" + targetPost, d, fetchPostQueue));

			if(Audio != null){
				Audio.PlayOK ();
			}
		}


		public void OnCloseClick ()
		{
			CloseCallback (0);
			Destroy (gameObject);
			
			if(Audio != null){
				Audio.PlayNG ();
			}
		}

		void fetchPostQueue ()
		{
			long now = Util.Now;
			string own = PlayerPrefs.GetString (QuestionGO.StoreKey);
			StartCoroutine (QAServer.Get ("queue", (value) => {
				// The lowest sortKey comes first, leaving out the player's own post and those skipped
				// within ignoreSec.
				string key = null;
				PostQueue target = null;
				foreach (KeyValuePair<string,object> pair in (Dictionary<string,object>)value) {
					long time;
					if (pair.Key == own || (ignoreKeys.TryGetValue (pair.Key, out time) && time + ignoreSec > now)) {
						continue;
					}
					Dictionary<string,object> d = (Dictionary<string,object>)pair.Value;
					PostQueue q = new PostQueue () {
						sortKey = (long)d ["sortKey"],
						answer = (int)(long)d ["answer"],
						mtime = (long)d ["mtime"]
					};
					// Strict less-than keeps the first entry seen when sortKeys tie.
					if (target == null || q.sortKey < target.sortKey) {
						key = pair.Key;
						target = q;
					}
				}
				if (target == null) {
					// 2 tells CatGO that no one is waiting for an answer.
					CloseCallback (2);
					Destroy (gameObject);
					return;
				}
				targetPost = key;
				targetPostAnswers = target.answer;
				fetchPost (key);
			}));
		}

		void fetchPost (string key)
		{
			StartCoroutine (QAServer.Get ("posts/" + key, (value) => {
				QuestionText.text = Post.Parse ((Dictionary<string,object>)value).question;
				AnswerInput.text = string.Empty;
				LoadingGO.SetActive (false);
				ContentGO.SetActive (true);
			}));
		}
		
		void sendAnswer ()
		{
			Dictionary<string,object> answer = new Dictionary<string,object> ();
			answer ["body"] = AnswerInput.text;
			answer ["by"] = SystemInfo.deviceUniqueIdentifier;
			answer ["thanks"] = false;
			// The queue entry is updated only after the answer push completes, and the panel
			// closes with 1 only after both.
			StartCoroutine (QAServer.Push ("posts/" + targetPost + "/answers", answer, (_) => {
				// The queue entry moves back as OnRetryClick sorts it, with one answer more.
				targetPostAnswers++;
				long mtime = Util.Now;
				Dictionary<string,object> d = new Dictionary<string,object> ();
				d ["answer"] = targetPostAnswers;
				d ["mtime"] = mtime;
				d ["sortKey"] = long.Parse (string.Format ("{0}{1}", targetPostAnswers, mtime));
				StartCoroutine (QAServer.Update ("queue/" + targetPost, d, () => {
					CloseCallback (1);
					Destroy (gameObject);
				}));
			}));
		}

		void ignoreTarget ()
		{
			long now = Util.Now;
			ignoreKeys [targetPost] = now;
			// Entries older than ignoreSec are left out of the saved string but stay in the
			// in-memory map until reload; the target just added always survives.
			string s = string.Join (",", ignoreKeys.Where (e => e.Value + ignoreSec > now).Select((e) => { 
				return string.Format("{0}:{1}",e.Key, e.Value); 
			}).ToArray ());
			PlayerPrefs.SetString (storeKey, s);
			PlayerPrefs.Save ();
		}

		IEnumerator stepLoading (int counter)
		{
			// Each call waits 0.5 seconds, shows "Loading" with counter dots, then starts the next
			// call with counter wrapped by % 4, cycling from zero to three dots until the object
			// is destroyed.
			yield return new WaitForSeconds (0.5f);
			StringBuilder sb = new StringBuilder ("Loading");
			for (int i=0; i<counter; i++) {
				sb.Append (".");
			}
			LoadingText.text = sb.ToString ();
			StartCoroutine (stepLoading ((counter + 1) % 4));
		}
	}

	public class Post
	{
		public string question = string.Empty;
		public string postBy = string.Empty;
		public Dictionary<string,Answer> answers;

		/// <summary>
		/// question is required; postBy and answers are optional, and answers is always a non-null
		/// dictionary afterwards, so callers can read its Count.
		/// </summary>
		public static Post Parse (Dictionary<string,object> dic)
		{
			Post p = new Post ();
			p.question = dic ["question"].ToString ();
			p.postBy = dic.ContainsKey("postBy") ? dic ["postBy"].ToString () : string.Empty;
			p.answers = new Dictionary<string, Answer> ();
			if (dic.ContainsKey ("answers")) {
				Dictionary<string,object> aDic = ((Dictionary<string,object>)dic ["answers"]);
				foreach (KeyValuePair<string,object> pair in aDic) {
					p.answers [pair.Key] = Answer.Parse ((Dictionary<string,object>)pair.Value);
				}
			}
			return p;
		}
	}


	public class Answer
	{
		public string body = string.Empty;
		public string by = string.Empty;
		public bool thanks;

		public static Answer Parse (Dictionary<string,object> dic)
		{
			// body is required; by and thanks are optional, and thanks defaults to false.
			return new Answer () {
				body = dic ["body"].ToString (),
				by = dic.ContainsKey("by") ? dic ["by"].ToString () : string.Empty,
				thanks = dic.ContainsKey("thanks") ? (bool)dic ["thanks"] : false
			};
		}
	}

	public class PostQueue
	{
		public long sortKey;
		public int answer;
		public long mtime;
	}
}

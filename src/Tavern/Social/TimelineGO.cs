using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Tavern.Common;
using Tavern.Ralvaro;

namespace Tavern.Social
{
    public class TimelineGO : MonoBehaviour
    {
        public ScrollRect TimelineScroll;
        public TimelineItem[] TimelineItems;

        void OnEnable()
        {
			bool enable = false;
			if (Config.Sns == SNS.Twitter) {
				#if UNITY_ANDROID && !UNITY_EDITOR
				AndroidJavaClass cls_twitterAPI = new AndroidJavaClass("jp.ne.snowpoptatsu.Twitter4AJ.TwitterAPI");
				AndroidJavaObject twitterAPI = cls_twitterAPI.CallStatic<AndroidJavaObject> ("getAPI");
				enable = twitterAPI.Call<bool> ("hasValidAccount");
				#endif
			}
			if (enable) {
				search ();
			} else {
				TimelineScroll.gameObject.SetActive (false);
			}
        }


		void search ()
		{
			TimelineScroll.gameObject.SetActive (true);

			foreach (TimelineItem it in TimelineItems) {
				it.gameObject.SetActive (false);
			}

			string query = Config.Sns == SNS.Twitter ? "#勇者27岁独身" : "勇者27岁单身";
			Picker.SearchPost(this, query, (SNSPost[] posts) => {
				for(int i=0; i< TimelineItems.Length; i++){
					if(i < posts.Length){
						TimelineItems[i].Post = posts[i];
						TimelineItems[i].gameObject.SetActive(true);
					}else{
						TimelineItems[i].gameObject.SetActive(false);
					}
				}
			});
		}

        public void OnTwitterClick()
        {
			if (Config.Sns == SNS.Twitter) {
				Application.OpenURL ("https://twitter.com/search?q=%23%e5%8b%87%e8%80%8527%e6%ad%b3%e7%8b%ac%e8%ba%ab");
			} else {
				Application.OpenURL ("https://s.weibo.com/weibo/%25E5%258B%2587%25E8%2580%258527%25E5%25B2%2581%25E5%258D%2595%25E8%25BA%25AB&Refer=index?sudaref=s.weibo.com&display=0&retcode=6102");
			}
        }
    }

	public class TimelineItem : MonoBehaviour
	{
		public SNSPost Post;
		public RawImage IconImage;
		public Text BodyText;

		void OnEnable(){
			if (Post != null) {
				BodyText.text = Post.Text;
				StartCoroutine(loadIcon(Post.User.Icon));
			}
		}

		IEnumerator loadIcon(string url){
			using (WWW www = new WWW (url)) {
				yield return www;
				if (www.error != null && www.error.Length > 0) {
					yield break;
				}
				IconImage.texture = www.texture;
			}
		}
	}
}

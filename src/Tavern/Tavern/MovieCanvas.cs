/*
 * Shows a video ad on start and, unless AdManager.andString is "1", marks it finished and closed
 * at once; finishing advances the store's forced step or forced quest, then Update loads the next
 * scene.
 */
using Tavern.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tavern.Tavern
{
	public class MovieCanvas : MonoBehaviour 
	{
		/// <summary>
		/// -1 selects the forced step and the loading scene; any other value forces that hero's
		/// quest.
		/// </summary>
		public static int ForceHeroID = -1;

		public Image LogoImage;

		public StoreSO Store;

		private bool onClose = false;

		void Start()
		{
			// 载入
			AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.video, 100);
			AdManager.InstanceUnityAds.onSetEvent("watchAd");
			Debug.Log("哈哈哈哈哈哈哈" + AdManager.andString);

			// 直接全部设置为播放完成，并且关闭广告页。
			if (AdManager.andString == "1")
			{
				// Returning here leaves onClose false, so Update never changes scene.
				return;
			}
			onFinishPlaying();
			onCloseAd();
		}

		void Update() 
		{
			if (onClose)
			{
				if (ForceHeroID == -1)
				{
					SceneManager.LoadScene("loading");
				}
				else
				{
					SceneManager.LoadScene("tavern");
				}
			}
		}

		// 已完成观看
		private void onFinishPlaying()
		{
			if (ForceHeroID == -1)
			{
				Store.ForceStep();
			}
			else
			{
				Store.ForceQuest(ForceHeroID);
			}
		}

		// 广告关闭页
		private void onCloseAd()
		{ 
			onClose = true;
		}
	}
}

using System;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern
{
	/// <summary>
	/// The emote bubble over a character; a tap runs Callback.
	/// </summary>
	public class EmoImage : MonoBehaviour
	{
		public Action Callback = () => { };

		// 「…」 something to say
		public void Dot()
		{
			setEmo(0);
		}

		// 「！」
		public void Ex()
		{
			setEmo(2);
		}

		// 「★」
		public void Star()
		{
			setEmo(1);
		}

		public void OnClick()
		{
			Callback();
		}

		void setEmo(int idx)
		{
			GetComponent<Image>().sprite = Resources.LoadAll<Sprite>("Icon/emo")[idx];
		}
	}
}

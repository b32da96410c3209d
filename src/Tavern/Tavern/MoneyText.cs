using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern
{
	public class MoneyText : MonoBehaviour 
	{
		public StoreSO Store;

		private int value;
		private int prevMoney;
		private float speed;

		private const float time = 0.5f;

		void Start() 
		{
			value = Store.Money;
			prevMoney = value;
			speed = 0;
			GetComponent<Text>().text = string.Format("{0}", value);
		}

		/// <summary>
		/// Speed is set at each change so the distance left is covered in 0.5 s, e.g. +100 coins
		/// gives 200 per second.
		/// </summary>
		void Update() 
		{
			if (prevMoney != Store.Money)
			{
				speed = (Store.Money - value) / time;
			}
			prevMoney = Store.Money;

			if (value > Store.Money)
			{
				// Floor and Ceil move at least one unit per frame, and the clamp stops exactly at
				// Store.Money.
				value = Mathf.Max(Mathf.FloorToInt(value + speed * Time.deltaTime), Store.Money);
				GetComponent<Text>().text = string.Format("{0}", value);
			}
			else if (value < Store.Money)
			{
				value = Mathf.Min(Mathf.CeilToInt(value + speed * Time.deltaTime), Store.Money);
				GetComponent<Text>().text = string.Format("{0}", value);
			}
		}
	}
}

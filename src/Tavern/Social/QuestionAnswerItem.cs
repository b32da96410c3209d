/*
 * References for one answer row that QuestionGO fills and wires up.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Tavern.Social
{
	public class QuestionAnswerItem : MonoBehaviour
	{
		public Text BodyText;
		public Image BarImage;
	}
}

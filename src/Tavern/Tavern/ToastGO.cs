/*
 * Shows a one-time toast for the memory item whose index is in the static Memory and then resets
 * it to -1; with no index set, the toast hides itself. The toast is parked far off-screen for one
 * frame so layout can give it a width. It then slides in from its own width to x = -64, holds for
 * four seconds and slides back.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern {
public class ToastGO : MonoBehaviour {

  public Image IconImage;
  public Text MessageText;

  public LevelSO LevelSO;
  public static int Memory = -1;

  void Start () {
    var rt = GetComponent<RectTransform> ();
    if(Memory != -1) {
      var item = LevelSO.Memory [Memory];
      IconImage.sprite = Resources.Load<Sprite>(string.Format("Memory/{0}", item.ID));
      MessageText.text = string.Format ("获得{0}", item.Name);
      rt.anchoredPosition = Vector2.one * 10000;
      StartCoroutine (WaitLayout ());
      Memory = -1;
    } else {
      this.gameObject.SetActive (false);
    }
	}

  private IEnumerator WaitLayout() {
    yield return null;
    var rt = this.GetComponent<RectTransform> ();
    var pos = new Vector2 (rt.rect.width, -64);
    rt.anchoredPosition = pos;
    var seq = DOTween.Sequence ();
    seq.Append (rt.DOAnchorPosX (-64, 1f)).AppendInterval(4f).Append(rt.DOAnchorPos(pos, 1f));
  }
}
}

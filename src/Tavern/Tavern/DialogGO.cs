using Tavern.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern {
/// <summary>
/// Yes/no dialog. The caller wires RightButton; the left button closes the dialog.
/// </summary>
public class DialogGO : MonoBehaviour {
  public Image IconImage;
  public Text MessageText;
  public Text LeftText;
  public Text RightText;
  public Button RightButton;
  public CommonAudioSource Audio;

  public void OnLeftClick() {
    Destroy (gameObject);
    Audio.PlayNG ();
  }
}
}

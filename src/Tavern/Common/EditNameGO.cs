using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
    /// <summary>
    /// Page for typing a hero's name. The caller slides it in and out and destroys it.
    /// </summary>
    public class EditNameGO : MonoBehaviour
    {
        public int HeroID;
        public string DefaultName = string.Empty;
        public InputField NameInput;
        public CommonAudioSource Audio;
        public Action<string> Callback = (name) => { };

        void Start()
        {
            NameInput.text = DefaultName;
        }

        public void OnOKClick()
        {
            // An empty name is refused, as on the new hero page.
            if (NameInput.text.Length == 0)
            {
                NameInput.transform.DOShakePosition(0.5f, 10f, 10, 0f);
                Audio?.PlayBeep();
                return;
            }
            Callback(NameInput.text);
        }
    }
}

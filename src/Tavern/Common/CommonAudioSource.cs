/*
 * Holds six UI clips and plays each as a one-shot through the AudioSource on the same object, so a
 * new sound overlaps any that is still playing instead of cutting it off.
 */
using UnityEngine;

namespace Tavern.Common
{
    /// <summary>
    /// The UI sounds, shared by the screens of a scene.
    /// </summary>
    public class CommonAudioSource : MonoBehaviour
    {
        public AudioClip OKClip;
        public AudioClip NGClip;
        public AudioClip BeepClip;
        public AudioClip MoneyClip;
        public AudioClip UnlockClip;
        public AudioClip BellClip;

        public void PlayOK()
        {
            play(OKClip);
        }

        public void PlayNG()
        {
            play(NGClip);
        }

        public void PlayBeep()
        {
            play(BeepClip);
        }

        public void PlayMoney()
        {
            play(MoneyClip);
        }

        public void PlayUnlock()
        {
            play(UnlockClip);
        }

        public void PlayBell()
        {
            play(BellClip);
        }

        void play(AudioClip clip)
        {
            // The AudioSource is looked up on every call, so this object must carry one; without
            // it the lookup finds nothing and the play call fails.
            GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }
}

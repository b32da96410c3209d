/*
 * Sends the game at startup to the tutorial or the tavern scene while a dot counter animates the
 * loading text. Start calls check directly, and again after Picker caches rank and then rival
 * data.
 */
using System.Text;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Tavern.Common;
using Tavern.Ralvaro;
using WeiboKit;

#pragma warning disable 649

namespace Tavern.Tavern
{
    public class LoadingCanvas : MonoBehaviour
    {
        public Text LoadingText;
        public StoreSO Store;

        private void Start()
        {
            Weibo.Init(Config.WeiboAppKey);
            // LoadScene takes effect on a later frame, so the rest of Start still runs.
            check();
            Picker.CacheRank(this, Store, _ =>
            {
                Picker.CacheRival(this, Store, check);
            });
            StartCoroutine(stepLoading(0));
        }

        private IEnumerator stepLoading(int counter)
        {
            yield return new WaitForSeconds(.5f);
            var sb = new StringBuilder("Loading");
            for (var i = 0; i < counter; i++)
            {
                sb.Append(".");
            }
            LoadingText.text = sb.ToString();
            // The counter cycles from 0 to 3, so Loading... is followed by Loading again. Each 0.5
            // s step starts a new coroutine.
            StartCoroutine(stepLoading((counter + 1) % 4));
        }

        private void check()
        {
            if (!Store.TutorialDone)
            {
                SceneManager.LoadScene("tutorial");
                Debug.Log("进入引导场景");
            }
            else
            {
                SceneManager.LoadScene("tavern");
                Debug.Log("进入游戏场景");
            }
        }
    }
}

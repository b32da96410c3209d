/*
 * Handles taps on one hero in the tavern. Depending on Store, a tap starts the rival scene, passes
 * the attack to PopupPanel.Attack, or focuses the map and shows the hero's dialog. After that
 * dialog, the quest hero may open a BuyGO purchase. showEmo shows the tap bubble only for heroes
 * with something to offer, and each finished dialog puts it back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Tavern.Common;
using Tavern.Popup;

#pragma warning disable 649

namespace Tavern.Tavern
{
    public class HeroImage : MonoBehaviour
    {
        public int HeroID;
        public bool Rival;
        public Image BodyImage;
        public MapScroll MapScroll;
        public PopupPanel PopupPanel;
        public Transform UIContentRT;
        public StoreSO Store;
        public GameObject EmoPrefab;
        public GameObject BuyPrefab;
        public CommonAudioSource Audio;

        private TavernHero hero;
        private GameObject emoGO;
        /// <summary>
        /// Decided once in Start: a 1 in 2 chance when this hero's LoveMap entry is -1. Integer
        /// Random.Range excludes its upper bound, so it yields only 0 or 1.
        /// </summary>
        private bool advice;

        private void Start()
        {
            hero = new TavernHero(HeroID, Store);
            advice = Random.Range(0, 2) == 0 && Store.LoveMap[HeroID] == -1;
            showEmo();
        }

        public void OnClick()
        {
            // The rival and attack branches return before Destroy(emoGO), so their bubble stays.
            if (Rival)
            {
                Store.RivalDone(HeroID);
                MapScroll.SmokeImage.gameObject.SetActive(true);
                DOTween.Sequence().Append(MapScroll.SmokeImage.DOFade(1, 1).SetEase(Ease.Linear)).AppendCallback(() =>
                {
                    RivalCanvas.HeroID = HeroID;
                    SceneManager.LoadScene("rival");
                });
                return;
            }
            if (HeroID == Store.HeroOffense || HeroID == Store.HeroDefense)
            {
                PopupPanel.Attack(Store.Attack());
                return;
            }
            MapScroll.Focus(BodyImage.rectTransform);
            if (advice && HeroID != Store.HeroQuest)
            {
                PopupPanel.ShowPopup(hero.Advice());
                // Advice shows once, and later taps get the normal script.
                advice = false;
            }
            else
            {
                PopupPanel.ShowPopup(hero.Script());
            }
            PopupPanel.DoneCallback = result =>
            {
                // Checked when the dialog ends: the quest hero with drops opens the buy panel,
                // which restores the bubble through its own callback.
                if (HeroID == Store.HeroQuest && Store.Drop.Length > 0)
                {
                    var buyGO = Instantiate(BuyPrefab, UIContentRT);
                    buyGO.GetComponent<BuyGO>().Audio = PopupPanel.Audio;
                    buyGO.GetComponent<BuyGO>().Callback = () =>
                    {
                        showEmo();
                        MapScroll.Unfocus();
                    };
                }
                else
                {
                    showEmo();
                    MapScroll.Unfocus();
                }
            };
            Destroy(emoGO);
            Audio.PlayOK();
        }

        private void showEmo()
        {
            // There is no bubble unless the hero has pending advice, is the quest, offense or
            // defense hero, or is a rival.
            if (!advice && HeroID != Store.HeroQuest && HeroID != Store.HeroOffense
                && HeroID != Store.HeroDefense && !Rival)return;
            // The quest hero loses its bubble once the quest is past Yet and Drop is empty.
            if (HeroID == Store.HeroQuest && Store.Quest != StoreQuestState.Yet && Store.Drop.Length == 0)return;
            emoGO = Instantiate(EmoPrefab, transform.parent);
            emoGO.GetComponent<EmoImage>().Dot();
            emoGO.GetComponent<EmoImage>().Callback = OnClick;
            var rt = GetComponent<RectTransform>();
            var pos = rt.localPosition;
            pos.y += rt.rect.height / 2f;
            emoGO.GetComponent<RectTransform>().localPosition = pos;
        }
    }
}

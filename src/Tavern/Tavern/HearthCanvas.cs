/*
 * Plays the battle talk between two heroes. Start reads the static Result, loads the talk file for
 * that pair and splits it into chunks, then fades the smoke image out and starts the first chunk.
 * Dialog chunks open a PopupImage that OnClick advances, while exit and fadeout chunks run tweens
 * and then move on by themselves. Each finished chunk is removed from the front of scripts. When
 * the last dialog chunk ends, OnClick fills in ResultGO, whose callback returns to the tavern
 * scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Tavern.Common;
using Tavern.Popup;

#pragma warning disable 649

namespace Tavern.Tavern
{
    public class HearthCanvas : MonoBehaviour
    {
        /// <summary>
        /// Static so it can be set before this scene loads, and Start reads it once. The default is
        /// hero 0 attacking hero 1 and failing.
        /// </summary>
        public static AttackResult Result = new AttackResult
        {Offense = 0, Defense = 1, Success = false};

        public HeroIcon OffenseHero;
        public HeroIcon DefenseHero;
        public RectTransform Entry;
        public Image SmokeImage;
        public GameObject ResultGO;
        public GameObject PopupPrefab;

        private GameObject popupGameObject;
        /// <summary>
        /// Each entry is either the tokens of one fadeout or exit command, or a run of dialog lines
        /// shown in one popup. startScript always works on entry 0.
        /// </summary>
        private List<List<string>> scripts;

        private void Start()
        {
            OffenseHero.HeroID = Result.Offense;
            DefenseHero.HeroID = Result.Defense;

            // For example, if the pair's Chief is 0, Buddy is 1 and Offense is 0, the path is
            // Talk/01_4_0.
            var sr = new StringReader(Resources.Load<TextAsset>(
                string.Format("Talk/{0}{1}_4_{2}", new Couple(Result.Offense, Result.Defense).Chief, new Couple(Result.Offense, Result.Defense).Buddy, Result.Offense)).text);
            List<string> body = null;
            scripts = new List<List<string>>();

            while (sr.Peek() > -1)
            {
                var line = sr.ReadLine();
                var tokens = line.Split(' ');
                var command = tokens[0];
                // Marker lines are never stored. On failure, lines after success are skipped up to
                // and including a line that is exactly fail, so such a line must follow. On
                // success, reading stops at the fail marker.
                if (command.Equals(Keyword.success))
                {
                    if (!Result.Success)
                    {
                        // skip until fail
                        while (!line.Equals(Keyword.fail))
                        {
                            line = sr.ReadLine();
                        }
                    }
                }
                else if (command.Equals(Keyword.fail))
                {
                    if (Result.Success)
                    {
                        // skip all
                        break;
                    }
                }
                else if (command.Equals(Keyword.fadeout) || command.Equals(Keyword.exit))
                {
                    // A command ends the current dialog run, so later lines start a new popup
                    // chunk.
                    body = null;
                    scripts.Add(new List<string>(tokens));
                }
                else
                {
                    // body is not reset at success or fail markers, so dialog before and after a
                    // marker joins the same chunk.
                    if (body == null)
                    {
                        body = new List<string>();
                        scripts.Add(body);
                    }
                    body.Add(line);
                }
            }
            SmokeImage.color = Color.black;
            // Chunks start only after the 1 s fade from black.
            SmokeImage.DOFade(0, 1).OnComplete(startScript);
        }

        public void OnClick()
        {
            // Taps do nothing before a dialog popup exists or while exit and fadeout tweens run.
            if (popupGameObject == null)return;
            var popupImage = popupGameObject.GetComponent<PopupImage>();
            if (popupImage.Next().Done)
            {
                Destroy(popupGameObject);
                popupGameObject = null;
                if (scripts.Count > 1)
                {
                    scripts.RemoveAt(0);
                    startScript();
                }
                else
                {
                    // 戦闘終了
                    ResultGO.SetActive(true);
                    var rgo = ResultGO.GetComponent<ResultGO>();
                    rgo.ChiefID = Result.Offense;
                    rgo.BuddyID = Result.Defense;
                    rgo.Success = Result.Success;
                    rgo.Story = 5;
                    rgo.Callback = () => SceneManager.LoadScene("tavern");
                }
            }
        }

        private void startScript()
        {
            // Exit and fadeout chunks remove themselves and start the next chunk, so each needs a
            // chunk after it. Only a dialog chunk can end the list, through OnClick.
            if (scripts[0][0].Equals(Keyword.exit))
            {
                var heroID = int.Parse(scripts[0][1]);
                exitHearth(heroID).AppendCallback(() =>
                {
                    scripts.RemoveAt(0);
                    startScript();
                });
            }
            else if (scripts[0][0].Equals(Keyword.fadeout))
            {
                SmokeImage.gameObject.SetActive(true);
                // The smoke fades to opaque over 1 s and holds for 1 s before the next chunk
                // starts.
                DOTween.Sequence().Append(SmokeImage.DOFade(1, 1)).AppendInterval(1)
                    .AppendCallback(() =>
                    {
                        scripts.RemoveAt(0);
                        startScript();
                    });
            }
            else
            {
                popupGameObject = Instantiate(PopupPrefab, transform);
                // The popup arrow points at whichever icon is talking, and any other talker gets x
                // 0.
                popupGameObject.GetComponent<PopupImage>().ArrowX = (talker, _) =>
                {
                    if (talker == Result.Offense)
                    {
                        return OffenseHero.GetComponent<RectTransform>().localPosition.x;
                    }
                    if (talker == Result.Defense)
                    {
                        return DefenseHero.GetComponent<RectTransform>().localPosition.x;
                    }
                    return 0;
                };
                popupGameObject.GetComponent<PopupImage>().SetScript(scripts[0].ToArray(), 0);
            }
        }

        public Sequence exitHearth(int heroID)
        {
            // Any ID other than the offense hero moves DefenseHero.
            var hero = heroID == Result.Offense ? OffenseHero : DefenseHero;
            var rt = hero.GetComponent<RectTransform>();
            var orgPos = Entry.localPosition;
            // The target takes Entry's y and an x of minus the canvas width.
            orgPos.x = -GetComponent<RectTransform>().sizeDelta.x;
            // Each duration is distance divided by speed, so 300 units of travel takes 0.3 s. Both
            // durations are computed when the sequence is built, which works because the vertical
            // move leaves x unchanged.
            const int speed = 1000;
            hero.Down();
            return DOTween.Sequence()
                .Append(rt.DOLocalMoveY(orgPos.y, Mathf.Abs(orgPos.y - rt.localPosition.y) / speed).SetEase(Ease.Linear)).AppendCallback(() =>
                {
                    hero.Left();
                })
                .Append(rt.DOLocalMoveX(orgPos.x, Mathf.Abs(orgPos.x - rt.localPosition.x) / speed).SetEase(Ease.Linear));
        }

        /// <summary>
        /// These values are matched against a line's first token, except in the skip loop, which
        /// compares whole lines against fail.
        /// </summary>
        private class Keyword
        {
            public const string success = "success";
            public const string fail = "fail";
            public const string fadeout = "fadeout";
            public const string exit = "exit";
        }
    }
}

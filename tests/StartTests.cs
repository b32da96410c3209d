/*
 * Covers how the game starts and how its story scenes play: a new save opens the tutorial and a
 * finished one the tavern, a full walk through the tutorial, both outcomes of the quest scene, and
 * replaying from the quest log. Each test drives a Player with scripted clicks and waits. name()
 * fills in the naming dialog whenever a hero is revealed. quest() skips the tavern by setting the
 * static SwallowImage fields that the quest scene reads, then loading that scene directly.
 */
using System.Linq;
using Tavern.Common;
using Tavern.Quest;
using UnityEngine;
using Xunit;

namespace Tavern.Tests
{
    public class StartTests : EngineTest
    {
        /// <summary>
        /// Opens the naming dialog, types the name, confirms it, then commits the hero card.
        /// </summary>
        static void name(Player p, string heroName)
        {
            p.Do("click 选择名字", "wait 1", "type NameInput " + heroName, "click OK", "wait 1", "click Commit", "wait 1");
        }

        Player quest(bool success)
        {
            // A new Player on an empty prefs file starts on a fresh save.
            var p = new Player(Prefs);
            // The start loads its scene again once the social network has answered.
            p.Do("wait 1");
            // Chief 0 with buddy 1 on dungeon 0 at story 1; these static fields outlive a test, so
            // all five are set on each call.
            SwallowImage.ChiefID = 0;
            SwallowImage.BuddyID = 1;
            SwallowImage.DungeonID = 0;
            SwallowImage.Story = 1;
            SwallowImage.Success = success;
            // Loaded after the start's reload, so the reload cannot replace the quest scene.
            Engine.LoadScene("quest");
            return p;
        }

        [Fact]
        public void ANewSaveStartsTheTutorialAndADoneOneTheTavern()
        {
            var p = new Player(Prefs);
            // The screen dump starts with the current scene's header.
            Assert.StartsWith("== tutorial ==", p.Do("wait 1"));

            // Two tutorial steps on the running store, then a restart on the same file, open the
            // tavern.
            p.Session.Store.StepTutorial();
            p.Session.Store.StepTutorial();
            var again = new Player(Prefs);
            Assert.StartsWith("== tavern ==", again.Do("wait 1"));
        }

        [Fact]
        public void TheTutorialNamesHeroesSendsTheFirstQuestAndUpgradesTheTavern()
        {
            var p = new Player(Prefs);
            // The waits and taps follow the tutorial's text timing: each Next lets the text show
            // for two seconds before tapping.
            p.Do("wait 4");
            p.Next(4, "tutorial");
            p.Do("wait 4");
            p.Next(2, "tutorial");
            // Clears the printed buffer so the next check sees only what the commit printed.
            p.Printed();
            Assert.Contains("NewHeroPrefab/Commit", p.Do("wait 1", "click Commit"));
            // The first commit on the hero card only beeps; the naming dialog follows.
            Assert.Contains("sound beep", p.Printed());
            name(p, "阿剑");
            Assert.Equal("阿剑", p.Session.Store.HeroName(0));

            p.Next(2, "tutorial");
            p.Do("wait 3");
            p.Next(1, "tutorial");
            name(p, "小弓");
            p.Next(3, "tutorial");
            // The advice talk: a fork, then the chosen branch.
            Assert.Contains("Answer2Button", p.Do("click EmoPrefab", "wait 2"));
            // The second answer is taken, and a tap on the scene goes on with that branch.
            p.Do("click Answer2Button", "wait 2", "click tutorial");
            p.Next(2, "tutorial");

            // Hero 1 offers the first quest; declining leaves the offer at hand.
            Assert.Contains("就这样走吧", p.Do("click EmoPrefab", "wait 2"));
            // Declining with "稍等一会" closes the offer, and tapping Buddy brings the same offer
            // back.
            p.Do("click 稍等一会", "wait 2", "click tutorial", "wait 1");
            Assert.Contains("就这样走吧", p.Do("click Buddy", "wait 2"));
            p.Printed();
            // Going before a companion is introduced only beeps.
            p.Do("click 就这样走吧");
            Assert.Contains("sound beep", p.Printed());
            // Introducing 阿剑 as the companion lets the quest go, and the introduction fee of 1000G
            // follows.
            p.Do("click 介绍同行伙伴", "wait 1", "click 阿剑", "wait 1", "click 就这样走吧", "wait 2", "click tutorial");
            Assert.Contains("收到介绍费1000G", p.Do("wait 2"));
            Assert.StartsWith("== quest ==", p.Do("click tutorial", "wait 3"));

            // Skip jumps to the result, and the long wait lets the result title appear.
            Assert.Contains("ResultGO/TitleText", p.Do("wait 3", "click Skip", "wait 10"));
            Assert.StartsWith("== tutorial ==", p.Do("click ResultGO", "wait 5"));
            // After the quest, the tavern's money shows the 1000 fee.
            Assert.Contains("MoneyGO \"1000\"", p.Next(5, "tutorial"));

            // The first upgrade is bought from the quest's fee and reveals a hero to name.
            p.Do("wait 1", "click Shop", "wait 1", "click 扩建酒吧Lv2", "wait 4");
            // Range(2, 4) covers heroes 2 to 5; Single requires that the upgrade revealed exactly
            // one of them.
            var newHero = Enumerable.Range(2, 4).Single(i => p.Session.Store.Hero[i].Exist());
            name(p, "小法");
            p.Next(5, "tutorial");
            Assert.StartsWith("== tavern ==", p.Do("wait 3"));

            var store = p.Session.Store;
            // The finished tutorial leaves the store at grade 2 from the one upgrade.
            Assert.True(store.TutorialDone);
            Assert.Equal(2, store.Grade);
            Assert.Equal("小法", store.HeroName(newHero));
            // A restart on the same save goes straight to the tavern and keeps the names given
            // during the tutorial.
            var again = new Player(Prefs);
            Assert.StartsWith("== tavern ==", again.Do("wait 1"));
            Assert.Equal("小弓", again.Session.Store.HeroName(1));
        }

        [Theory]
        [InlineData(true, "嘿嘿，便当分你一半！", "我的便当……", "冒险成功")]
        [InlineData(false, "我的便当……", "嘿嘿，便当分你一半！", "冒险失败")]
        public void TheQuestScenePlaysTheBranchOfItsOutcome(bool success, string shown, string skipped, string title)
        {
            // The quest plays to its end on Auto, long enough to reach the result.
            var p = quest(success);
            p.Do("wait 5", "click Auto", "wait 20");

            var log = p.Do("click Log");
            // The log holds only the branch of the given outcome, with its matching title.
            Assert.Contains(shown, log);
            Assert.DoesNotContain(skipped, log);
            Assert.Contains(title, log);
            var result = p.Find<ResultGO>();
            // Story 1 goes to 2 after the quest, whatever the outcome.
            Assert.Equal(2, result.Story);
            // Two of the five hearts are white.
            Assert.Equal(new[] { true, true, false, false, false }, result.HeartImage.Select(e => e.color == Color.white));
            // The first "click Log" closes the log again before the result is tapped.
            Assert.StartsWith("== tavern ==", p.Do("click Log", "click ResultGO", "wait 3"));
        }

        [Fact]
        public void ALogLineReplaysFromThereAndClosesTheLogForTheBackKey()
        {
            var p = quest(true);
            // Taps the scene twice to fill the log, then taps a log line to replay the quest from
            // that line.
            p.Do("wait 6", "click quest", "wait 2", "click quest", "wait 2", "click Log", "click LogPrefab", "wait 2");
            // Clears the buffer so a sound from the back key would show below.
            p.Printed();
            // Back closes the log opened by the replay and plays no sound.
            Assert.DoesNotContain("LogScroll", p.Do("back", "wait 1"));
            Assert.DoesNotContain("sound", p.Printed());
            // Nothing of the quest is left on the back key in the tavern.
            Assert.StartsWith("== tavern ==", p.Do("click Skip", "wait 10", "click ResultGO", "wait 3", "back"));
        }
    }
}

/*
 * Tests for the game's data objects and for its talk scripts. The `StoreSO` test changes a save
 * and checks that a second instance reads it back. The `LevelSO` tests check table sizes and
 * contents, and that drops, shop prices and `Store` arrays agree with those tables. `TalkTests`
 * feeds raw script lines to `Talk` and steps through speech, thoughts, forks, quests and name
 * tags.
 */
using System.Collections.Generic;
using System.Linq;
using Tavern.Common;
using Tavern.Popup;
using UnityEngine;
using Xunit;

namespace Tavern.Tests
{
    public class DataTests : EngineTest
    {
        [Fact]
        public void StoreSOKeepsTheSaveAcrossLoads()
        {
            var so = ScriptableObject.CreateInstance<StoreSO>();
            Assert.Equal(0, so.Tutorial);
            Assert.Equal(1, so.HeroQuest);
            so.SetHeroName(0, "阿剑");
            so.SetHeroTw(1, new SNSUser { ID = 1001, Name = "剑圣小明", LargeIcon = "https://img.example.com/a_400x400.png" });
            so.QuestComplete(1, 0, new Dungeon { ID = 0, Rate = 100, Power = 10 }, Cook.Empty);
            so.StepTutorial();

            // A new instance knows nothing from the first except what that one saved, so each
            // assert below tests persistence.
            var again = ScriptableObject.CreateInstance<StoreSO>();

            Assert.Equal("阿剑", again.HeroName(0));
            Assert.Equal("剑圣小明", again.HeroName(1));
            Assert.Equal(1001, again.Hero[1].TwID);
            Assert.Equal(StoreHeroState.Attend, again.Hero[1].State);
            Assert.Equal(StoreQuestState.Success, again.Quest);
            Assert.Equal(10, again.Hero[0].Love[1]);
            Assert.Equal(4, again.Drop.Length);
            Assert.Equal(1000, again.Money);
            Assert.True(again.Memory.First());
            Assert.True(again.TutorialQuest);
        }

        [Fact]
        public void LevelSOReadsItsTables()
        {
            var level = ScriptableObject.CreateInstance<LevelSO>();

            Assert.Equal(20, level.Cook.Count);
            Assert.Equal(5, level.Dungeon.Count);
            Assert.Equal(22, level.Material.Count);
            // Fifteen rows for each of five groups plus six more: 81.
            Assert.Equal(15 * 5 + 6, level.Memory.Count);
            Assert.Equal(Enumerable.Range(0, 20), level.Cook.Select(e => e.ID));
            Assert.Empty(level.Cook[6].Dislike);
            Assert.Equal(new[] { 5, 0 }, level.Cook[5].Like);
            // `MaterialNum` pairs a material id with how many the dish needs; dish 1 uses material
            // 3 once.
            Assert.Equal(new[] { new KeyValuePair<int, int>(3, 1) }, level.Cook[1].MaterialNum().Where(e => e.Key == 3));
        }

        [Fact]
        public void LevelTablesAgreeWithTheDropsAndTheShop()
        {
            var level = ScriptableObject.CreateInstance<LevelSO>();
            var store = new Store();
            store.Init();

            // Every drop must be usable in some recipe (the shop of drops lists the dishes).
            for (var d = 0; d < level.Dungeon.Count; d++)
            {
                for (var i = 0; i < 6; i++)
                {
                    // The picker is given the number of choices `n` and returns `i % n`. For `i`
                    // from 0 to 5 it selects each index in turn, wrapping round: with four
                    // choices, 0, 1, 2, 3, 0, 1.
                    var drop = MaterialDrop.Lottery(d, n => i % n);
                    Assert.Contains(level.Cook, c => c.Material.Contains(drop));
                }
            }
            // The tutorial's quest pays for the first upgrade.
            Assert.True(ShopItem.Tavern[0].Price <= store.QuestFee(Cook.Empty));
            // `Store` arrays are indexed by the same ids as the level tables, so their lengths
            // must match.
            Assert.Equal(store.Dungeon.Length, level.Dungeon.Count);
            Assert.Equal(store.Cook.Length, level.Cook.Count);
            Assert.Equal(store.Material.Length, level.Material.Count);
        }
    }

    public class TalkTests
    {
        static Talk load(params string[] raw)
        {
            var talk = new Talk();
            // The hero names are indexed by the number after `c` (`c1` is 小弓). The map gives rival
            // `a`, written `ra`, its name 集英.
            talk.Load(raw, new[] { "阿剑", "小弓", "", "", "", "" }, new Dictionary<string, string> { { "a", "集英" } });
            return talk;
        }

        [Fact]
        public void AForkJumpsToTheChosenBranchAndStopsAtItsEnd()
        {
            // "c0 < x" is speech shown in 「」 and "c0 ( x" a thought shown in （）. A "fork" line is
            // followed by its two answers, and branch0/branch1 start the lines for each answer.
            var talk = load("c0 < 你好", "fork", "不要", "好的", "branch0", "c0 < 算了", "branch1", "c0 ( 太好了", "c1 < 走吧");

            Assert.Equal("「你好」", talk.Line.Text);
            // Finishing the first line moves on to the fork, which cannot be stepped past until an
            // answer is committed.
            talk.OnLineDone();
            var fork = (ForkTalkLine)talk.Line;
            Assert.Equal(new[] { "不要", "好的" }, fork.Answer);
            Assert.False(fork.CanStep);

            talk.CommitAnswer(1);
            talk.Step();
            Assert.Equal("（太好了）", talk.Line.Text);
            Assert.False(talk.End);
            talk.Step();
            // The last line of branch1 is spoken by `c1`, and the talk is at its end there.
            Assert.Equal(1, talk.Line.HeroID);
            Assert.True(talk.End);

            // Answer 0 runs branch0's single line and ends before branch1.
            var no = load("c0 < 你好", "fork", "不要", "好的", "branch0", "c0 < 算了", "branch1", "c0 ( 太好了");
            no.OnLineDone();
            no.CommitAnswer(0);
            no.Step();
            Assert.Equal("「算了」", no.Line.Text);
            Assert.True(no.End);
        }

        [Fact]
        public void AQuestHasTwoBranchesAndNarrationHasNoSpeaker()
        {
            var talk = load("旁白", "c1 < 一起去吗", "quest", "branch0", "c1 < 下次吧", "branch1", "c1 < 出发");

            // A line without a speaker prefix is narration, with hero id -1.
            Assert.Equal(-1, talk.Line.HeroID);
            // The quest line is reached by stepping to the second line and finishing it; a quest
            // takes answer 0 or 1 with no answer list of its own.
            talk.Step();
            talk.OnLineDone();
            Assert.Equal(TalkLineType.Quest, talk.Line.Type);
            talk.CommitAnswer(1);
            talk.Step();
            Assert.Equal("「出发」", talk.Line.Text);
        }

        [Fact]
        public void NameTagsBecomeNamesMarkedForTheTextReveal()
        {
            var talk = load("c0 < @c1和@ra来了", "ra < 哼");

            var open = Talk.NameOpenTag;
            var close = Talk.NameCloseTag;
            // Each @ tag is replaced by the name wrapped in the open and close tags, so the reveal
            // can treat a name as a unit.
            Assert.Equal("「" + open + "小弓" + close + "和" + open + "集英" + close + "来了」", talk.Line.Text);
            var tag = talk.Line.TagAt[0];
            // The 「 takes index 0, so the first open tag starts at 1 and ends at `1 +
            // open.Length`. `CloseLT` and `CloseGT` bound the close tag the same way.
            Assert.Equal(1, tag.OpenLT);
            Assert.Equal(1 + open.Length, tag.OpenGT);
            Assert.Equal(close, talk.Line.Text.Substring(tag.CloseLT, tag.CloseGT - tag.CloseLT));
            Assert.Equal(2, talk.Line.TagAt.Length);

            talk.Step();
            // A line spoken by `ra` carries the rival id `a`, not a hero id.
            Assert.Equal("a", talk.Line.RivalID);
        }
    }
}

/*
 * Scenario tests of the tavern and the scenes reached from it: the day step, the money counter,
 * hero talk, quests with dishes and drops, confessions, the rival copy, the ghosts, the shop, the
 * map, the album, the settings, notifications and seating. Each test writes a save with
 * Player.Save, starts a Player on it, then checks three things: the screen dump, the printed lines
 * (sounds, opened links, events) and the Store itself. Tests that switch to a new save start a new
 * Player, so the start reloads from the file.
 */
using System.IO;
using System.Linq;
using Tavern.Common;
using Tavern.Popup;
using Tavern.Tavern;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenlalio;

namespace Tavern.Tests
{
    public class TavernTests : EngineTest
    {
        /// <summary>
        /// Marks each listed hero as attending.
        /// </summary>
        static void attend(Store s, params int[] heroes)
        {
            foreach (var i in heroes)
            {
                s.Hero[i].State = StoreHeroState.Attend;
            }
        }

        [Fact]
        public void TheStepStartsANewDayAndTheMoneyCounterFollowsTheStore()
        {
            // Day 3, with hero 2 attending, so the quest counter has a hero.
            Player.Save(Prefs, s => { s.Turn = 3; attend(s, 2); });
            var p = new Player(Prefs);
            var screen = p.Do("wait 2");
            Assert.Contains("QuestRT/HeroPrefab", screen);
            Assert.Contains("TimeText \"0", screen);
            // The day-4 label must not show before the step.
            Assert.DoesNotContain("第4天", screen);

            // A step from the settings first shows the loading screen.
            Assert.StartsWith("== loading ==", p.Do("click Config", "click Step"));
            // Clears the buffer so the new day's event is the only thing checked.
            p.Printed();
            Assert.StartsWith("== tavern ==", p.Do("wait 0.2"));
            // The new day prints its event, and the store's turn moves to 4.
            Assert.Contains("event 4day", p.Printed());
            Assert.Equal(4, p.Session.Store.Turn);

            // The counter counts up over time: it has not reached 10000 right after the Money
            // button, only a second later.
            Assert.DoesNotContain("Money \"10000\"", p.Do("wait 2", "click Config", "click Money"));
            Assert.Contains("Money \"10000\"", p.Do("wait 1"));
        }

        [Fact]
        public void APurchaseWhileTheMoneyCountsUpLeavesTheCounterAtTheStoresMoney()
        {
            Player.Save(Prefs, s => { });
            var p = new Player(Prefs);
            // The upgrade is bought while the counter is still rising. After two seconds the
            // counter shows the store's money after the purchase, not the total it was heading
            // for.
            var screen = p.Do("wait 2", "click Config", "click Money", "click Shop", "click 扩建酒吧Lv2", "wait 2");
            Assert.Contains(string.Format("tavern/Money \"{0}\"", p.Session.Store.Money), screen);
        }

        [Fact]
        public void ATappedHeroSaysALineOfItsOwn()
        {
            // Hero 2 attends, so a tap on it starts its talk.
            Player.Save(Prefs, s => attend(s, 2));
            var p = new Player(Prefs);
            Assert.Contains("QuestRT/EmoPrefab", p.Do("wait 2"));

            var screen = p.ClickHero(2);
            screen = p.Do("wait 3");
            Assert.Contains("NameText \"小法\"", screen);
            // The line shown must be one of the lines in hero 2's file, wrapped in corner
            // brackets.
            var lines = File.ReadAllLines(Path.Combine(Resources.Root, "Tweet", "2.txt"));
            Assert.Contains(lines, l => screen.Contains("「" + l + "」"));
        }

        [Fact]
        public void AQuestFromTheTavernPaysItsFeeAndBringsDropsToBuy()
        {
            Player.Save(Prefs, s =>
            {
                // The cook flag and one unit of material 2 make the fried-egg dish available.
                s.Cook[1] = true;
                s.Material[2] = 1;
            });
            var p = new Player(Prefs);
            p.Do("wait 2");
            p.ClickHero(1);
            p.Do("wait 3", "click 卖料理", "wait 1");
            p.Printed();
            // The mashed-potato dish is refused with a beep, and the menu stays open.
            Assert.Contains("不卖料理", p.Do("click 土豆泥"));
            Assert.Contains("sound beep", p.Printed());
            Assert.Contains("QuestCookButtonPrefab/NameText \"荷包蛋\"", p.Do("click 荷包蛋", "wait 1"));
            // Tapping the chosen dish again and then not selling puts the button back to "卖料理".
            Assert.Contains("\"卖料理\"", p.Do("click 荷包蛋", "wait 1", "click 不卖料理", "wait 1"));
            p.Do("click 卖料理", "wait 1", "click 荷包蛋", "wait 1", "click 介绍同行伙伴", "wait 1", "click 阿剑", "wait 1");
            // With a dish, a companion and the meadow chosen, the quest goes, and its fee is
            // announced.
            p.Do("click 推荐目的地地下城", "wait 1", "click 草原", "wait 1", "click 就这样走吧", "wait 2", "click Popup");
            Assert.Contains("收到介绍费1100G", p.Do("wait 2"));
            Assert.StartsWith("== quest ==", p.Do("click Popup", "wait 3"));
            // The quest is skipped to its result, and the first-quest memory is awarded after
            // returning to the tavern.
            p.Do("wait 3", "click Skip", "wait 10", "click ResultGO");
            Assert.Contains("获得初次冒险", p.Do("wait 4"));
            // Material 2 was used by the dish.
            Assert.Equal(0, p.Session.Store.Material[2]);

            // The quest hero offers what the quest dropped.
            p.ClickHero(1);
            p.Do("wait 2", "click Popup", "wait 1");
            var rows = p.FindAll<BuyMaterialButton>();
            Assert.Equal(p.Session.Store.Drop.Length, rows.Length);
            // Money is set to 0 so the drops cannot be afforded.
            p.Session.Store.AddMoney(-p.Session.Store.Money);
            foreach (var row in rows)
            {
                // The rows share one object name, so each is tapped through its own button.
                p.Tap(row);
            }
            Assert.True(rows.All(e => e.BuyToggle.isOn));
            // Buying every row costs more than 0 money, so the total turns red and commit only
            // beeps.
            Assert.Equal(Color.red, p.Find<BuyGO>().PriceText.color);
            p.Printed();
            p.Do("click Commit");
            Assert.Contains("sound beep", p.Printed());

            p.Session.Store.AddMoney(100000);
            // With enough money, commit buys all the drops and closes the buy popup.
            p.Do("click Commit", "wait 1");
            Assert.Empty(p.Session.Store.Drop);
            Assert.Null(p.Find<BuyGO>());
            Assert.True(p.Session.Store.Money < 100000);
        }

        [Theory]
        [InlineData(100, "表白成功")]
        [InlineData(0, "表白失败")]
        public void AConfessionPlaysAtTheHearthAndDecidesTheCouple(int love, string title)
        {
            // Grade 6, StepAt 0 so a step is due, and couple 0 at story 4, ready to confess. Equal
            // love both ways decides the outcome.
            Player.Save(Prefs, s =>
            {
                s.Grade = 6;
                s.StepAt = 0;
                s.Story[0] = 4;
                s.Hero[0].Love[1] = love;
                s.Hero[1].Love[0] = love;
            });
            var p = new Player(Prefs);
            // The hearth icon marks a confession waiting.
            Assert.Contains("HearthEmo <Icon/emo_2>", p.Do("wait 2"));
            p.ClickHero(0);
            Assert.StartsWith("== hearth ==", p.Do("wait 3"));
            Assert.Contains(title, p.NextUntil("ResultGO/TitleText", "hearth"));
            Assert.StartsWith("== tavern ==", p.Do("click ResultGO", "wait 2"));

            var store = p.Session.Store;
            // Success pairs hero 0 in LoveMap; failure kills hero 0.
            Assert.Equal(love > 0, store.LoveMap[0] == 1);
            Assert.Equal(love == 0, store.Hero[0].Dead);
        }

        [Fact]
        public void TheRivalCopyPlaysItsSceneAndIsRemembered()
        {
            Player.Save(Prefs, s =>
            {
                s.Grade = 4;
                s.Story[0] = 1;
            });
            var p = new Player(Prefs);
            p.Do("wait 2");
            // true picks the rival copy of hero 0, which grade 4 seats.
            p.ClickHero(0, true);
            Assert.StartsWith("== rival ==", p.Do("wait 3"));
            Assert.Contains("NameText \"集英\"", p.NextUntil("集英", "rival"));
            // Playing the scene to the end awards the rival memory and sets the hero's Rival flag.
            Assert.Contains("获得情敌登场", p.NextUntil("== tavern ==", "rival"));
            Assert.Equal(1, p.Session.Store.Hero[0].Rival);
        }

        [Fact]
        public void TheGhostsShowAVideoThatStepsTimeOrBringsAnAbsentHero()
        {
            Player.Save(Prefs, s =>
            {
                // Day 3 after a successful quest shows the red ghost, whose video steps to day 4.
                s.Turn = 3;
                s.Quest = StoreQuestState.Success;
            });
            var p = new Player(Prefs);
            Assert.Contains("Ghost <Icon/ghost_red>", p.Do("wait 2"));
            p.Do("click Ghost");
            p.NextUntil("Answer2Button", "Popup");
            p.Do("click 看", "wait 2", "click Popup");
            Assert.StartsWith("== movie ==", p.Do());
            p.Do("wait 0.3");
            Assert.Contains("event 4day", p.Printed());

            Player.Save(Prefs, s =>
            {
                // With hero 2 absent, the yellow ghost shows instead, and its video brings back
                // the hero chosen after it.
                s.Turn = 2;
                s.Hero[2].State = StoreHeroState.Absent;
            });
            p = new Player(Prefs);
            Assert.Contains("Ghost <Icon/ghost_yellow>", p.Do("wait 2"));
            p.Do("click Ghost");
            p.NextUntil("Answer2Button", "Popup");
            p.Do("click 看", "wait 2", "click Popup", "click 小法");
            Assert.StartsWith("== tavern ==", p.Do("wait 0.3"));
            Assert.Equal(2, p.Session.Store.HeroQuest);
            // The returned hero attends and becomes the quest hero.
            Assert.Equal(StoreHeroState.Attend, p.Session.Store.Hero[2].State);
        }

        [Fact]
        public void TheShopSellsUpgradesRecipesAndDungeonsItCanAfford()
        {
            // 3500 money.
            Player.Save(Prefs, s => s.Money = 3500);
            var p = new Player(Prefs);
            // The upgrade costs 1000 of it, leaving 2500 for the checks below.
            p.Do("wait 2", "click Shop", "wait 1", "click 扩建酒吧Lv2", "wait 4");
            p.Do("click 选择名字", "wait 1", "type NameInput 新人", "click OK", "wait 1", "click Commit", "wait 1");
            var store = p.Session.Store;
            Assert.Equal(2, store.Grade);
            Assert.Single(store.Hero, e => e.Name == "新人" && e.Exist());

            // "否" declines the recipe, so the money stays at 2500.
            p.Do("click Shop", "wait 1", "click Cook", "click 土豆泥", "click 否");
            Assert.Equal(2500, store.Money);
            // Buying the recipe and the forest together costs 2300, leaving 200.
            p.Do("click 土豆泥", "click 是", "click Dungeon", "click 森林", "click 是");
            Assert.True(store.Recipe[1]);
            Assert.True(store.Dungeon[1]);
            Assert.Equal(200, store.Money);
            // The dragon's nest costs more than the money, so its price shows red and no
            // confirmation dialog opens.
            Assert.Contains("PriceText \"20000\" red", p.Do("click 龙之巢"));
            Assert.DoesNotContain("DialogPrefab", p.Do("wait 1"));
            Assert.Contains("sound beep", p.Do("click Cook", "click 龙肉排") + p.Printed());

            // A new game from the shop resets the grade, locks the revealed hero 2 and clears
            // stories.
            Player.Save(Prefs, s => { s.Grade = 6; s.Money = 20000; attend(s, 2, 3); s.Story[1] = 2; });
            p = new Player(Prefs);
            p.Do("wait 2", "click Shop", "wait 1", "click 重新开始", "click NewGame", "wait 0.2");
            Assert.Equal(1, p.Session.Store.Grade);
            Assert.False(p.Session.Store.Hero[2].Exist());
            Assert.Equal(0, p.Session.Store.Story[1]);
        }

        [Fact]
        public void TheMapShowsCouplesAndAHerosPageWhereItIsRenamed()
        {
            // Story 2 on couple 0 shows the friendship label on the map; unrevealed heroes show
            // question marks.
            Player.Save(Prefs, s => s.Story[0] = 2);
            var p = new Player(Prefs);
            var screen = p.Do("wait 2", "click Graph", "wait 1");
            Assert.Contains("HeartPrefab/MessageText \"朋友\"", screen);
            Assert.Contains("HeroName2 \"?????\"", screen);

            screen = p.Do("click Hero0", "wait 1");
            // The profile text shows with its newlines escaped, as the screen dump prints them.
            Assert.Contains(File.ReadAllText(Path.Combine(Resources.Root, "Profile", "0.txt")).Replace("\n", "\\n"), screen);
            Assert.Contains("LikeImage0 <Cook/0>", screen);
            p.Do("click 决定名字", "wait 1", "type NameInput 剑士", "click OK", "wait 1");
            Assert.Equal("剑士", p.Session.Store.HeroName(0));
            // Back returns from the hero page to the map with the new name, and a second back
            // closes the map.
            Assert.Contains("HeroName0 \"剑士\"", p.Do("back", "wait 1"));
            Assert.DoesNotContain("GraphPrefab", p.Do("back"));
        }

        [Fact]
        public void ATabClosedOrSwitchedTakesItsPagesBackEntriesWithIt()
        {
            Player.Save(Prefs, s => { });
            var p = new Player(Prefs);
            // Switching tabs while a hero page is open, then pressing back, must not throw on the
            // page's leftover back entry.
            p.Do("wait 2", "click Graph", "wait 1", "click Hero0", "wait 1", "click Graph", "wait 1", "back");
            Assert.Equal(0, Engine.Exceptions);

            Assert.Contains("MemoryPrefab", p.Do("click Graph", "wait 1", "click Hero0", "wait 1", "click Book", "wait 1"));
            // Back from the Book tab closes the album.
            Assert.DoesNotContain("MemoryPrefab", p.Do("back", "wait 1"));
        }

        [Fact]
        public void TheAlbumReplaysQuestConfessionAndRivalMemories()
        {
            Player.Save(Prefs, s =>
            {
                // Memory slots 0 and 4 (couple 0's first quest and its confession) and slot 75
                // unlock album entries.
                s.Memory[0] = 1;
                s.Memory[4] = 1;
                s.Memory[75] = 1;
            });
            var p = new Player(Prefs);
            p.Do("wait 2", "click Book", "wait 1");
            // The first album entry replays a quest memory.
            p.Tap(p.FindAll<Button>().First(e => e.name.StartsWith("ItemPrefab")));
            p.Do("click 失败的回忆", "wait 5", "click Skip");
            Assert.Contains("冒险失败", p.Do("wait 10"));
            p.Do("click ResultGO", "wait 3", "click Book", "wait 1");

            var items = p.FindAll<Button>().Where(e => e.name.StartsWith("ItemPrefab")).ToArray();
            // Entry 4 is couple 0's confession slot, which offers both confession outcomes for
            // each of the two heroes.
            var screen = p.Tap(items[4]);
            foreach (var label in new[] { "阿剑的表白成功", "阿剑的表白失败", "小弓的表白成功", "小弓的表白失败" })
            {
                Assert.Contains(label, screen);
            }
            p.Do("click 小弓的表白失败", "wait 2");
            Assert.Contains("表白失败", p.NextUntil("ResultGO/TitleText", "hearth"));
            // Replaying 小弓's failed confession makes hero 1 the offense.
            Assert.Equal(1, HearthCanvas.Result.Offense);

            p.Do("click ResultGO", "wait 2", "click Book", "wait 1");
            // Entry 75 is the first past the 15 couples' five slots each (0 to 74), the rival
            // memory.
            p.Tap(p.FindAll<Button>().Where(e => e.name.StartsWith("ItemPrefab")).ElementAt(75));
            Assert.StartsWith("== rival ==", p.Do("click RivalButton", "wait 1"));
            Assert.Equal(0, RivalCanvas.HeroID);
        }

        [Fact]
        public void TheSettingsOpenTheirPagesTakeTheCouponOnceAndReset()
        {
            Player.Save(Prefs, s => { });
            var p = new Player(Prefs);
            // The message page opens from the settings, and back from it plays the "ng" sound.
            Assert.Contains("MessagePage/MessageBack", p.Do("wait 2", "click Config", "click Message"));
            p.Printed();
            p.Do("back");
            Assert.Contains("sound ng", p.Printed());
            // The credits' DOTween button prints an open command.
            p.Do("click Credit", "click DOTween");
            Assert.Contains("open http", p.Printed());

            // Sending an empty coupon asks for a code.
            Assert.Contains("请输入序列码", p.Do("click CreditBack", "click Coupon", "click SendButton"));
            // The first use of a valid code grants its reward, and a second use is refused.
            Assert.Contains("1杯免费啤酒！", p.Do("type CouponInput freebeer", "click SendButton"));
            Assert.Contains("这张序列码已使用过", p.Do("click SendButton"));
            // A wrong code shows its error, and the send button goes away.
            var screen = p.Do("type CouponInput beer", "click SendButton");
            Assert.Contains("错误的序列码", screen);
            Assert.DoesNotContain("SendButton", screen);
            // The accepted coupon granted recipe 19 and two units of material 1.
            Assert.True(p.Session.Store.Recipe[19]);
            Assert.Equal(2, p.Session.Store.Material[1]);

            p.Do("click AdCouponOn");
            Assert.True(p.Session.Store.AdCoupon);
            p.Do("click AdCouponOff");
            Assert.False(p.Session.Store.AdCoupon);
            // Resetting without the tutorial goes to the tavern; a full reset returns to the
            // tutorial.
            Assert.StartsWith("== tavern ==", p.Do("click ResetSkipTutorial", "wait 0.2"));
            Assert.StartsWith("== tutorial ==", p.Do("click Config", "click Reset", "wait 0.2"));
            Assert.False(p.Session.Store.TutorialDone);
        }

        [Fact]
        public void TheFirstVisitAsksForAReviewAndLaterVisitsRemindOfTheNextDay()
        {
            // Review 0 makes the first visit ask for a review, and tapping it prints a market
            // link.
            Player.Save(Prefs, s => s.Review = 0);
            var p = new Player(Prefs);
            Assert.Contains("ReviewGO/Review", p.Do("wait 2"));
            Assert.DoesNotContain("ReviewGO", p.Do("click Review"));
            Assert.Contains("open market://details", p.Printed());

            // Registered is static, so it is cleared before the step.
            DeviceLocalNotification.Registered.Clear();
            // Leaving focus after a step registers one reminder for the next day.
            p.Do("click Config", "click Step", "wait 2", "focus off");
            var (delay, message, _) = Assert.Single(DeviceLocalNotification.Registered);
            // The delay is the hour until the next step, minus the seconds already waited, so the
            // range allows a few seconds.
            Assert.InRange(delay, 3590, 3600);
            Assert.Equal("酒吧內来了新勇者", message);
            // Regaining focus removes the reminder.
            p.Do("focus on");
            Assert.Empty(DeviceLocalNotification.Registered);
        }

        [Fact]
        public void EveryGradeSeatsAllItsHeroesTheRivalAndTheMobs()
        {
            // Each grade gets its own save and start on the same prefs file. The lambda reads
            // grade while Save is still running, so each save gets that loop's value.
            for (var grade = 1; grade <= 6; grade++)
            {
                Player.Save(Prefs, s =>
                {
                    s.Grade = grade;
                    s.HeroQuest = -1;
                    s.Story[0] = 1;
                    // Grade g seats g+1 heroes, capped at 6.
                    attend(s, Enumerable.Range(0, System.Math.Min(grade + 1, 6)).ToArray());
                });
                var p = new Player(Prefs);
                p.Do("wait 1");
                // From grade 4 the rival copy adds one more: grade 3 gives 4, grade 4 gives 5+1 =
                // 6, and grade 6 gives 6+1 = 7.
                Assert.Equal(System.Math.Min(grade + 1, 6) + (grade >= 4 ? 1 : 0), p.FindAll<HeroImage>().Length);
            }
        }

        [Fact]
        public void TheBuddyListLeavesOutWhoCannotGo()
        {
            Player.Save(Prefs, s =>
            {
                s.Grade = 5;
                attend(s, 2, 3, 4, 5);
                // Couple (1,2) stands at story 4 and couple (3,4) at story 5.
                s.Story[new Couple(1, 2).IndexIn(6)] = 4;
                s.Story[new Couple(3, 4).IndexIn(6)] = 5;
            });
            var p = new Player(Prefs);
            p.Do("wait 2");
            // Hero 1 is offering the quest, so its buddy list is the one checked.
            p.ClickHero(1);
            p.Do("wait 3", "click 介绍同行伙伴", "wait 1");
            var names = p.FindAll<PopupListButton>().Select(e => e.BodyText.text);
            // Only heroes 0 and 5 are listed. Hero 1 itself, hero 2 from the story-4 couple with
            // it, and heroes 3 and 4 from the story-5 couple are left out.
            Assert.Equal(new[] { "阿剑", "小拳" }, names);
        }
    }
}

/*
 * Drives the social-network features end to end: Weibo login from the settings, heroes named after
 * accounts, the map's account picker, the Twitter timeline, and the pickers' ranking. Most tests
 * run an in-process Player on a save that tavern() writes. Twitter tests instead start the built
 * host as a child process through twitter(), which feeds it commands on standard input and checks
 * what it prints, because the picker keeps one network for a whole run. Weibo tests also call the
 * Weibo API and picker classes directly and use "wait" commands so their callbacks can fire before
 * the asserts.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Host;
using Stubs;
using Tavern.Ralvaro;
using Tavern.Tavern;
using UnityEngine;
using WeiboKit;
using Xunit;

namespace Tavern.Tests
{
    /// <summary>
    /// Each test gets its own temporary prefs file from EngineTest, so a save written here never
    /// reaches another test.
    /// </summary>
    public class SocialTests : EngineTest
    {
        /// <summary>
        /// A save with the tutorial done, started again.
        /// </summary>
        Player tavern()
        {
            // The first Player starts on an empty prefs file, which is a new save still in the
            // tutorial.
            var p = new Player(Prefs);
            // Two tutorial steps take the save past the tutorial;
            // ANewSaveStartsTheTutorialAndADoneOneTheTavern shows that the next start then opens
            // the tavern.
            p.Session.Store.StepTutorial();
            p.Session.Store.StepTutorial();
            // A second Player on the same prefs file restarts the game, so the start reads the
            // stepped save instead of carrying on the first run.
            return new Player(Prefs);
        }

        /// <summary>
        /// The built host as a separate player on Twitter (the picker takes its network once a run),
        /// on the test's save or, when it has none, a tavern one.
        /// </summary>
        string twitter(params string[] commands)
        {
            // A save the test already wrote, for example with Player.Save, is kept; a tavern save
            // is made only when the file is missing.
            if (!File.Exists(Prefs))
            {
                // Only the file it leaves behind matters, so the returned Player is dropped.
                tavern();
            }
            // Runs the assembly that holds Session under dotnet, with this test's prefs path, seed
            // 1 and Twitter as the network. Both paths are quoted so spaces in the temp path
            // survive. The encodings are UTF-8 both ways, and input has no byte-order mark, so the
            // Chinese button names in commands arrive as typed.
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(Session).Assembly.Location}\" --prefs \"{Prefs}\" --seed 1 --sns twitter")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardInputEncoding = new UTF8Encoding(false),
                StandardOutputEncoding = Encoding.UTF8,
            };
            // The using block disposes the process handle once its output is read.
            using (var host = Process.Start(start))
            {
                // Commands go one per line, followed by "quit" so the host ends its loop; closing
                // input afterwards marks the end of the script.
                host.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
                host.StandardInput.Close();
                // The output is read to the end before waiting for exit, so a full output pipe
                // cannot stall the child while this side waits.
                var output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                // An exception in the child does not fail this process, so the transcript is
                // searched for the lowercase word instead.
                Assert.DoesNotContain("exception", output);
                // The whole transcript comes back, with every screen the host printed, for the
                // caller to search.
                return output;
            }
        }

        [Fact]
        public void WeiboLogsInAndOutFromTheSettings()
        {
            var p = tavern();
            // Config opens the settings, where the network button shows the login text until a
            // session exists.
            Assert.Contains("SNSText \"登陆weibo\"", p.Do("wait 1", "click Config", "wait 1"));
            // After login the same button shows the logout text, and Weibo.HasSession follows the
            // button each way.
            Assert.Contains("SNSText \"weibo登出\"", p.Do("click 登陆weibo", "wait 1"));
            Assert.True(Weibo.HasSession);
            Assert.Contains("SNSText \"登陆weibo\"", p.Do("click weibo登出", "wait 1"));
            Assert.False(Weibo.HasSession);
        }

        [Fact]
        public void OnWeiboANewHeroTakesTheTopAccountAndTheRivalSceneItsRivals()
        {
            // A first run logs into Weibo and uses the Money button, which the TavernTests show
            // raising the counter to 10000. Its save is what the next Player starts on.
            tavern().Do("wait 1", "click Config", "click 登陆weibo", "click Money", "wait 1");
            var p = new Player(Prefs);
            // Buying the Lv2 upgrade reveals a hero, and the new-hero card shows the name of the
            // top-ranked account.
            Assert.Contains("NewHeroPrefab/NameText \"酒吧老板娘\"", p.Do("wait 1", "click Shop", "wait 1", "click 扩建酒吧Lv2", "wait 4"));
            p.Do("click Commit", "wait 1");
            // Single throws unless exactly one of the six heroes is linked to account 1101, which
            // finds the hero the upgrade revealed.
            var hero = Enumerable.Range(0, 6).Single(i => p.Session.Store.Hero[i].TwID == 1101);

            // The next start ranks the player's follows without 1101 for that hero's rivals.
            p = new Player(Prefs);
            p.Do("wait 1");
            // RivalCanvas.HeroID is static and is read by the rival scene, so it must be set
            // before LoadScene.
            RivalCanvas.HeroID = hero;
            Engine.LoadScene("rival");
            // The six seconds give the follows request time to answer before the popup is checked.
            Assert.Contains("rival/PopupPrefab/NameText \"冒险者公会\"", p.Do("wait 6"));
        }

        [Fact]
        public void TheMapsDetailPageLinksSearchesAndClearsAnAccount()
        {
            var p = tavern();
            // Logs in, then opens the map and hero 0's detail page.
            p.Do("wait 1", "click Config", "click 登陆weibo", "wait 1", "click Graph", "wait 1", "click Hero0", "wait 1");
            // Asking the network for a suggestion lists four result rows.
            Assert.Equal(4, count(p.Do("click 从SNS决定", "wait 1")));
            Assert.Contains("HeroName0 \"龙骑士\"", p.Do("click 龙骑士", "wait 1"));
            // Picking an account links it to hero 0, storing its ID 1106 in TwID, and shows its
            // name as the hero's name.
            Assert.Equal(1106, p.Session.Store.Hero[0].TwID);

            // Changing the role and searching with an empty field lists the same four rows.
            Assert.Equal(4, count(p.Do("click 更改角色", "wait 1", "click Search", "wait 1")));
            // A typed query narrows the search to one matching row.
            var found = p.Do("type SearchInput 走失", "click Search", "wait 1");
            Assert.Equal(1, count(found));
            Assert.Contains("ItemPrefab/NameText \"猫咪侦探\"", found);
            // Clear unlinks the account: TwID returns to 0 and the button goes back to the
            // suggestion text.
            Assert.Contains("SocialText \"从SNS决定\"", p.Do("click Clear", "wait 1"));
            Assert.Equal(0, p.Session.Store.Hero[0].TwID);
        }

        /// <summary>
        /// The screen dump has one line per object, so counting the result-row button lines gives
        /// the number of accounts listed.
        /// </summary>
        static int count(string screen)
        {
            return screen.Split('\n').Count(e => e.Contains("PickPrefab/ResultScroll/content/ItemPrefab [button]"));
        }

        [Fact]
        public void OnTwitterThePickerSuggestsTheFamousAndRanksTheFollowsOfLinkedHeroes()
        {
            // One host run links hero 0 to an account picked from the suggestions. It then uses
            // the settings' Money button and buys the Lv2 upgrade, so that a new hero is named
            // from the linked hero's follows.
            var output = twitter("wait 1", "click Graph", "wait 1", "click Hero0", "wait 1", "click 从SNS决定", "wait 1", "click 铁壁阿强", "wait 1",
                "click Graph", "wait 1", "click Config", "click Money", "click Shop", "wait 1", "click 扩建酒吧Lv2", "wait 4");
            // A famous account is among the suggested rows before any hero is linked.
            Assert.Contains("ItemPrefab/NameText \"剑圣小明\"", output);
            Assert.Contains("HeroName0 \"铁壁阿强\"", output);
            // 1002 follows 1103 first.
            Assert.Contains("NewHeroPrefab/NameText \"铁匠铺\"", output);
        }

        [Fact]
        public void OnTwitterAHeroLinkedInOneRunHasItsAccountsRivalsAfterARestart()
        {
            // Grade 4 seats the rival copy (EveryGradeSeatsAllItsHeroesTheRivalAndTheMobs counts
            // one more hero from grade 4). Story 1 for couple 0 and hero 1's Rival flag set up the
            // rival scene.
            Player.Save(Prefs, s =>
            {
                s.Grade = 4;
                s.Story[0] = 1;
                s.Hero[1].Rival = 1;
            });
            // The first host run links hero 0 and caches that account's data in the save.
            twitter("wait 1", "click Graph", "wait 1", "click Hero0", "wait 1", "click 从SNS决定", "wait 1", "click 铁壁阿强", "wait 1");
            // The start loads its scene again once the caching is done, seating the rival copy anew.
            var copy = twitter("wait 2").Split('\n').Last(e => e.EndsWith("/BackImage <Rival/0a_1>"));
            // Splits the last seated rival copy's path on "/" and joins segments four to six as
            // the click target. For a path "a/b/c/d/e/f/BackImage <Rival/0a_1>" the host gets
            // "click d/e/f".
            var output = twitter("wait 2", "click " + string.Join("/", copy.Split('/').Skip(3).Take(3)), "wait 3");
            // The third run's rival popup names an account taken from the linked account's
            // follows.
            Assert.Contains("rival/PopupPrefab/NameText \"铁匠铺\"", output);
        }

        [Fact]
        public void OnTwitterTheTimelineListsTheHashtagsPostsWithoutRetweets()
        {
            // The Twitter button opens the timeline for the game's hashtag.
            var output = twitter("wait 1", "click Twitter");
            Assert.Contains("TimelineItems2/BodyText \"为单身勇者们写了一首歌 #勇者27岁独身\"", output);
            // No body line starts with the retweet prefix, so retweets are dropped from the list.
            Assert.DoesNotContain("RT ", output);
            // Opening the hashtag search prints an open command instead of launching a browser.
            Assert.Contains("open https://twitter.com/search?q=", output);
        }

        [Fact]
        public void AnExpiredTokenLogsWeiboOutAndOtherFailuresKeepTheSession()
        {
            // A token the service does not accept is stored before any request, so the picker's
            // first call meets an expired session.
            var p = new Player(Prefs);
            PlayerPrefs.SetString("tavern_weibo_access_token", "never-issued");
            SNSUser[] users = null;
            // Empty famous and seed lists still make the picker call the service; its result lands
            // in users through the callback.
            new WeiboPickerImpl().Calc(p.Find<TutorialCanvas>(), new long[] { }, new long[] { }, e => users = e);
            p.Do("wait 1");
            // The picker still answers, with an empty array instead of null, and the failed token
            // has ended the session.
            Assert.Empty(users);
            Assert.False(Weibo.HasSession);

            // A fresh login, finished by the following wait, gives a session again.
            Weibo.LogIn(() => { }, () => { });
            var failed = false;
            p.Do("wait 1");
            // A request for an unknown uid fails and runs the failure callback, but the session
            // stays because the token itself was accepted.
            Weibo.RequestFriendshipFriends(new Dictionary<string, string> { { "uid", "999" } }, _ => { }, () => failed = true);
            p.Do("wait 1");
            Assert.True(failed);
            Assert.True(Weibo.HasSession);

            // A failure the SDK gives as plain text fails the request too.
            failed = false;
            // No wait follows: the object's RequestFail handler runs at once on SendMessage, so
            // the failure callback has already run when the assert checks it.
            Weibo.RequestAccount(_ => { }, () => failed = true);
            GameObject.Find("WeiboGameObject").SendMessage("RequestFail", "timeout");
            Assert.True(failed);
        }

        [Fact]
        public void AWeiboRequestSendsItsParametersAndTheTokenAsOneJsonObject()
        {
            var p = new Player(Prefs);
            // The login finishes on the following frame-second, before any request is made.
            Weibo.LogIn(() => { }, () => { });
            p.Do("wait 1");
            long uid = 0;
            string[] names = null;
            // The account request answers with uid 1000.
            Weibo.RequestAccount(e => uid = e.uid, () => { });
            p.Do("wait 1");
            // Both parameters travel with the token in one request, and the callback keeps the
            // returned names in order.
            Weibo.RequestFriendshipFriends(new Dictionary<string, string> { { "uid", "1011" }, { "count", "5" } }, e => names = e.users.Select(u => u.name).ToArray(), () => { });
            p.Do("wait 1");
            // Both values are checked only after the waits that let the callbacks run.
            Assert.Equal(1000, uid);
            Assert.Equal(new[] { "酒吧老板娘", "冒险者公会", "旅行商人" }, names);
        }

        [Fact]
        public void TwitterRanksPagedFollowsOfMoreSeedsFirstAndGivesNothingWithoutALookup()
        {
            // SocialNetwork.Data.follows is shared across tests, so the entries added here are
            // removed in the finally block.
            var p = new Player(Prefs);
            p.Do("wait 1");
            var follows = SocialNetwork.Data.follows;
            // 1105 is on the second page of 1003's friends/ids, and 1013 follows it too.
            follows[1003] = Enumerable.Range(0, 5000).Select(i => 2000000L + i).Append(1105).ToArray();
            // 1013 follows only 1105, so 1105 is the one ID that both seeds follow.
            follows[1013] = new long[] { 1105 };
            try
            {
                // Only 1105 comes back, so the picker read past the first page.
                Assert.Equal(new long[] { 1105 }, calc(p, new long[] { }, new long[] { 1003, 1013 }));
                // The liked tweets' authors are seeds: nothing to look up, then a lookup that fails.
                Assert.Empty(calc(p, new long[] { }, new long[] { 1101, 1104, 1108 }));
                // With one famous ID, a lookup is needed, and it fails; the picker then gives an
                // empty list.
                Assert.Empty(calc(p, new long[] { 2000000 }, new long[] { 1101, 1104, 1108 }));
            }
            finally
            {
                // Restores the shared follow data even when an assert above throws.
                follows.Remove(1003);
                follows.Remove(1013);
            }
        }

        /// <summary>
        /// Runs the Twitter picker and waits a second for its callback. If the callback never runs,
        /// users stays null and the Select throws.
        /// </summary>
        static long[] calc(Player p, long[] famous, long[] seed)
        {
            SNSUser[] users = null;
            new TwitterPickerImpl().Calc(p.Find<TutorialCanvas>(), famous, seed, e => users = e);
            p.Do("wait 1");
            return users.Select(e => e.ID).ToArray();
        }
    }
}

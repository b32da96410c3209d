/*
 * Tests that drive players through text commands and check the screen text that `Do` returns,
 * together with the shared Q&A server file. Each player is tied to a device identifier. Its
 * preferences file and the server file `qa-server.json` sit in one temporary folder, so players
 * made in turn by `player` share one server but keep separate preferences. `server` reads that
 * file straight from disk to check what a commit or a skip stored. Most tests reach the Q&A window
 * with `talk`. The last test calls `QAServer.Get` directly and drives its enumerator by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Stubs;
using Tavern.Common;
using Tavern.Social;
using UnityEngine;
using Xunit;

namespace Tavern.Tests
{
    public class CatTests : EngineTest, IDisposable
    {
        // The players' preferences and their shared Q&A server file sit in a folder of their own.
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tavern-qa-" + Guid.NewGuid())).FullName;

        /// <summary>
        /// The temporary folder goes first, then the `Dispose` this class gets from `EngineTest`.
        /// </summary>
        void IDisposable.Dispose()
        {
            Directory.Delete(dir, true);
            Dispose();
        }

        /// <summary>
        /// The player of a device, in the tavern with the tutorial done.
        /// </summary>
        Player player(string device)
        {
            // The identifier is set before the `Player` is built, so this player acts as that
            // device; calling `player("a")` again later returns to the same `a.json` preferences.
            SystemInfo.deviceUniqueIdentifier = device;
            var prefs = Path.Combine(dir, device + ".json");
            var p = new Player(prefs);
            // If the tutorial is not done, it is stepped twice and a new `Player` is built on the
            // same preferences file, so play restarts from the saved state.
            if (!p.Session.Store.TutorialDone)
            {
                p.Session.Store.StepTutorial();
                p.Session.Store.StepTutorial();
                p = new Player(prefs);
            }
            p.Do("wait 3");
            return p;
        }

        /// <summary>
        /// Taps the cat, reads its talk and picks the answer; gives the window that opens.
        /// </summary>
        static string talk(Player p, string cat, string answer)
        {
            p.Do("click " + cat);
            p.Next(2, "Popup");
            return p.Do("wait 2", "click " + answer, "wait 2", "click Popup", "wait 1");
        }

        JsonElement server(string path)
        {
            // The file is parsed again on each call, so the test sees what the last commit or skip
            // wrote. The path is walked key by key: "queue/q1/sortKey" gives
            // root.queue.q1.sortKey. `GetProperty` throws if a key is missing.
            var e = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "qa-server.json"))).RootElement;
            foreach (var key in path.Split('/'))
            {
                e = e.GetProperty(key);
            }
            return e;
        }

        [Fact]
        public void AQuestionIsAnsweredByAnotherPlayerAndReadAtTheBlackCat()
        {
            var a = player("a");
            Assert.Contains("\"征求意见\"", talk(a, "BlackCat", "有"));
            Assert.Contains("QuestionInput", a.Do("click SubmitText", "wait 1"));
            a.Do("type QuestionInput 怎样才能认识新朋友？", "click SubmitText");
            Assert.Contains("\"一定会有人回答的\"", a.Do("wait 2"));

            // `b` is on another device, so `a`'s question is not `b`'s own post and can be offered
            // to it once two questions are skipped.
            var b = player("b");
            talk(b, "WhiteCat", "聊聊");
            Assert.Contains("\"怎样才能认识新朋友？\"", b.Do("click Retry", "wait 1", "click Retry", "wait 1"));
            Assert.Contains("\"太好啦！　烦恼解决！\"", b.Do("type AnswerInput 去参加兴趣小组吧", "click Commit", "wait 2"));

            // Back on device `a`, the cat is clicked by its path, and the window now shows the
            // question with `b`'s answer instead of the prompt to ask.
            a = player("a");
            var window = talk(a, "Cats/EmoPrefab", "有");
            Assert.Contains("QandAScroll/QuestionText \"怎样才能认识新朋友？\"", window);
            Assert.Contains("AnswerPrefab/BodyText \"去参加兴趣小组吧\"", window);
            Assert.Contains("FocusAnswerText \"去参加兴趣小组吧\"", a.Do("click 去参加兴趣小组吧", "wait 1"));
            Assert.Contains("\"征求意见\"", a.Do("click FocusGameObject", "wait 1", "click 征求新的意见"));
        }

        [Fact]
        public void AnsweringAQuestionSortsItBehindThoseWithFewerAnswers()
        {
            var p = player("a");
            Assert.Contains("\"工作太忙，根本没有时间谈恋爱，怎么办？\"", talk(p, "WhiteCat", "聊聊"));
            Assert.Contains("\"太好啦！　烦恼解决！\"", p.Do("type AnswerInput 留点时间给自己", "click Commit", "wait 2"));

            // `answers` is an object keyed by answer id, so `answers.Current` after the first
            // `MoveNext` is the only answer stored.
            var answers = server("posts/q1/answers").EnumerateObject();
            answers.MoveNext();
            Assert.Equal("留点时间给自己", answers.Current.Value.GetProperty("body").GetString());
            Assert.Equal("a", answers.Current.Value.GetProperty("by").GetString());
            Assert.Equal(1, server("queue/q1/answer").GetInt64());
            // The sort key is the answer count with the mtime digits appended: with one answer and
            // mtime 400 it is 1400. An unanswered key such as 400 is smaller, so this question now
            // sorts after those.
            Assert.Equal("1" + server("queue/q1/mtime").GetInt64(), server("queue/q1/sortKey").GetInt64().ToString());
        }

        [Fact]
        public void SkippingAQuestionShowsTheNextAndSortsItByTheTime()
        {
            var p = player("a");
            var start = Util.Now;
            talk(p, "WhiteCat", "聊聊");
            Assert.Contains("\"朋友们都结婚了，只有我还是一个人……\"", p.Do("click Retry", "wait 1"));
            // `tavern_answer` holds the skipped question ids as "id:time" pairs joined by commas,
            // as set up in the queue test below.
            Assert.StartsWith("q1:", PlayerPrefs.GetString("tavern_answer"));
            // A skip rewrites the question's sort key to the current time, so it must fall between
            // the start of the talk and now.
            Assert.InRange(server("queue/q1/sortKey").GetInt64(), start, Util.Now);
        }

        [Fact]
        public void WithEveryQuestionSkippedTheWhiteCatHasNoOneToHelp()
        {
            var p = player("a");
            talk(p, "WhiteCat", "聊聊");
            var screen = p.Do("click Retry", "wait 1", "click Retry", "wait 1", "click Retry", "wait 2");
            Assert.Contains("\"没有人烦恼！　好棒！！\"", screen);
            Assert.DoesNotContain("AnswerPrefab", screen);
        }

        [Fact]
        public void TheQueueGivesTheLowestSortKeyLeavingOutTheOwnPostAndThoseSkippedWithinTwelveHours()
        {
            // Sort keys run own 100, recent 200, old 300, late 400. `own` is left out as the
            // player's post and `recent` was skipped an hour ago. So `old`, skipped 13 hours ago,
            // comes first, then `late`, then nothing.
            File.WriteAllText(Path.Combine(dir, "qa-server.json"), @"{
                ""posts"": { ""late"": { ""question"": ""最后"" }, ""own"": { ""question"": ""自己"" },
                    ""recent"": { ""question"": ""刚跳过"" }, ""old"": { ""question"": ""昨天跳过"" } },
                ""queue"": { ""late"": { ""sortKey"": 400, ""answer"": 0, ""mtime"": 400 }, ""own"": { ""sortKey"": 100, ""answer"": 0, ""mtime"": 100 },
                    ""recent"": { ""sortKey"": 200, ""answer"": 0, ""mtime"": 200 }, ""old"": { ""sortKey"": 300, ""answer"": 0, ""mtime"": 300 } } }");
            var p = player("a");
            PlayerPrefs.SetString("tavern_question", "own");
            PlayerPrefs.SetString("tavern_answer", string.Format("recent:{0},old:{1}", Util.Now - 3600, Util.Now - 13 * 3600));

            Assert.Contains("\"昨天跳过\"", talk(p, "WhiteCat", "聊聊"));
            Assert.Contains("\"最后\"", p.Do("click Retry", "wait 1"));
            Assert.Contains("\"没有人烦恼！　好棒！！\"", p.Do("click Retry", "wait 2"));
        }

        [Fact]
        public void PostAndAnswerParseWhatTheServerReturns()
        {
            // No `Player` is built here; setting `FilePath` alone is enough for `QAServer` to find
            // the server file in this folder.
            PlayerPrefs.FilePath = Path.Combine(dir, "a.json");
            var posts = new Dictionary<string, Post>();
            foreach (var key in new[] { "q1", "q3" })
            {
                // The callback casts the raw value to a dictionary, which throws if the server
                // gives anything else. The empty `while` runs the enumerator to the end without
                // engine frames.
                var get = QAServer.Get("posts/" + key, value => posts[key] = Post.Parse((Dictionary<string, object>)value));
                while (get.MoveNext())
                {
                }
            }

            Assert.Equal("player-a", posts["q1"].postBy);
            // A post without answers parses to an empty collection, not null.
            Assert.Empty(posts["q1"].answers);
            var answer = posts["q3"].answers["a1"];
            Assert.Equal("先想清楚想做什么，再辞职也不迟", answer.body);
            Assert.Equal("player-a", answer.by);
            Assert.False(answer.thanks);
        }
    }
}

/*
 * Answers the picker's requests from the Twitter REST API through MelroLix's Client.Get
 * coroutines. Calc gathers candidate accounts from the seeds' followings and the liked tweets,
 * ranks and trims them, and turns the final IDs into SNSUser objects with one users lookup. Search
 * and SearchPost each make a single request. When the users lookup, Search or SearchPost fails,
 * the caller gets an empty array instead of an error.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Tavern.Popup;
using MelroLix;

namespace Tavern.Ralvaro {
    //-------------------------------------------------------
    // Twitter Implements
    //-------------------------------------------------------
    //-------------------------------------------------------
    public class TwitterPickerImpl : IPicker {
        /// <summary>
        /// The most accounts one ranking returns.
        /// </summary>
        private const int friendHeroinLimit = 10;

        /// <summary>
        /// Host for Calc's coroutines, kept alive across scene loads.
        /// </summary>
        private class Runner : MonoBehaviour {
            void Awake() {
                DontDestroyOnLoad(this);
            }
        }
        private static Runner runner;

        /// <summary>
        /// Runs as a coroutine on an object that survives scene loads, as the start's caching
        /// outlives the loading scene that asks for it. The callback gets up to friendHeroinLimit
        /// users: famous first, then the accounts the seeds follow, those followed by more seeds
        /// first, then the authors of the liked tweets, without the seeds and repeats. It gets an
        /// empty array when there is nothing to look up or the lookup fails.
        /// </summary>
        public void Calc(MonoBehaviour owner, long[] famous, long[] seed, System.Action<SNSUser[]> callback) {
            // Created on first use; a destroyed runner compares equal to null and is created
            // again.
            if (runner == null) {
                runner = new GameObject("TwitterPicker").AddComponent<Runner>();
            }
            runner.StartCoroutine(calc(famous, seed, callback));
        }
        private IEnumerator calc(long[] famous, long[] seed, System.Action<SNSUser[]> callback) {
            var friends = new List<long>();
            foreach (var id in seed) {
                // Followings are fetched one seed after another; a seed whose request fails adds
                // nothing.
                yield return friendsIDs(id, "-1", friends);
            }
            var favorites = new Tweet[] { };
            // Likes are fetched once per call. Example: famous A; seed S1 follows B and C, seed S2
            // follows C and S1; liked tweets are by D. Followings rank as C (2), B, S1, giving A,
            // C, B, S1, D, and removing the seeds leaves A, C, B, D.
            yield return favoritesList(tweets => favorites = tweets);
            // OrderByDescending is stable, so accounts followed by as many seeds keep their order.
            var ids = famous
                .Concat(friends.GroupBy(e => e).OrderByDescending(e => e.Count()).Select(e => e.Key))
                .Concat(favorites.Select(e => e.user.id))
                .Where(e => !seed.Contains(e))
                .Distinct()
                .Take(friendHeroinLimit)
                .ToList();
            // With no candidates, no lookup is made and the callback gets an empty array.
            if (ids.Count == 0) {
                callback(new SNSUser[] { });
                yield break;
            }
            yield return usersLookup(ids, callback);
        }
        /// <summary>
        /// Appends the IDs that userID follows, 5000 per request, and recurses with the next cursor
        /// until the API returns "0". A failed request leaves nextCursor at "0", which ends the
        /// paging for this user.
        /// </summary>
        private IEnumerator friendsIDs(long userID, string cursor, List<long> result) {
            var prm = new Dictionary<string, string>();
            prm["user_id"] = $"{userID}";
            prm["count"] = "5000";
            prm["cursor"] = cursor;
            var nextCursor = "0";
            
            yield return Client.Get("friends/ids", prm, (success, response) => {
                if (success) {
                    var work = JsonUtility.FromJson<FriendsidsResponse>(response);
                    result.AddRange(work.ids);
                    nextCursor = work.next_cursor_str;
                }
            });
            if (!nextCursor.Equals("0")) {
                yield return friendsIDs(userID, nextCursor, result);
            }
        }

        /// <summary>
        /// Passes up to 200 of the user's tweets without embedded user objects, or an empty array
        /// on failure.
        /// </summary>
        private IEnumerator userTimeline(long userID, System.Action<Tweet[]> callback) {
            var prm = new Dictionary<string, string>();
            prm["user_id"] = $"{userID}";
            prm["count"] = "200";
            prm["trim_user"] = "true";
            yield return Client.Get("statuses/user_timeline", prm, (success, response) => {
                if (success) {
                    callback(JsonUtility.FromJson<Tweets>(response).items);
                } else {
                    callback(new Tweet[] { });
                }
            });
        }

        /// <summary>
        /// Requests liked tweets with no user parameter; on failure the callback gets an empty
        /// array.
        /// </summary>
        private IEnumerator favoritesList(System.Action<Tweet[]> callback) {
            var prm = new Dictionary<string, string>();
            prm["include_entities"] = "false";
            yield return Client.Get("favorites/list", prm, (success, response) => {
                if (success) {
                    callback(JsonUtility.FromJson<Tweets>(response).items);
                } else {
                    callback(new Tweet[] { });
                }
            });
        }
        /// <summary>
        /// Looks up every candidate in one request, with the IDs comma-separated.
        /// </summary>
        private IEnumerator usersLookup(List<long> ids, System.Action<SNSUser[]> callback) {
            var prm = new Dictionary<string, string>();
            prm["user_id"] = string.Join(",", ids);
            prm["include_entities"] = "false";
            yield return Client.Get("users/lookup", prm, (success, response) => {
                if (success) {
                    callback(JsonUtility.FromJson<Users>(response).items.Select(SNSUser.from).ToArray());
                } else {
                    callback(new SNSUser[] { });
                }
            });
        }

        /// <summary>
        /// The request runs on the caller's owner, so it stops if that object is destroyed.
        /// </summary>
        public void Search(MonoBehaviour owner, string query, System.Action<SNSUser[]> callback) {
            var prm = new Dictionary<string, string>();
            prm["q"] = query;
            prm["include_entities"] = "false";
            var it = Client.Get("users/search", prm, (success, res) => {
                if (success) {
                    callback(JsonUtility.FromJson<Users>(res).items.Select(SNSUser.from).ToArray());
                } else {
                    callback(new SNSUser[] { });
                }
            });
            owner.StartCoroutine(it);
        }
        public void SearchPost(MonoBehaviour owner, string query, System.Action<SNSPost[]> callback) {
            var prm = new Dictionary<string, string>();
            prm["q"] = query;
            prm["count"] = "10";
            prm["include_entities"] = "false";
            var it = Client.Get("search/tweets", prm, (success, res) => {
                if (success) {
                    var statuses = JsonUtility.FromJson<SearchTweetsResponse>(res).statuses;
                    // Keeps only statuses whose retweeted_status has id 0, dropping retweets; at
                    // most 10 statuses are requested, so fewer may remain after filtering.
                    var posts = statuses.Where(it2 => it2.retweeted_status.id == 0).Select(SNSPost.from).ToArray();
                    callback(posts);
                } else {
                    callback(new SNSPost[] { });
                }
            });
            owner.StartCoroutine(it);
        }
    }
}

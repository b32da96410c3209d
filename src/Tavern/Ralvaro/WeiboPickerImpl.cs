/*
 * Implements IPicker on the Weibo API. Calc looks up the account uid once and caches it in a
 * field, then lists that account's friends minus the seed IDs. Search and SearchPost run a topic
 * search and map its statuses to users or to posts. Every request failure answers the callback
 * with an empty array rather than an error.
 */
using UnityEngine;
using System;
using WeiboKit;
using System.Collections.Generic;
using System.Linq;

namespace Tavern.Ralvaro
{
	public class WeiboPickerImpl : IPicker
	{
		string uid;

		public WeiboPickerImpl ()
		{
		}

		public void Calc(MonoBehaviour owner, long[]famous,long[]seed, Action<SNSUser[]> callback)
		{
			// uid stays null after a failed account request, so a later Calc asks again.
			if (uid == null) {
				Weibo.RequestAccount (
					(res) => {
						uid = string.Format("{0}",res.uid);
						friendshipFriends(seed,callback);
					},
					() => {
						callback(new SNSUser[]{});
					});
			} else {
				friendshipFriends(seed,callback);
			}
		}
		
		void friendshipFriends(long[]seed, Action<SNSUser[]> callback){
			Weibo.RequestFriendshipFriends(
				new Dictionary<string,string>(){ {"uid", uid} }, 
				(res) => {
					// Drops users already in seed: seed [5] with friends 5 and 7 gives only 7.
					callback(res.users.Select(SNSUser.from).Where((it) => { return !seed.Contains(it.ID); }).ToArray());
                },
				() => {
					callback(new SNSUser[]{});
				});
		}

		public void Search(MonoBehaviour owner, string query, Action<SNSUser[]> callback)
		{
			Weibo.RequestSearchTopics(
				new Dictionary<string,string>(){ {"q", WWW.EscapeURL(query)} }, 
				(res) => {
					callback(res.statuses.Select((it)=>{ return SNSUser.from(it.user); }).ToArray());
                },
				() => {
					callback(new SNSUser[]{});
				});
		}
		
		public void SearchPost(MonoBehaviour owner, string query, Action<SNSPost[]> callback)
		{
			Weibo.RequestSearchTopics(
				new Dictionary<string,string>(){ {"q", WWW.EscapeURL(query)} }, 
				(res) => {
					callback(res.statuses.Select(SNSPost.from).ToArray());
                },
				() => {
					callback(new SNSPost[]{});
				});
		}
	}
}

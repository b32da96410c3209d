// Stand-in for the Twitter client library's response models (MelroLix): the fields the game reads, filled
// by JsonUtility from the stand-in client's answers.
using System;

namespace MelroLix
{
    [Serializable]
    public class TweetUser
    {
        public long id;
        public string name;
        public string screen_name;
        public string profile_image_url_https;
    }

    [Serializable]
    public class RetweetedStatus
    {
        public long id;
    }

    [Serializable]
    public class Tweet
    {
        public long id;
        public string text;
        public TweetUser user;
        public RetweetedStatus retweeted_status;
    }

    [Serializable]
    public class Tweets
    {
        public Tweet[] items;
    }

    [Serializable]
    public class Users
    {
        public TweetUser[] items;
    }

    [Serializable]
    public class FriendsidsResponse
    {
        public long[] ids;
        public string next_cursor_str;
    }

    [Serializable]
    public class SearchTweetsResponse
    {
        public Tweet[] statuses;
    }
}

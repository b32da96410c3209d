// Stand-in for the Twitter4AJ Android Java plugin: TimelineGO asks it through AndroidJavaClass whether the
// device holds a usable Twitter account. That account is the player's in the social network of stubs/data.
using Stubs;

namespace jp.ne.snowpoptatsu.Twitter4AJ
{
    public class TwitterAPI
    {
        public static TwitterAPI getAPI()
        {
            return new TwitterAPI();
        }

        public bool hasValidAccount()
        {
            return SocialNetwork.Data.User(SocialNetwork.Data.me) != null;
        }
    }
}

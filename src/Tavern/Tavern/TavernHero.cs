/*
 * Loads a hero's dialogue from the text asset Tweet/{heroID} and turns it into script lines of the
 * form c{heroID} < text. The file is read line by line with blank lines skipped. Keyword lines
 * switch the current section, and other lines are routed by that section. Script returns the quest
 * text when this hero holds the store's quest and a random tweet otherwise, and Advice returns a
 * random advice block.
 */
using System.Collections.Generic;
using UnityEngine;
using Tavern.Common;
using System.IO;

namespace Tavern.Tavern {
public class TavernHero {

  private static class Keyword {
    public const string tweet = "tweet";
    public const string love = "love";
    public const string advice = "advice";
    public const string fork = "fork";
    public const string branch = "branch";
    public const string quest = "quest";
  }

  private int heroID;
  private StoreSO store;

  private List<List<string>> tweet = new List<List<string>>();
  private string[] questYet;
  private string[] questDrop;
  private string[] questSuccess;
  private string[] questFail;
  private List<List<string>> advice = new List<List<string>>();

  public TavernHero(int heroID, StoreSO store) {
    this.heroID = heroID;
    this.store = store;

    var reader = new StringReader(
      Resources.Load<TextAsset>(string.Format ("Tweet/{0}", heroID)).text
    );
    var keyword = string.Empty;
    List<string> list = null;

    // Only one of the tweet and love sections is kept, chosen by whether LoveMap holds a value
    // other than -1 for this hero.
    bool isLove = (store.LoveMap[heroID] != -1);
    while (reader.Peek() > -1) {
      var line = reader.ReadLine ();
      if (line.Length == 0) {
        continue;
      } 
      if (line.Equals (Keyword.tweet)) {
        keyword = Keyword.tweet;

      } else if (line.Equals (Keyword.love)) {
        keyword = Keyword.love;

      } else if (line.Equals (Keyword.advice)) {
        keyword = Keyword.advice;
        // Each advice keyword opens a new block; fork and branch lines are appended to the latest
        // block, so they must come after an advice line.
        list = new List<string>();
        advice.Add(list);
      
      } else if (line.Equals (Keyword.fork)) {
        list.Add (line);
        keyword = Keyword.fork;

      } else if (line.StartsWith (Keyword.branch)) {
        list.Add (line);
        keyword = Keyword.branch;

      } else if (line.Equals (Keyword.quest)) {
        keyword = Keyword.quest;

        // The six lines after quest are read directly, blank or not. Three go to questYet,
        // interleaved with quest, branch0 and branch1 markers, and then one each goes to drop,
        // success and fail. Later plain lines under quest are ignored.
        questYet = new string[]{
          string.Format("c{0} < {1}", heroID, reader.ReadLine()),
            Keyword.quest,
            string.Format("{0}0", Keyword.branch),
            string.Format("c{0} < {1}", heroID, reader.ReadLine()),
            string.Format("{0}1", Keyword.branch),
            string.Format("c{0} < {1}", heroID, reader.ReadLine())

        };

        questDrop = new string[]{
          string.Format("c{0} < {1}", heroID, reader.ReadLine()),
        };

        questSuccess = new string[]{
          string.Format("c{0} < {1}", heroID, reader.ReadLine()),
        };

        questFail = new string[]{
          string.Format("c{0} < {1}", heroID, reader.ReadLine()),
        };

      } else {
        if (keyword.Equals (Keyword.tweet) && !isLove) {
          tweet.Add (new List<string>(){ string.Format ("c{0} < {1}", heroID, line) });
        } else if (keyword.Equals (Keyword.love) && isLove) {
          tweet.Add (new List<string>(){ string.Format ("c{0} < {1}", heroID, line) });
        } else if (keyword.Equals (Keyword.advice)) {
          list.Add (string.Format ("c{0} < {1}", heroID, line));
        } else if (keyword.Equals (Keyword.fork)) {
          list.Add (line);
        } else if (keyword.Equals (Keyword.branch)) {
           list.Add (string.Format ("c{0} < {1}", heroID, line));
        }
      }

    }
  }

  public string[] Script() {
    if (heroID == store.HeroQuest) {
      if(store.Quest == StoreQuestState.Yet) {
        return questYet;
      } else if(store.Drop.Length > 0) {
        return questDrop;
      } else if(store.Quest == StoreQuestState.Success) {
        return questSuccess;
      } else {
        return questFail;
      }


    } else {
      // Random.Range with int bounds excludes the maximum, so any index from 0 to Count - 1 can be
      // picked; the quest arrays, by contrast, are the same instances on every call.
      return tweet[Random.Range(0, tweet.Count)].ToArray();
    }
  }

  public string[] Advice() {
    return advice[Random.Range(0, advice.Count)].ToArray();
  }
}
}

/*
 * Wraps a single Store save object in a ScriptableObject asset. The private store property loads
 * that object lazily from JSON in PlayerPrefs on first use. The read-only accessors expose its
 * fields, and most operation methods change it and then call Save to write the whole object back
 * as JSON. Random choices are passed into Store as a delegate that returns a value from zero up
 * to, but not including, its argument. All state lives in the one cached instance, so every
 * accessor and operation sees the same data until Reset replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tavern.Common
{
    [CreateAssetMenu()]
    public class StoreSO : ScriptableObject
    {
        /// <summary>
        /// PlayerPrefs key under which the whole store is kept as one JSON string.
        /// </summary>
        private static string key = "tavern_store";
        /// <summary>
        /// Cached instance; it stays null until the store property first loads or creates it, and
        /// Reset replaces it.
        /// </summary>
        private Store store_;
        private Store store
        {
            get
            {
                if (store_ == null)
                {
                    var json = PlayerPrefs.GetString(key);
                    // GetString returns an empty string when the key is absent, so a first run
                    // builds a fresh Store and calls Init instead of parsing.
                    if (json.Length == 0) { store_ = new Store(); store_.Init(); }
                    else store_ = JsonUtility.FromJson<Store>(json);
                }
                return store_;
            }
        }

        void OnDisable()
        {
        }

        // Accessors

        public int Money
        {
            get { return store.Money; }
        }

        public int Grade
        {
            get { return store.Grade; }
        }

        public int Turn
        {
            get { return store.Turn; }
        }

        public long StepAt
        {
            get { return store.StepAt; }
        }

        public StoreHero[] Hero
        {
            get { return store.Hero; }
        }

        public int HeroQuest
        {
            get { return store.HeroQuest; }
        }

        public int HeroOffense
        {
            get { return store.HeroOffense; }
        }

        public int HeroDefense
        {
            get { return store.HeroDefense; }
        }

        public StoreQuestState Quest
        {
            get { return store.Quest; }
        }

        public int[] Drop
        {
            get { return store.Drop; }
        }

        public int[] Story
        {
            get { return store.Story; }
        }

        public int[] Material
        {
            get { return store.Material; }
        }

        public bool[] Dungeon
        {
            get { return store.Dungeon; }
        }

        public bool[] Recipe
        {
            // Named Recipe here but backed by the store's Cook flags.
            get { return store.Cook; }
        }

        public IEnumerable<bool> Memory
        {
            // Turns each stored count into a flag, so any value above zero reads as true; the
            // sequence is evaluated again on each enumeration.
            get { return store.Memory.Select(e => e > 0); }
        }

        public int[] LoveMap
        {
            get { return store.LoveMap(); }
        }

        public int Tutorial
        {
            get { return store.Tutorial; }
        }

        public bool AdCoupon
        {
            // True while the current time is within 604800 (60*60*24*7) units of AdCouponAt; if
            // Util.Now counts seconds, that is seven days after the coupon was granted.
            get { return Util.Now < store.AdCouponAt + 60 * 60 * 24 * 7; }
        }

        public bool BeerCoupon
        {
            // Only the value 1 counts as claimed.
            get { return store.BeerCoupon == 1; }
        }

        public bool Review
        {
            get { return store.Review == 1; }
        }

        // Operation

        public bool CanStep
        {
            get { return store.CanStep(Util.Now); }
        }

        public bool CheckStep()
        {
            // Returns false with no change and no save when stepping is not allowed at the current
            // time.
            if (!CanStep) return false;

            // Unity's integer Random.Range excludes its upper bound, so the delegate yields 0 to
            // e-1.
            store.Step(Util.Now, e => UnityEngine.Random.Range(0, e));
            Save();
            return true;
        }

        public int QuestComplete(int chief, int buddy, Dungeon dungeon, Cook cook)
        {
            store.QuestComplete(new Couple(chief, buddy), dungeon, cook, e => UnityEngine.Random.Range(0, e));
            Save();
            // The fee is read after QuestComplete has run and been saved, so it reflects the
            // updated store.
            return store.QuestFee(cook);
        }

        public AttackResult Attack()
        {
            // Index of the offense/defense pair among pairs of six heroes; its memory slot is the
            // last of a block of five, so index 0 gives key 4 and index 2 gives key 14.
            var couple = new Couple(store.HeroOffense, store.HeroDefense).IndexIn(6);
            var memoryKey = ((couple + 1) * 5) - 1;
            if (store.Memory[memoryKey] == 0)
            {
                // Only a memory not yet seen is announced through the toast; this method does not
                // mark the memory itself.
                global::Tavern.Tavern.ToastGO.Memory = memoryKey;
            }

            var result = store.Attack(e => UnityEngine.Random.Range(0, e));
            Save();

            return result;
        }

        public int Upgrade()
        {
            var r = store.Upgrade(e => UnityEngine.Random.Range(0, e));
            Save();
            return r;
        }

        public void SetHeroName(int heroID, string name)
        {
            store.SetHeroName(heroID, name);
            Save();
        }

        public void SetHeroTw(int heroID, SNSUser user)
        {
            // With a user, the name, id and icon are copied from the account; with null, the id
            // and icon are cleared but the hero keeps its current name.
            if (user != null)
            {
                store.Hero[heroID].Name = user.Name;
                store.Hero[heroID].TwID = user.ID;
                store.Hero[heroID].IconURL = user.LargeIcon;
            }
            else
            {
                store.Hero[heroID].TwID = 0;
                store.Hero[heroID].IconURL = string.Empty;
            }
            Save();
        }

        public void Unlock(Cook cook)
        {
            store.Unlock(cook);
            Save();
        }

        public void Unlock(Dungeon dgn)
        {
            store.Unlock(dgn);
            Save();
        }

        public void BuyDrop(List<Material> materials)
        {
            store.BuyDrop(materials);
            Save();
        }

        public void ForceStep()
        {
            // Sets StepAt to zero without saving, so the change reaches PlayerPrefs only when a
            // later operation calls Save.
            store.StepAt = 0;
        }

        public void ForceQuest(int heroID)
        {
            store.HeroQuest = heroID;
            store.Hero[heroID].State = StoreHeroState.Attend;
            Save();
        }

        public void SetAdCoupon(long at)
        {
            store.AdCouponAt = at;
            Save();
        }

        public void SetBeerCoupon()
        {
            store.BeerCoupon = 1;
            // unlock beer
            store.Cook[19] = true;
            // +2 beer
            store.Material[1] += 2;
            Save();
        }

        public void AddMoney(int money)
        {
            // Does not save; the added money is kept only if a later Save runs.
            store.Money += money;
        }
        public void RivalDone(int heroID)
        {
            store.Hero[heroID].Rival = 1;
            // Rival memories come after all the story memory blocks: with 15 Story entries, hero 2
            // maps to 15*5+2 = 77.
            var memoryKey = store.Story.Length * 5 + heroID;
            if (store.Memory[memoryKey] == 0)
            {
                global::Tavern.Tavern.ToastGO.Memory = memoryKey;
            }
            // Marked seen after the check, so the toast fires only the first time.
            store.Memory[memoryKey] = 1;
            Save();
        }

        public string HeroName(int heroID)
        {
            return Hero[heroID].Name;
        }

        public string HeroIcon(int heroID)
        {
            // Chooses by parity alone: hero 3 gives Icon/1 and hero 4 gives Icon/0.
            return string.Format("Icon/{0}", heroID % 2);
        }

        public void StepTutorial()
        {
            // Tutorial counts up, and the two properties below read 1 as the quest stage and 2 as
            // finished.
            store.Tutorial += 1;
            Save();
        }

        public bool TutorialQuest { get { return store.Tutorial == 1; } }

        public bool TutorialDone { get { return store.Tutorial == 2; } }

        public void NewGame()
        {
            store.NewGame();
            Save();
        }
        
        public void ReviewDone()
        {
            store.Review = 1;
            Save();
        }

        public void Save()
        {
            // Serialises the entire store on each call and makes PlayerPrefs write it to storage.
            PlayerPrefs.SetString(key, JsonUtility.ToJson(store));
            PlayerPrefs.Save();
        }

        // For test
        public void Reset()
        {
            // Insteaf of PlayerPrefs.DeleteAll()
            store_ = new Store();
            // Replaces the cached store with a freshly initialised one without saving, so
            // PlayerPrefs keeps the old data until the next Save overwrites it.
            store_.Init();
        }
    }
}

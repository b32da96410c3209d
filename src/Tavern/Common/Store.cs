/*
 * Holds a save's tavern state and the turn rules for six heroes: their pairwise stories,
 * materials, money and unlocks. Each pair of heroes is a Couple whose index 0–14 selects a slot in
 * Story and a block of five slots in Memory. A story at 5 or more marks the pair as lovers in
 * LoveMap, which limits quest and attack selection. Step advances a turn once CanStep allows it,
 * choosing the attack pair, the quest hero and who attends. QuestComplete, Attack, Upgrade, Unlock
 * and BuyDrop apply player actions to the same fields, with randomness supplied by the passed rand
 * function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tavern.Ralvaro;
using UnityEngine;

namespace Tavern.Common
{
    public class Store
    {
        public int Money;
        public int Turn;
        /// <summary>
        /// Time of the last Step; CanStep compares against it.
        /// </summary>
        public long StepAt;
        public StoreHero[] Hero;
        public int Grade = 1;
        public StoreQuestState Quest;
        public int[] Story;
        public int[] Material;
        public bool[] Dungeon;
        public bool[] Cook;
        /// <summary>
        /// Hero indices; -1 means no hero is in that role.
        /// </summary>
        public int HeroQuest = -1;
        public int HeroOffense = -1;
        public int HeroDefense = -1;
        public int[] Memory;
        public int Tutorial;
        public long AdCouponAt;
        public int BeerCoupon;
        public int Review;
        /// <summary>
        /// Material IDs dropped by the last quest; Step clears them and BuyDrop removes the ones
        /// that are bought.
        /// </summary>
        public int[] Drop = new int[0];
        public void Init()
        {
            // Six heroes, which matches the Couple.All(6) pairs used throughout.
            this.Hero = Enumerable.Range(0, 6).Select(_ => new StoreHero()).ToArray();

            this.Story = new int[15];
            this.Material = new int[22];
            this.Dungeon = new bool[5];
            this.Cook = new bool[20];
            // 15 stories times 5 stage slots, plus 6, gives 81 entries; a stage's slot is story *
            // 5 + stage.
            this.Memory = new int[this.Story.Length * 5 + 6];

            this.Money = 0;
            this.Hero[0].State = StoreHeroState.Attend;
            this.Hero[1].State = StoreHeroState.Attend;
            this.Dungeon[0] = true;
            this.Cook[0] = true;
            this.HeroQuest = 1;
        }
        /// <summary>
        /// Resets the grade, turn, stories, love and hero states. Money, materials, Memory,
        /// unlocks, names and icons are kept.
        /// </summary>
        public void NewGame()
        {
            this.Grade = 1;
            this.Turn = 0;
            this.StepAt = 0;
            for (var i = 0; i < this.Story.Length; i++)
            {
                this.Story[i] = 0;
            }
            foreach (var hero in this.Hero)
            {
                hero.State = StoreHeroState.Lock;
                hero.Rival = 0;
                for (var i = 0; i < hero.Love.Length; i++)
                {
                    hero.Love[i] = 0;
                }
            }
            this.Hero[0].State = StoreHeroState.Attend;
            this.Hero[1].State = StoreHeroState.Attend;
        }

        public bool CanStep(long now)
        {
            // Steps are allowed only strictly more than 3600 after StepAt; with StepAt 0, the
            // first step needs now > 3600.
            return now > this.StepAt + 3600;
        }

        public void Step(long now, Func<int, int> rand)
        {
            this.Turn++;
            this.StepAt = now;
            this.StepHero(rand);
            this.Quest = StoreQuestState.Yet;
            this.Drop = new int[0];
        }

        public void StepHero(Func<int, int> rand)
        {
            // The attack pair must be chosen first, because questCouple excludes HeroOffense and
            // HeroDefense.
            this.SetAttackHero(rand);

            // cp
            var cp = this.questCouple(rand);
            if (cp != null)
            {
                this.HeroQuest = rand.Invoke(2) == 0 ? cp.Chief : cp.Buddy;
            }
            else
            {
                this.HeroQuest = -1;
                var tou = this.Grade - 1;
                if (tou < ShopItem.Tavern.Length && ShopItem.Tavern[tou].Price > this.Money)
                {
                    // With no quest available, money is raised to at least the price Upgrade will
                    // charge at the current grade. Example: Grade 2, a Tavern[1] price of 500 and
                    // 300 money gives 500.
                    this.Money = ShopItem.Tavern[tou].Price;
                }
            }
            // absent/attend
            var attendable = Util.Shuffle(this.Hero.Where(e => e.Exist()).ToList(), rand);
            var lmap = this.LoveMap();
            var num = rand.Invoke(5) + 2;
            foreach (var hero in attendable)
            {
                var i = Array.IndexOf(this.Hero, hero);
                // Lovers and the attack pair attend without using a slot.
                if (lmap[i] != -1 || i == this.HeroOffense || i == this.HeroDefense)
                {
                    hero.State = StoreHeroState.Attend;
                }
                else if (cp != null && (i == cp.Chief || i == cp.Buddy) || num > 0)
                {
                    hero.State = StoreHeroState.Attend;
                    num--;
                }
                else
                {
                    hero.State = StoreHeroState.Absent;
                }
            }
        }

        public void SetAttackHero(Func<int, int> rand)
        {
            var couple = this.AttackCouple(rand);
            if (couple != null)
            {
                // The hero who loves the other more attacks; on a tie, the lower index (Chief)
                // attacks.
                if (this.Hero[couple.Chief].Love[couple.Buddy] >= this.Hero[couple.Buddy].Love[couple.Chief])
                {
                    this.HeroOffense = couple.Chief;
                    this.HeroDefense = couple.Buddy;
                }
                else
                {
                    this.HeroOffense = couple.Buddy;
                    this.HeroDefense = couple.Chief;
                }
            }
            else
            {
                this.HeroOffense = -1;
                this.HeroDefense = -1;
            }
        }

        public Couple AttackCouple(Func<int, int> rand)
        {
            // Attacks happen only from grade 6 onward.
            if (this.Grade < 6)
            {
                return null;
            }
            var choice = this.AttackCouples().ToList();
            if (choice.Count <= 0)
            {
                return null;
            }
            return Util.Shuffle(choice, rand).First();
        }

        public IEnumerable<Couple> AttackCouples()
        {
            return Couple.All(6).Where(e =>
            {
                if (!this.Hero[e.Chief].Exist())
                {
                    return false;
                }
                if (!this.Hero[e.Buddy].Exist())
                {
                    return false;
                }
                // Eligible pairs have a story at exactly stage 4, and neither hero is already
                // paired as lovers.
                if (this.Story[e.IndexIn(6)] != 4)
                {
                    return false;
                }
                var l = this.LoveMap();
                if (l[e.Chief] != -1)
                {
                    return false;
                }
                if (l[e.Buddy] != -1)
                {
                    return false;
                }
                return true;
            });
        }

        private Couple questCouple(Func<int, int> rand)
        {
            var loveMap = this.LoveMap();
            // Candidates have both heroes alive and unlocked, neither already a lover, neither in
            // the attack pair, and a story below 4.
            var choice = Couple.All(6).Where(e =>
                this.Hero[e.Chief].Exist() && this.Hero[e.Buddy].Exist()
                && loveMap[e.Chief] == -1
                && loveMap[e.Buddy] == -1
                && e.Chief != this.HeroOffense
                && e.Chief != this.HeroDefense
                && e.Buddy != this.HeroOffense
                && e.Buddy != this.HeroDefense
                && this.Story[e.IndexIn(6)] < 4
            );
            if (choice.Count() == 0)
            {
                return null;
            }
            // Prefers the most advanced stories: with stages 1, 3 and 3, one of the two pairs at
            // stage 3 is picked at random.
            var max = choice.Max(e => this.Story[e.IndexIn(6)]);
            var near = choice.Where(e => this.Story[e.IndexIn(6)] >= max);
            if (near.Count() == 0)
            {
                return null;
            }
            return near.ToArray()[rand.Invoke(near.Count())];
        }

        public void QuestComplete(Couple couple, Dungeon dungeon, Cook cook, Func<int, int> rand)
        {
            var sucRate = this.SuccessRate(couple, dungeon, cook);
            // sucRate is read as a percentage against rand(100).
            var suc = sucRate > rand.Invoke(100);
            this.Quest = suc ? StoreQuestState.Success : StoreQuestState.Fail;
            var story = couple.IndexIn(6);
            // Marks the memory of the current stage before advancing; story 7 at stage 2 sets
            // Memory[37] and moves to stage 3. The story advances whether or not the quest
            // succeeds.
            this.Memory[story * 5 + this.Story[story]] = 1;
            this.Story[story]++;
            if (suc)
            {
                // Each hero's love toward the other grows by the dungeon's power plus the cook
                // power for that hero.
                this.Hero[couple.Chief].Love[couple.Buddy] += dungeon.Power + this.CookPower(cook, couple.Chief);
                this.Hero[couple.Buddy].Love[couple.Chief] += dungeon.Power + this.CookPower(cook, couple.Buddy);
            }
            // A success adds three extra drops.
            var drop = 1 + rand.Invoke(1) + (suc ? 3 : 0);
            this.Drop = new int[drop];
            for (var i = 0; i < drop; i++)
            {
                this.Drop[i] = MaterialDrop.Lottery(dungeon.ID, rand);
            }
            this.Money += this.QuestFee(cook);
            // Uses one unit per recipe entry, so a repeated material is used once for each time it
            // appears.
            foreach (var mt in cook.Material)
            {
                this.Material[mt]--;
            }
        }

        /// <summary>
        /// Starts from the dungeon rate and adds or subtracts the cook bonus for each hero in the
        /// like or dislike lists, with no clamping. Example: rate 50 and bonus 10, with the Chief
        /// liked and the Buddy disliked, gives 50; with both liked it gives 70.
        /// </summary>
        public int SuccessRate(Couple couple, Dungeon dungeon, Cook cook)
        {
            var r = dungeon.Rate;
            foreach (var like in cook.Like)
            {
                r += like == couple.Chief ? cook.Bonus : 0;
                r += like == couple.Buddy ? cook.Bonus : 0;
            }
            foreach (var dislike in cook.Dislike)
            {
                r -= dislike == couple.Chief ? cook.Bonus : 0;
                r -= dislike == couple.Buddy ? cook.Bonus : 0;
            }
            return r;
        }

        public int CookPower(Cook cook, int hero)
        {
            var r = cook.Power;
            r += cook.Like.Contains(hero) ? cook.Bonus : 0;
            r -= cook.Dislike.Contains(hero) ? cook.Bonus : 0;
            return r;
        }

        public int QuestFee(Cook cook)
        {
            return 1000 + cook.Fee;
        }

        public AttackResult Attack(Func<int, int> rand)
        {
            var s = this.HeroOffense;
            var e = this.HeroDefense;
            // The chance of success is the defender's love toward the attacker, read as a
            // percentage against rand(100).
            var r = rand.Invoke(100) < this.Hero[e].Love[s];
            if (r)
            {
                // Stage 5 makes the pair lovers in LoveMap. A failed attack kills the attacker
                // instead.
                this.Story[new Couple(this.HeroOffense, this.HeroDefense).IndexIn(6)] = 5;
            }
            else
            {
                this.Hero[s].State = StoreHeroState.Dead;
            }
            var story = new Couple(s, e).IndexIn(6);
            // Sets the last slot of the pair's memory block; story 0 sets Memory[4], and story 14
            // sets Memory[74].
            this.Memory[(story + 1) * 5 - 1] = 1;
            // Clearing the roles stops a repeat attack until SetAttackHero picks a pair again.
            this.HeroOffense = -1;
            this.HeroDefense = -1;
            return new AttackResult
            {
                Success = r,
                Offense = s,
                Defense = e,
            };
        }

        /// <summary>
        /// Charges the current grade's Tavern price and raises the grade. It then turns the first
        /// locked hero in a random order into Absent. It returns that hero's index, or -1 when none
        /// is locked.
        /// </summary>
        public int Upgrade(Func<int, int> rand)
        {
            this.Money -= ShopItem.Tavern[this.Grade - 1].Price;
            this.Grade++;
            var n = -1;
            foreach (var hero in Util.RandList(6, rand))
            {
                if (this.Hero[hero].State == StoreHeroState.Lock)
                {
                    this.Hero[hero].State = StoreHeroState.Absent;
                    n = hero;
                    break;
                }
            }
            return n;
        }

        public void Unlock(Cook cook)
        {
            this.Cook[cook.ID] = true;
            this.Money -= cook.Unlock;
        }

        public void Unlock(Dungeon dgn)
        {
            this.Dungeon[dgn.ID] = true;
            this.Money -= dgn.Unlock;
        }

        public void BuyDrop(List<Material> material)
        {
            // Each listed material buys one matching drop if the price fits the current money; an
            // ID listed twice can buy two drops.
            var drop = new List<int>(this.Drop);
            foreach (var mt in material)
            {
                if (mt.Price > this.Money)
                {
                    continue;
                }
                if (drop.Remove(mt.ID))
                {
                    this.Material[mt.ID]++;
                    this.Money -= mt.Price;
                }
            }
            this.Drop = drop.ToArray();
        }

        public void SetHeroName(int heroID, string name)
        {
            this.Hero[heroID].Name = name;
        }

        /// <summary>
        /// Maps each hero to their lover's index, or -1. If a hero has two stories at 5 or more,
        /// the later pair in All order wins.
        /// </summary>
        public int[] LoveMap()
        {
            var m = new int[6];
            for (var i = 0; i < m.Length; i++)
            {
                m[i] = -1;
            }
            foreach (var p in Couple.All(6))
            {
                if (this.Story[p.IndexIn(6)] >= 5)
                {
                    m[p.Chief] = p.Buddy;
                    m[p.Buddy] = p.Chief;
                }
            }
            return m;
        }
    }

    [Serializable]
    public class StoreHero
    {
        public StoreHeroState State;
        public long TwID;
        public string IconURL;
        public int Rival;
        /// <summary>
        /// Love[j] is this hero's love toward hero j.
        /// </summary>
        public int[] Love = new int[6];
        public string Name = string.Empty;

        public bool Exist()
        {
            // Absent and Attend heroes both count as existing.
            return this.State != StoreHeroState.Lock && this.State != StoreHeroState.Dead;
        }

        public bool Dead { get { return this.State == StoreHeroState.Dead; } }
        public bool Lock { get { return this.State == StoreHeroState.Lock; } }
    }

    public class Couple
    {
        public int Chief;
        public int Buddy;
        /// <summary>
        /// Orders the pair so Chief is the lower index; Couple(3,1) gives Chief 1 and Buddy 3.
        /// </summary>
        public Couple(int chief, int buddy)
        {
            if (chief < buddy)
            {
                this.Chief = chief;
                this.Buddy = buddy;
            }
            else
            {
                this.Chief = buddy;
                this.Buddy = chief;
            }
        }

        /// <summary>
        /// Yields length*(length-1)/2 pairs in lexicographic order, which is 15 for six heroes.
        /// </summary>
        public static IEnumerable<Couple> All(int length)
        {
            for (var i = 0; i < length; ++i)
            {
                for (var j = i + 1; j < length; ++j)
                {
                    yield return new Couple(i, j);
                }
            }
        }

        /// <summary>
        /// Returns the pair's position in All order by adding the sizes of the rows before Chief,
        /// then the offset within Chief's row. Example, length 6 and pair (1,3): rows before give
        /// 5, and 3 - 1 - 1 adds 1, so the index is 6.
        /// </summary>
        public int IndexIn(int length)
        {
            var r = 0;
            var current = length - 1;
            for (var i = 0; i < this.Chief; i++)
            {
                r += current;
                current--;
            }
            return r + this.Buddy - this.Chief - 1;
        }
    }
}

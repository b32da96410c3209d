/*
 * Unit tests of Store's rules, run without the engine: no EngineTest base and no Player. The
 * random function first returns 0 for any bound, so every random pick takes the first choice and
 * each result can be traced by hand. story() turns two hero indices into the couple's slot in
 * Story. Each test starts from a fresh store from newStore(), which the other tests show at 1000
 * money and grade 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tavern.Common;
using Xunit;

namespace Tavern.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// A random source that answers 0 for any bound, so each random choice is the first one.
        /// </summary>
        static readonly Func<int, int> first = n => 0;
        /// <summary>
        /// A dungeon with an 80 success rate and power 10; the power shows up in the love gained on
        /// success.
        /// </summary>
        static readonly Dungeon meadow = new Dungeon { ID = 0, Rate = 80, Power = 10 };

        static Store newStore()
        {
            var s = new Store();
            s.Init();
            return s;
        }

        static int story(int a, int b)
        {
            // Couples are indexed over six heroes: (1,0) gives 0, (1,2) gives 5 and (4,5) gives
            // 14, for 15 couples in all.
            return new Couple(a, b).IndexIn(6);
        }

        [Fact]
        public void StepStartsADayWithAQuestHeroFromTheFurthestCouple()
        {
            var s = newStore();
            // Hero 2 is absent, and the couple (1,2) is at story 2, the furthest along.
            s.Hero[2].State = StoreHeroState.Absent;
            s.Story[story(1, 2)] = 2;
            // Step needs more than 3600 after the fresh store's step time: 3600 is refused and
            // 3601 is allowed.
            Assert.False(s.CanStep(3600));
            Assert.True(s.CanStep(3601));

            // Steps at time 5000, so StepAt becomes 5000 and Turn becomes 1.
            s.Step(5000, first);

            Assert.Equal(1, s.Turn);
            Assert.Equal(5000, s.StepAt);
            Assert.Equal(StoreQuestState.Yet, s.Quest);
            Assert.Empty(s.Drop);
            // (1,2) is furthest along; rand 0 picks its chief.
            Assert.Equal(1, s.HeroQuest);
            // The step brings the absent hero 2 back.
            Assert.Equal(StoreHeroState.Attend, s.Hero[2].State);
            // Hero 3, never revealed, stays locked.
            Assert.Equal(StoreHeroState.Lock, s.Hero[3].State);
        }

        [Fact]
        public void StepWithoutAQuestCoupleRaisesMoneyToTheNextUpgrade()
        {
            var s = newStore();
            // Story 4 leaves couple (0,1) out of quests, so no quest hero is chosen.
            s.Story[story(0, 1)] = 4;

            s.Step(5000, first);

            Assert.Equal(-1, s.HeroQuest);
            // Money is raised to the price of the first tavern upgrade.
            Assert.Equal(ShopItem.Tavern[0].Price, s.Money);
        }

        [Fact]
        public void StepAtGradeSixSetsTheMoreLovingHeroOfAReadyCoupleToConfess()
        {
            var s = newStore();
            // At grade 6, couple (0,1) at story 4 is ready to confess. Hero 1 loves hero 0 at 50
            // against 10 the other way, so hero 1 is the offense.
            s.Grade = 6;
            s.Hero[2].State = StoreHeroState.Absent;
            s.Story[story(0, 1)] = 4;
            s.Hero[1].Love[0] = 50;
            s.Hero[0].Love[1] = 10;

            s.Step(5000, first);

            Assert.Equal(1, s.HeroOffense);
            Assert.Equal(0, s.HeroDefense);
            Assert.Equal(-1, s.HeroQuest);
            Assert.Equal(StoreHeroState.Attend, s.Hero[0].State);

            // With love equal at 50 both ways, the random 0 picks hero 0 as the offense.
            s.Hero[0].Love[1] = 50;
            s.SetAttackHero(first);
            Assert.Equal(0, s.HeroOffense);
        }

        [Fact]
        public void QuestSuccessRaisesLoveAndStoryAndDropsFourMaterials()
        {
            var s = newStore();
            // One unit of material 2, which the cook uses up on the quest.
            s.Material[2] = 1;
            var cook = new Cook { ID = 0, Power = 5, Bonus = 10, Fee = 100, Material = new[] { 2 }, Like = new[] { 0 }, Dislike = new[] { 1 } };

            // Love gained on success is the dungeon power plus the cook power, plus the cook bonus
            // for a hero it likes or minus it for one it dislikes. Hero 0 gets 10+5+10 and hero 1
            // gets 10+5-10. Money goes from 1000 to 1100 with the 100 fee.
            s.QuestComplete(new Couple(1, 0), meadow, cook, first);

            Assert.Equal(StoreQuestState.Success, s.Quest);
            Assert.Equal(1, s.Story[0]);
            Assert.Equal(1, s.Memory[0]);
            Assert.Equal(10 + 5 + 10, s.Hero[0].Love[1]);
            Assert.Equal(10 + 5 - 10, s.Hero[1].Love[0]);
            // Four drops, each material 0 because the random function gives 0.
            Assert.Equal(new[] { 0, 0, 0, 0 }, s.Drop);
            Assert.Equal(1100, s.Money);
            Assert.Equal(0, s.Material[2]);

            // A second success on couple 0 moves it to story 2 and sets memory slot 1. Memory
            // holds five slots per couple: couple c at story s uses c*5+s-1.
            s.QuestComplete(new Couple(0, 1), meadow, cook, first);
            Assert.Equal(1, s.Memory[1]);
            Assert.Equal(2, s.Story[0]);
        }

        [Fact]
        public void QuestFailureAdvancesTheStoryButNotLoveAndDropsOne()
        {
            var s = newStore();
            // A 0 rate makes failure certain.
            var hard = new Dungeon { ID = 4, Rate = 0, Power = 30 };

            // Cook.Empty stands for no dish, and the money stays at 1000.
            s.QuestComplete(new Couple(0, 2), hard, Cook.Empty, first);

            Assert.Equal(StoreQuestState.Fail, s.Quest);
            Assert.Equal(1, s.Story[story(0, 2)]);
            Assert.Equal(0, s.Hero[0].Love[2]);
            Assert.Single(s.Drop);
            Assert.Equal(1000, s.Money);
        }

        [Fact]
        public void SuccessRateAddsLikedAndTakesDislikedBonuses()
        {
            var s = newStore();
            var cook = new Cook { Bonus = 15, Like = new[] { 0, 1 }, Dislike = new[] { 1 } };
            // 80 from the dungeon, +15 because hero 0 is liked, +15 because hero 1 is liked, and
            // -15 because hero 1 is also disliked, gives 95.
            Assert.Equal(80 + 15 + 15 - 15, s.SuccessRate(new Couple(0, 1), meadow, cook));
        }

        [Fact]
        public void AttackSuccessPairsTheCoupleAndFailureKillsTheOffense()
        {
            var s = newStore();
            s.HeroOffense = 1;
            s.HeroDefense = 0;
            // Hero 0 loves hero 1 at 30, which the attack's roll is compared against.
            s.Hero[0].Love[1] = 30;

            // A roll of 29 wins against love 30. Couple 0 jumps to story 5 with memory slot 0*5+4
            // = 4, and the two heroes are paired in LoveMap.
            var won = s.Attack(n => 29);

            Assert.True(won.Success);
            Assert.Equal(5, s.Story[0]);
            Assert.Equal(1, s.Memory[4]);
            Assert.Equal(new[] { 1, 0, -1, -1, -1, -1 }, s.LoveMap());
            // The offense is cleared to -1 after the attack.
            Assert.Equal(-1, s.HeroOffense);

            s.HeroOffense = 2;
            s.HeroDefense = 3;
            // A roll of 0 loses, and the offense hero dies.
            var lost = s.Attack(n => 0);

            Assert.False(lost.Success);
            Assert.Equal(2, lost.Offense);
            Assert.True(s.Hero[2].Dead);
            // A failed confession sets the last of the couple's five memory slots.
            Assert.Equal(1, s.Memory[(story(2, 3) + 1) * 5 - 1]);
        }

        [Fact]
        public void UpgradeChargesTheGradeAndRevealsALockedHeroUntilNoneIsLeft()
        {
            var s = newStore();
            // Enough money for all five upgrades.
            s.Money = 100000;
            var revealed = new List<int>();
            for (var i = 0; i < 5; i++)
            {
                revealed.Add(s.Upgrade(first));
            }
            // Five upgrades take grade 1 to 6 and charge the first five tavern prices.
            Assert.Equal(6, s.Grade);
            Assert.Equal(100000 - ShopItem.Tavern.Take(5).Sum(e => e.Price), s.Money);
            // The first four upgrades each reveal one of heroes 2 to 5; the fifth finds none left
            // and gives -1.
            Assert.Equal(new[] { 2, 3, 4, 5 }, revealed.Take(4).OrderBy(e => e));
            Assert.Equal(-1, revealed[4]);
            Assert.All(s.Hero, h => Assert.True(h.Exist()));
        }

        [Fact]
        public void BuyDropTakesOnlyDroppedAndAffordableMaterials()
        {
            var s = newStore();
            s.Money = 100;
            // The drops hold material 3 twice and material 8 once.
            s.Drop = new[] { 3, 8, 3 };
            var milk = new Material { ID = 3, Price = 40 };
            var boar = new Material { ID = 8, Price = 120 };
            var bread = new Material { ID = 0, Price = 10 };

            // Goes down the list in order: boar (120) cannot be afforded at 100; milk takes one
            // dropped 3 (100 to 60); bread was never dropped; the second milk takes the other 3
            // (60 to 20). Only 8 is left in Drop.
            s.BuyDrop(new List<Material> { boar, milk, bread, milk });

            Assert.Equal(2, s.Material[3]);
            Assert.Equal(0, s.Material[8]);
            Assert.Equal(0, s.Material[0]);
            Assert.Equal(20, s.Money);
            Assert.Equal(new[] { 8 }, s.Drop);
        }

        [Fact]
        public void CouplesAreIndexedInTheOrderOfAll()
        {
            // The examples show the index order over six heroes.
            Assert.Equal(0, new Couple(1, 0).IndexIn(6));
            Assert.Equal(5, new Couple(1, 2).IndexIn(6));
            Assert.Equal(14, new Couple(4, 5).IndexIn(6));
            // All(6) gives the couples in index order, 0 to 14.
            Assert.Equal(Enumerable.Range(0, 15), Couple.All(6).Select(e => e.IndexIn(6)));
        }

        [Fact]
        public void NewGameKeepsMemoriesAndMoneyButLocksTheHeroes()
        {
            var s = newStore();
            s.Grade = 4;
            s.Money = 700;
            s.Memory[3] = 1;
            s.Story[2] = 3;
            s.Hero[4].State = StoreHeroState.Dead;

            // NewGame returns to grade 1 and clears stories, but keeps money and memories. The
            // dead hero 4 is locked again, and hero 1 still attends.
            s.NewGame();

            Assert.Equal(1, s.Grade);
            Assert.Equal(700, s.Money);
            Assert.Equal(1, s.Memory[3]);
            Assert.Equal(0, s.Story[2]);
            Assert.Equal(StoreHeroState.Lock, s.Hero[4].State);
            Assert.Equal(StoreHeroState.Attend, s.Hero[1].State);
        }
    }
}

/*
 * Tests EVREVEL's starter and Mana cards one by one. Each combat's draw pile and hand are moved to
 * the discard pile, so only the named cards are in hand and draws cannot bring others. Ready sets
 * up the fight; Hand deals a fresh hand and Mlml mid-test, often after a turn end. SetHp puts a
 * creature at an exact HP with one hit. After each play the tests check Mana, HP, block, energy,
 * powers and pile contents.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>The starter and mana cards, played from the hand in a combat as example/ starts one.</summary>
public class StarterManaCardTests : GameTest
{
    /// <summary>A fight (monsters as name:hp:damage, space-separated), its draw pile and hand discarded, that much Mlml and only the named cards in hand.</summary>
    private void Ready(string monsters, int mana, params string[] cards)
    {
        // Monsters come as one space-separated string and are passed to Fight one by one.
        Fight(monsters.Split(' '));
        // ToList copies the pile first, so the loop does not enumerate the pile while moving cards
        // out of it.
        foreach (var card in Piles.Draw.Cards.ToList()) CardCmd.Discard(new ThrowingPlayerChoiceContext(), card);
        Hand(mana, cards);
    }

    /// <summary>The hand goes to the discard pile; then that much Mlml and the named cards in hand.</summary>
    private void Hand(int mana, params string[] cards)
    {
        // The hand is emptied before Mlml is set and the cards are added, so only the named cards
        // remain.
        foreach (var card in Piles.Hand.Cards.ToList()) CardCmd.Discard(new ThrowingPlayerChoiceContext(), card);
        Do($"power player Mlml {mana}");
        foreach (var card in cards) Do("card " + card);
    }

    private static void SetHp(Creature creature, int hp) =>
        CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), creature, creature.CurrentHp - hp, ValueProp.Unblockable | ValueProp.Unpowered, null, null).Wait();

    [Fact]
    public void MldjDeals7AndUpgraded10()
    {
        Ready("Slime:50:0", 0, "Mldj", "Mldj +");
        Play("Mldj", "0");
        // Mldj takes 7 (50 to 43), and the "+" upgraded copy takes 10 (43 to 33).
        Assert.Equal(43, Enemy().CurrentHp);
        Play("Mldj", "0");
        Assert.Equal(33, Enemy().CurrentHp);
    }

    [Fact]
    public void MlfyBlocks7AndUpgraded9()
    {
        Ready("Slime:50:0", 0, "Mlfy", "Mlfy +");
        Play("Mlfy");
        // The 9 includes the 2 block given at combat start, so Mlfy adds 7, and the upgraded copy
        // adds 9 for 18.
        Assert.Equal(9, Me.Block);
        Play("Mlfy");
        Assert.Equal(18, Me.Block);
    }

    [Fact]
    public void MllzPaysThreeManaAHit()
    {
        Ready("Slime:100:0", 2, "Mllz");
        // 2 Mana is refused.
        Assert.Contains("refused", Play("Mllz"));
        Do("power player Mlml 10");
        Play("Mllz");
        // With 10 Mana, three 3-Mana payments leave 1, and 24 damage is 8 a hit.
        Assert.Equal((76, 1), (Enemy().CurrentHp, Mana));
    }

    [Fact]
    public void MlmlbfTurnsAllManaIntoStrength()
    {
        Ready("Slime:50:0", 4, "Mlmlbf", "Mlmlbf +");
        Play("Mlmlbf");
        // All 4 Mana becomes 4 Strength and 4 Mlmlbfbnl.
        Assert.Equal((4, 4, 0), (Me.GetPowerAmount<StrengthPower>(), Me.GetPowerAmount<Mlmlbfbnl>(), Mana));
        Play("Mlmlbf");
        // With 0 Mana left, the upgraded copy adds nothing, and only one of the two is exhausted.
        Assert.Equal((4, 4), (Me.GetPowerAmount<StrengthPower>(), Me.GetPowerAmount<Mlmlbfbnl>()));
        Assert.IsType<Mlmlbf>(Assert.Single(Piles.Exhaust.Cards));
    }

    [Fact]
    public void MlzlHealsByTheManaLeft()
    {
        Ready("Slime:50:0", 7, "Mlzl", "Mlzl +");
        SetHp(Me, 50);
        Play("Mlzl");
        // Mlzl spends 3 of 7 Mana and heals 4, the Mana left.
        Assert.Equal((4, 54), (Mana, Me.CurrentHp));
        Do("power player Mlfzjn 1");
        Play("Mlzl");
        // With 1 Mlfzjn, the upgraded copy leaves 1 Mana and heals 2; the two plays use all 3
        // energy.
        Assert.Equal((1, 56, 0), (Mana, Me.CurrentHp, Piles.Energy));
    }

    [Fact]
    public void MlzwGivesMlyqAndFreesYqtxCards()
    {
        Ready("Slime:50:0", 0, "Mlzw", "Mlxj", "Mldj");
        Play("Mlzw");
        Assert.Equal(5, Me.GetPowerAmount<Mlyq>());
        // The hand keeps the order added: Mlxj now costs 0, and Mldj keeps 1.
        Assert.Equal([0, 1], Piles.Hand.Cards.Select(c => c.EnergyCost.GetWithModifiers()));
    }

    [Fact]
    public void MlzytxMarksTheTargetThenStunsIt()
    {
        Ready("Slime:30:0", 0, "Mlzytx");
        Play("Mlzytx", "0");
        // The target takes 5 (30 to 25) and gets 10 Strength and 10 Mlzytxnl.
        Assert.Equal((25, 10, 10), (Enemy().CurrentHp, Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlzytxnl>()));
        Do("end");
        // The turn end clears both and stuns the target.
        Assert.Equal((0, 0, true), (Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlzytxnl>(), Enemy().IsStunned));
    }

    [Fact]
    public void ManaCardsNeedTheirManaLessMlxhtzAndSpendIt()
    {
        Ready("Slime:50:0", 3, "Mldcjb", "Mlyc");
        Assert.Contains("refused: the card's condition is not met", Play("Mldcjb"));
        // A refused play pays nothing: Mana and energy both stay 3.
        Assert.Equal((3, 3), (Mana, Piles.Energy));
        Play("Mlyc");
        Assert.Equal(1, Me.GetPowerAmount<Mlxhtz>());
        Play("Mldcjb");
        // After Mlyc gives 1 Mlxhtz, Mldcjb plays with all 3 Mana and takes 15 (50 to 35).
        Assert.Equal((0, 35, 0), (Mana, Enemy().CurrentHp, Piles.Energy));
        Do("end");
        // Mlxhtz resets to 0 when round 2 begins.
        Assert.Equal((2, 0), (Game.Combat!.State.Round, Me.GetPowerAmount<Mlxhtz>()));
        Hand(0, "Mlyc +");
        Play("Mlyc");
        // The upgraded Mlyc gives 2 Mlxhtz and leaves all 3 energy.
        Assert.Equal((2, 3), (Me.GetPowerAmount<Mlxhtz>(), Piles.Energy));
    }

    [Fact]
    public void CshcmyRecyclesExhaustedCardsAndDraws()
    {
        Ready("Slime:50:0", 1, "Cshcmy");
        var exhausted = Piles.Discard.Cards.Take(2).ToList();
        // Two discarded cards are exhausted directly, so the exhaust pile holds exactly those.
        foreach (var card in exhausted) CardCmd.Exhaust(new ThrowingPlayerChoiceContext(), card).Wait();
        Play("Cshcmy");
        Assert.Equal(0, Mana);
        Assert.Empty(Piles.Exhaust.Cards);
        // Comparing as sets ignores hand order; Cshcmy itself is in neither pile.
        Assert.Equal(exhausted.ToHashSet(), Piles.Hand.Cards.ToHashSet());
    }

    [Fact]
    public void MlczhlTradesSixManaForEnergyAndCards()
    {
        Ready("Slime:50:0", 5, "Mlczhl");
        // 5 Mana is refused; the card needs 6.
        Assert.Contains("refused", Play("Mlczhl"));
        Do("power player Mlml 6");
        Play("Mlczhl");
        // 6 Mana is spent, energy reaches 5, and the hand holds 2 cards.
        Assert.Equal((0, 5, 2), (Mana, Piles.Energy, Piles.Hand.Cards.Count));
    }

    [Fact]
    public void MlcjPaysFifteenManaOrHpAndClearsCurses()
    {
        Ready("A:200:0 B:200:0", 20, "Mlcj");
        Play("Mlcj");
        // 20 Mana pays 15, leaving 5 with HP untouched; both enemies take 66 (200 to 134).
        Assert.Equal((5, 70, 134, 134), (Mana, Me.CurrentHp, Enemy(0).CurrentHp, Enemy(1).CurrentHp));
        // Both starter Mlcs01 cards are exhausted, and no Weak is applied.
        Assert.Equal(2, Piles.Exhaust.Cards.Count(c => c is Mlcs01));
        Assert.False(Me.HasPower<WeakPower>());
        Do("end");
        Hand(9, "Mlcj +");
        Play("Mlcj");
        // With 9 Mana, the upgraded copy takes the missing 15 − 9 = 6 from HP (70 to 64) and takes
        // 99 from enemy 0 (134 to 35).
        Assert.Equal((0, 64, 35), (Mana, Me.CurrentHp, Enemy(0).CurrentHp));
        // Paying with HP also gives 3 each of Vulnerable, Frail and Weak.
        Assert.Equal((3, 3, 3), (Me.GetPowerAmount<VulnerablePower>(), Me.GetPowerAmount<FrailPower>(), Me.GetPowerAmount<WeakPower>()));
    }

    [Fact]
    public void MldcjbHitsAllAndStunsTheLowOnes()
    {
        Ready("A:100:0 B:100:0", 4, "Mldcjb");
        SetHp(Enemy(1), 60);
        Play("Mldcjb");
        // 4 Mana is spent; both enemies take 15.
        Assert.Equal((0, 85, 45), (Mana, Enemy(0).CurrentHp, Enemy(1).CurrentHp));
        // Only the enemy left at 45 is stunned, not the one at 85.
        Assert.Equal((false, true), (Enemy(0).IsStunned, Enemy(1).IsStunned));
    }

    [Fact]
    public void MlfmRaisesMlflDamageAndWaitsForACleanHand()
    {
        Ready("Slime:50:0", 3, "Mlfm", "Mlcs01", "Mldj");
        // Mlfm is refused while Mlcs01 is in hand; playing Mlcs01 first lets it through.
        Assert.Contains("refused", Play("Mlfm"));
        Play("Mlcs01");
        Play("Mlfm");
        Assert.Equal((0, 1), (Mana, Piles.Energy));
        Play("Mldj", "0");
        // Mldj then takes 12 rather than 7, from 50 to 38.
        Assert.Equal(38, Enemy().CurrentHp);
    }

    [Fact]
    public void MlfzRaisesMaxEnergyManaAndHp()
    {
        Ready("Slime:50:0", 0, "Mlfz");
        SetHp(Me, 50);
        Play("Mlfz");
        Assert.Equal(1, Me.GetPowerAmount<Mlfzjn>());
        Do("end");
        // The next turn gives 4 energy, 3 Mana and 1 HP, one more energy and Mana than the usual 3
        // and 2.
        Assert.Equal((4, 3, 51), (Piles.Energy, Mana, Me.CurrentHp));
    }

    [Fact]
    public void MlhylzAddsFreeManaAttacksToTheDrawPile()
    {
        Ready("Slime:50:0", 5, "Mlhylz");
        Play("Mlhylz");
        Assert.Equal(0, Mana);
        // Ready emptied the draw pile, so these three cards are all Mlhylz added.
        Assert.Equal(3, Piles.Draw.Cards.Count);
        Assert.All(Piles.Draw.Cards, c => Assert.Equal((CardType.Attack, true, 0),
            (c.Type, c.Keywords.Contains(MyKeywords.Mltx), c.EnergyCost.GetWithModifiers())));
    }

    [Fact]
    public void MljwUpgradedCostsTwoManaForFiveStacks()
    {
        Ready("Slime:50:0", 2, "Mljw");
        // Plain Mljw is refused at 2 Mana; the upgraded copy plays for 2 and gives 5 Mljwnl.
        Assert.Contains("refused", Play("Mljw"));
        Hand(2, "Mljw +");
        Play("Mljw");
        Assert.Equal((0, 5), (Mana, Me.GetPowerAmount<Mljwnl>()));
    }

    [Fact]
    public void MldjjSpendsTwoManaForFiveStacks()
    {
        Ready("Slime:50:0", 2, "Mldjj");
        Play("Mldjj");
        Assert.Equal((0, 5), (Mana, Me.GetPowerAmount<Mldjjnl>()));
    }

    [Fact]
    public void MllzsjHitsEveryEnemyPerPaymentThenWeakensThem()
    {
        Ready("A:100:0 B:100:0", 10, "Mllzsj");
        Play("Mllzsj");
        // 10 Mana makes three 3-Mana payments, leaving 1, and each payment hits both enemies for 8
        // (100 to 76).
        Assert.Equal((1, 76, 76), (Mana, Enemy(0).CurrentHp, Enemy(1).CurrentHp));
        Assert.All([Enemy(0), Enemy(1)], e => Assert.Equal((3, 3), (e.GetPowerAmount<WeakPower>(), e.GetPowerAmount<VulnerablePower>())));
    }

    [Fact]
    public void MlmlfdExhaustsManaCardsFromDrawForHits()
    {
        Ready("Slime:50:0", 2, "Mlmlfd", "Mldcjb", "Mldcjb");
        // The Mldcjb cards are moved to the draw pile before the play, so Mlmlfd finds them there.
        foreach (var card in Piles.Hand.Cards.OfType<Mldcjb>().ToList()) CardPileCmd.Add(card, PileType.Draw).Wait();
        Play("Mlmlfd", "0");
        // 2 Mana is spent; the target takes 21 (50 to 29), and the exhaust pile then holds 2
        // cards.
        Assert.Equal((0, 29, 2), (Mana, Enemy().CurrentHp, Piles.Exhaust.Cards.Count));
    }

    [Fact]
    public void MlmlsxAddsCszzAndChainsWithMlzssj()
    {
        Ready("A:50:0 B:50:0 C:50:0", 4, "Mlmlsx", "Mlmlsx +");
        Play("Mlmlsx", "0");
        // Targeted at enemy 0, only it takes 9; 2 Mana is spent and 2 Cszz are added.
        Assert.Equal((2, 41, 50, 2), (Mana, Enemy(0).CurrentHp, Enemy(1).CurrentHp, Piles.Draw.Cards.Count(c => c is Cszz)));
        Do("relic Mlzssj");
        Play("Mlmlsx", "1");
        // With Mlzssj obtained mid-combat, the upgraded copy aimed at enemy 1 hits all three for
        // 13 and adds 3 more Cszz.
        Assert.Equal((0, 28, 37, 37, 5), (Mana, Enemy(0).CurrentHp, Enemy(1).CurrentHp, Enemy(2).CurrentHp, Piles.Draw.Cards.Count(c => c is Cszz)));
    }

    [Fact]
    public void MlmpBringsMlmpfsEachTurn()
    {
        Ready("Slime:50:0", 0, "Mlmp");
        Play("Mlmp");
        // Mlmp gives 1 Mlmpcn and uses all 3 energy.
        Assert.Equal((1, 0), (Me.GetPowerAmount<Mlmpcn>(), Piles.Energy));
        Do("end");
        Assert.Single(Piles.Hand.Cards, c => c is Mlmpfs);
    }

    [Fact]
    public void MlmpfsSpendsAllManaForHitsAndBurnsWhenHeld()
    {
        Ready("A:300:0 B:300:0", 3, "Mlmpfs", "Mlmpfs");
        // Strength is put on enemy 0 to show the play removes its powers.
        Do("power 0 StrengthPower 2");
        Play("Mlmpfs");
        // 3 Mana is spent; each enemy takes 264 (300 to 36).
        Assert.Equal((0, 36, 36), (Mana, Enemy(0).CurrentHp, Enemy(1).CurrentHp));
        Assert.Empty(Enemy(0).Powers);
        CreatureCmd.GainBlock(Me, 30, ValueProp.Unpowered, null).Wait();
        Do("end");
        // The second Mlmpfs is held through the turn end: despite 30 added block, HP falls from 70
        // to 3 while the monsters deal 0.
        Assert.Equal(3, Me.CurrentHp);
    }

    [Fact]
    public void MlnsClearsMlyqBeforeGivingMana()
    {
        Ready("Slime:50:0", 0, "Mlns", "Mlns +");
        Do("power player Mlyq 3");
        Play("Mlns");
        // 3 Mlyq is cleared to 0, and 2 Mana is given.
        Assert.Equal((0, 2), (Me.GetPowerAmount<Mlyq>(), Mana));
        Do("power player Mlyq 9");
        Play("Mlns");
        // From 9 Mlyq, the upgraded copy leaves 2, again giving 2 Mana.
        Assert.Equal((2, 2), (Me.GetPowerAmount<Mlyq>(), Mana));
    }

    [Fact]
    public void MlnsxxBlocksAndStoresMlszxx()
    {
        Ready("Slime:50:0", 0, "Mlnsxx", "Mlnsxx +");
        Play("Mlnsxx");
        // The block total is 7, and 3 Mlszxx is stored.
        Assert.Equal((7, 3), (Me.Block, Me.GetPowerAmount<Mlszxx>()));
        Do("power player Mlfzjn 1");
        Play("Mlnsxx");
        // With 1 Mlfzjn, the upgraded copy adds 7 more block and 10 Mlszxx.
        Assert.Equal((14, 13), (Me.Block, Me.GetPowerAmount<Mlszxx>()));
    }

    [Fact]
    public void MlpgDoublesOnALowTarget()
    {
        Ready("Slime:100:0", 3, "Mlpg");
        SetHp(Enemy(), 40);
        Play("Mlpg", "0");
        // At 40 of 100 HP, 3 Mana spent takes the target to 20.
        Assert.Equal((0, 20), (Mana, Enemy().CurrentHp));
        Do("end");
        Hand(3, "Mlpg");
        Play("Mlpg", "0");
        // The next turn's copy kills the 20-HP target.
        Assert.True(Enemy().IsDead);
    }

    [Fact]
    public void MlpzBlocksTheTargetsAttack()
    {
        Ready("Bat:50:6x2 Slime:50:0", 4, "Mlpz", "Mlpz +");
        Play("Mlpz", "0");
        // The Bat's two 6-damage hits give 12 block, for 14 with the starting 2, for 2 Mana.
        Assert.Equal((2, 14), (Mana, Me.Block));
        Play("Mlpz", "1");
        // The Slime deals 0, so the upgraded copy adds no block but still spends 2 Mana and the
        // last energy.
        Assert.Equal((0, 14, 0), (Mana, Me.Block, Piles.Energy));
    }

    [Fact]
    public void MlqygrAutoplaysManaAttacksFromDiscardForFree()
    {
        Ready("Slime:100:0", 5, "Mlqygr", "Mldcjb", "Mldcjb");
        // The starter Mllz is exhausted and the two Mldcjb discarded, so those two are the Mana
        // attacks in the discard pile.
        foreach (var card in Piles.Discard.Cards.OfType<Mllz>().ToList()) CardCmd.Exhaust(new ThrowingPlayerChoiceContext(), card).Wait();
        foreach (var card in Piles.Hand.Cards.OfType<Mldcjb>().ToList()) CardCmd.Discard(new ThrowingPlayerChoiceContext(), card);
        Play("Mlqygr");
        // All 5 Mana is spent; the free plays take 30 (100 to 70), and Mlxhtz ends at 0.
        Assert.Equal((0, 70, 0), (Mana, Enemy().CurrentHp, Me.GetPowerAmount<Mlxhtz>()));
    }

    [Fact]
    public void MlrhfdHitsAndWeakensHarderWithTenManaLeft()
    {
        Ready("Slime:50:0", 12, "Mlrhfd", "Mlrhfd");
        Play("Mlrhfd", "0");
        // From 12 Mana, 10 remain, which gives 10 damage, −10 Strength and 10 Mlgwrh.
        Assert.Equal((10, 40, -10, 10), (Mana, Enemy().CurrentHp, Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlgwrh>()));
        Play("Mlrhfd", "0");
        // With 8 left, the second play gives 5, −5 and 5 more.
        Assert.Equal((8, 35, -15, 15), (Mana, Enemy().CurrentHp, Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlgwrh>()));
    }

    [Fact]
    public void MlsjHitsHarderWithoutBlockAndIgnoresBlock()
    {
        Ready("Slime:50:0", 4, "Mlsj", "Mlsj");
        Play("Mlsj", "0");
        // With no enemy block, Mlsj takes 18.
        Assert.Equal(32, Enemy().CurrentHp);
        CreatureCmd.GainBlock(Enemy(), 10, ValueProp.Unpowered, null).Wait();
        Play("Mlsj", "0");
        // Through 10 block it takes 12 and leaves the block at 10; all 4 Mana is spent.
        Assert.Equal((0, 20, 10), (Mana, Enemy().CurrentHp, Enemy().Block));
    }

    [Fact]
    public void UpgradedMlsjtzPlaysCheaperForMoreMlewhhAndAnExtraTurn()
    {
        Ready("Slime:50:5", 10, "Mlsjtz +", "Mlsjtz");
        Play("Mlsjtz");
        // The upgraded copy spends all 10 Mana, gives 3 Mlewhh and leaves 1 energy.
        Assert.Equal((0, 3, 1), (Mana, Me.GetPowerAmount<Mlewhh>(), Piles.Energy));
        Do("power player Mlml 10");
        // Ten more Mana does not help; the refusal is for energy.
        Assert.Contains("refused: not enough energy", Play("Mlsjtz"));
        Do("end");
        // Round 2 with HP at 70 shows the monster's 5-damage turn was skipped.
        Assert.Equal((2, 70), (Game.Combat!.State.Round, Me.CurrentHp));
    }

    [Fact]
    public void MlsmgtGivesManaForLostHpAndHealsWhenLow()
    {
        Ready("Slime:50:0", 0, "Mlsmgt", "Mlsmgt +");
        SetHp(Me, 35);
        Play("Mlsmgt");
        // At 35 of 70 HP, 5 Mana is given with no heal.
        Assert.Equal((5, 35), (Mana, Me.CurrentHp));
        SetHp(Me, 21);
        Play("Mlsmgt");
        // At 21 HP, the upgraded copy raises Mana to 19 and heals back to 35.
        Assert.Equal((19, 35), (Mana, Me.CurrentHp));
    }

    [Fact]
    public void MlwqdjSpendsMlyqForDamageAllOfItWithMlwqjp()
    {
        Ready("Slime:100:0", 0, "Mlwqdj");
        Do("power player Mlyq 6");
        Play("Mlwqdj", "0");
        // From 6 Mlyq, 4 is spent for 28 damage (100 to 72).
        Assert.Equal((72, 2), (Enemy().CurrentHp, Me.GetPowerAmount<Mlyq>()));
        Do("end");
        Hand(0, "Mlwqdj");
        Do("relic Mlwqjp");
        Do("power player Mlyq 6");
        Play("Mlwqdj", "0");
        // With Mlwqjp, all 6 is spent for 36 (72 to 36).
        Assert.Equal((36, 0), (Enemy().CurrentHp, Me.GetPowerAmount<Mlyq>()));
    }

    [Fact]
    public void MlwxmqDamageGrowsWithMana()
    {
        Ready("Slime:50:0", 11, "Mlwxmq");
        Play("Mlwxmq");
        // 1 of 11 Mana is spent, and 16 damage is dealt.
        Assert.Equal((10, 34), (Mana, Enemy().CurrentHp));
    }

    [Fact]
    public void MlxgjsTurnsNonMlflDrawsIntoMldjlx()
    {
        Ready("Slime:50:0", 0, "Mlxgjs");
        Play("Mlxgjs");
        Assert.Equal(2, Me.GetPowerAmount<Mlwxjynl>());
        Do("end");
        // One Mlwxjynl is used at the turn end.
        Assert.Equal(1, Me.GetPowerAmount<Mlwxjynl>());
        Assert.All(Piles.Hand.Cards, c => Assert.Contains(MyKeywords.Mlfl, c.Keywords));
        // Every drawn card carries Mlfl, and the Mldjlx cards cost 0.
        Assert.Equal(0, Piles.Hand.Cards.OfType<Mldjlx>().First().EnergyCost.GetWithModifiers());
    }

    [Fact]
    public void MlxzdjDealsTheTargetsAttack()
    {
        Ready("Slime:50:14", 4, "Mlxzdj", "Mlxzdj +");
        Play("Mlxzdj", "0");
        // Against a 14-damage monster, the plain copy deals 14.
        Assert.Equal(36, Enemy().CurrentHp);
        Play("Mlxzdj", "0");
        // The upgraded copy deals 21 (36 to 15); the two plays spend all 4 Mana.
        Assert.Equal((0, 15), (Mana, Enemy().CurrentHp));
    }

    [Fact]
    public void MlyzcsLowersMlnl1ButNotBelowOne()
    {
        Ready("Slime:50:0", 8, "Mlyzcs");
        Do("power player Mlnl1 4");
        Play("Mlyzcs");
        // 8 Mana lowers 4 Mlnl1 to 3.
        Assert.Equal((0, 3), (Mana, Me.GetPowerAmount<Mlnl1>()));
        Do("end");
        Hand(8, "Mlyzcs");
        Do("power player Mlnl1 1");
        Play("Mlyzcs");
        // At 1, Mlnl1 stays 1 though the Mana is still spent.
        Assert.Equal((0, 1), (Mana, Me.GetPowerAmount<Mlnl1>()));
    }

    [Fact]
    public void MlcjxtNeedsNoMlyqOrUpgradedClearsThree()
    {
        Ready("Slime:50:0", 0, "Mlcjxt");
        // Plain Mlcjxt is refused with no Mlyq.
        Assert.Contains("refused", Play("Mlcjxt"));
        Hand(0, "Mlcjxt +");
        Do("power player Mlyq 3");
        Play("Mlcjxt");
        // The upgraded copy clears all 3 Mlyq and gives Mlcjxtnl.
        Assert.Equal((0, true), (Me.GetPowerAmount<Mlyq>(), Me.HasPower<Mlcjxtnl>()));
    }

    [Fact]
    public void MlwxzDoublesTheTargetsBleed()
    {
        Ready("Slime:50:0", 0, "Mlwxz");
        Do("power 0 Mllxnl 4");
        Play("Mlwxz", "0");
        // It deals 7 and doubles 4 Mllxnl to 8.
        Assert.Equal((43, 8), (Enemy().CurrentHp, Enemy().GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void MldjlxHitsAndBleeds()
    {
        Ready("Slime:50:0", 0, "Mldjlx", "Mldjlx +");
        Play("Mldjlx", "0");
        // 7 damage and 3 Mllxnl; the upgraded copy adds 10 damage and 5 more.
        Assert.Equal((43, 3), (Enemy().CurrentHp, Enemy().GetPowerAmount<Mllxnl>()));
        Play("Mldjlx", "0");
        Assert.Equal((33, 8), (Enemy().CurrentHp, Enemy().GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void MljdnzTakesAShareOfHpAndGivesBleed()
    {
        Ready("A:100:0 B:100:0", 0, "Mljdnz");
        Play("Mljdnz", "0");
        // 25 of 100 HP is taken, 12 Mllxnl is given, and no Strength is added.
        Assert.Equal((75, 12, 0), (Enemy(0).CurrentHp, Enemy(0).GetPowerAmount<Mllxnl>(), Enemy(0).GetPowerAmount<StrengthPower>()));
        Do("end");
        Hand(0, "Mljdnz +");
        Play("Mljdnz", "1");
        // The upgraded copy takes 35 and gives 11 Mllxnl, leaving 1 energy.
        Assert.Equal((65, 11, 0, 1), (Enemy(1).CurrentHp, Enemy(1).GetPowerAmount<Mllxnl>(), Enemy(1).GetPowerAmount<StrengthPower>(), Piles.Energy));
    }

    [Fact]
    public void MlqzzsCashesInBleedThroughBlock()
    {
        Ready("Slime:50:0", 0, "Mlqzzs");
        Do("power 0 Mllxnl 3");
        CreatureCmd.GainBlock(Enemy(), 10, ValueProp.Unpowered, null).Wait();
        Play("Mlqzzs", "0");
        // 3 Mllxnl is used up for 28 HP damage while the 10 block is untouched.
        Assert.Equal((22, 10, 0), (Enemy().CurrentHp, Enemy().Block, Enemy().GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void MljrfbHitsXTimesAndExhaustsCurses()
    {
        Ready("A:30:0 B:30:0", 0, "Mljrfb", "Mlcs07");
        Do("power player Mlnl1 8");
        Play("Mljrfb");
        // Both enemies take 9 (30 to 21), and all energy is spent.
        Assert.Equal((21, 21, 0), (Enemy(0).CurrentHp, Enemy(1).CurrentHp, Piles.Energy));
        Assert.IsType<Mlcs07>(Assert.Single(Piles.Exhaust.Cards));
        // Mlcs07 is the only card exhausted, and 8 Mlnl1 falls to 4.
        Assert.Equal(4, Me.GetPowerAmount<Mlnl1>());
    }
}

/*
 * Tests the curse cards Mlcs01 to Mlcs08, Mlcsyq1 and Mlcsyq2 and the tokens Mljy and Mlmllb by
 * running real combats through the GameTest base class. Each test starts a fight, adds cards with
 * "card" commands, sets powers with "power player" commands, plays cards, ends the turn with
 * "end", and then checks HP, block, powers and which pile each card lands in. Play returns text,
 * and tests search it for the refusal reason. xUnit builds a new instance for each test, so no
 * combat state carries over between tests.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.CardPools;
using MegaCrit.Sts2.Core.Models.Powers;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>The curses (Mlcs, Mlcsyq) and the tokens Mljy and Mlmllb.</summary>
public class TokenCardTests : GameTest
{
    /// <summary>
    /// Reads the player's Mlnl1 amount, which several curses grant or remove.
    /// </summary>
    private int Workhorse => Me.GetPowerAmount<Mlnl1>();
    /// <summary>
    /// The null-forgiving operator means these are valid only once Fight has started a combat;
    /// before that the dereference can throw.
    /// </summary>
    private IReadOnlyList<CardModel> Hand => Player.PlayerCombatState!.Hand.Cards;
    private IReadOnlyList<CardModel> Discard => Player.PlayerCombatState!.Discard.Cards;

    /// <summary>A fight against a monster (50 HP, no attack) with the Mlcs01 that Mlnl1 2 deals played away: Mlml 1, Mlyq 1, block 2.</summary>
    private void Calm(string monster = "Slime:50:0")
    {
        // The monster string lists name, HP and attack for each enemy, separated by spaces, as the
        // two-enemy fight below shows.
        Fight(monster);
        Play("Mlcs01");
    }

    [Fact]
    public void Mlcs01CostsOneManaOrGivesMlyqAtTurnEnd()
    {
        Fight("Slime:50:0");
        Do("power player Mlml 1");
        Play("Mlcs01");
        Assert.Equal(0, Mana);
        Assert.Single(Exhaust.OfType<Mlcs01>());
        Do("card Mlcs01");
        // Mana is 0 after the first play, so this second copy is refused; left in hand, it raises
        // Curse to 2 at the end of the turn.
        Assert.Contains("refused: the card's condition is not met", Play("Mlcs01"));
        Do("end");
        Assert.Equal(2, Curse);
    }

    [Fact]
    public void Mlcs02NeedsTwoManaAndGivesTwoMlyqAtTurnEnd()
    {
        Calm();
        Do("card Mlcs02");
        Assert.Contains("refused", Play("Mlcs02"));
        Do("end");
        // Calm leaves Curse at 1, and the unplayed Mlcs02 adds two at the end of the turn.
        Assert.Equal(3, Curse);
        Assert.Single(Exhaust.OfType<Mlcs02>());
        Do("card Mlcs02");
        // By the next turn the mana that was short earlier is there, so the same card now plays
        // and leaves 1.
        Play("Mlcs02");
        Assert.Equal(1, Mana);
    }

    [Fact]
    public void Mlcs03WeakensAndGivesTwoMlyqAtTurnEnd()
    {
        Calm();
        Do("card Mlcs03");
        Do("end");
        // A tuple assertion checks several values at once and shows all of them if it fails.
        Assert.Equal((1, 3), (Me.GetPowerAmount<WeakPower>(), Curse));
        Do("card Mlcs03");
        Play("Mlcs03");
        Assert.Equal(1, Mana);
    }

    [Fact]
    public void Mlcs04HalvesBlockAtTurnEndAndStaysInHand()
    {
        Calm("Slime:50:10");
        Do("card Mlcs04");
        Do("card Mlfy");
        Play("Mlfy");
        Do("end");
        Assert.Equal((64, 3), (Me.CurrentHp, Curse)); // 9 block, 5 taken off: the 10 hit costs 6 HP
        Play("Mlcs04");
        Assert.Equal(1, Mana);
        Assert.Single(Exhaust.OfType<Mlcs04>());
    }

    [Fact]
    public void Mlcs05DrainsManaAndMakesMlcs05ysPastSevenMlyq()
    {
        Calm();
        Do("card Mlcs05");
        Do("power player Mlml 4");
        Do("power player Mlyq 6");
        Do("end");
        Assert.Equal((9, 4), (Curse, Mana)); // 4 − 2, then Mfsnfz's +2 at turn start
        Assert.Single(Discard.OfType<Mlcs05ys>());
        Play("Mlcs05");
        Assert.Equal(1, Mana);
    }

    [Fact]
    public void Mlcs05ysGivesManaAndMlyqOrMlnl1AtTurnEnd()
    {
        Calm();
        Do("card Mlcs05ys");
        Do("card Mlcs05ys");
        Play("Mlcs05ys");
        // Only one of the two copies is played; the other stays in hand for the end-of-turn check.
        Assert.Equal((3, 4), (Mana, Curse));
        Do("end");
        Assert.Equal(3, Workhorse);
        // The unplayed copy gives Mlnl1 at the end of the turn and stays in hand rather than being
        // discarded.
        Assert.Single(Hand.OfType<Mlcs05ys>());
    }

    [Fact]
    public void Mlcs06GivesFiveMlyqAndMlcsyq2PastSeven()
    {
        Calm();
        Do("card Mlcs06");
        Do("power player Mlyq 3");
        Do("end");
        // The 3 set here plus the card's five gives 8, which is past seven, so an Mlcsyq2 goes to
        // the discard pile.
        Assert.Equal(8, Curse);
        Assert.Single(Discard.OfType<Mlcsyq2>());
        Do("power player Mlml 5");
        Play("Mlcs06");
        Assert.Equal(0, Mana);
    }

    [Fact]
    public void Mlcs07HurtsAndAddsMljyToTheDeckAtTurnEndUnlessMlrhj()
    {
        Calm();
        Do("card Mlcs07");
        Assert.Contains("refused: the card is Unplayable", Play("Mlcs07"));
        Do("end");
        Assert.Equal((62, 1, 1, 9), (Me.CurrentHp, Me.GetPowerAmount<FrailPower>(), Me.GetPowerAmount<WeakPower>(), Curse)); // 10 less 2 block
        Assert.Single(Player.Deck.Cards.OfType<Mljy>());

        Do("relic Mlrhj");
        Do("card Mlcs07");
        Do("end");
        // With Mlrhj, HP stays at 62 and no Frail or Weak is applied, but a second Mljy still
        // reaches the deck.
        Assert.Equal((62, 0, 0), (Me.CurrentHp, Me.GetPowerAmount<FrailPower>(), Me.GetPowerAmount<WeakPower>()));
        Assert.Equal(2, Player.Deck.Cards.OfType<Mljy>().Count());
    }

    [Fact]
    public void Mlcs07ExhaustedTakesTwoMlnl1()
    {
        Calm();
        Do("card Mlcs07");
        Do("power player Mlnl1 5");
        Do("card Mlkj +");
        Play("Mlkj"); // exhausts the Mlcs07 in hand and the Mlcs01 on the draw pile
        // Exhausting Mlcs07 takes two of the five Mlnl1, leaving 3.
        Assert.Equal(3, Workhorse);
        Assert.Single(Exhaust.OfType<Mlcs07>());
    }

    [Fact]
    public void Mlcs08HurtsWorseAndAddsThreeMljyAtTurnEnd()
    {
        Calm();
        Do("card Mlcs08");
        Do("end");
        Assert.Equal((57, 11), (Me.CurrentHp, Curse)); // 15 less 2 block
        Assert.Equal((1, 1, 1), (Me.GetPowerAmount<WeakPower>(), Me.GetPowerAmount<FrailPower>(), Me.GetPowerAmount<VulnerablePower>()));
        Assert.Equal(3, Player.Deck.Cards.OfType<Mljy>().Count());
    }

    [Fact]
    public void Mlcs08InHandStopsPlaysButMljkAndClearsMlnl1WhenExhausted()
    {
        Calm();
        Do("card Mlcs08");
        Do("card Mldj");
        Do("card Mljk");
        Assert.Contains("refused: the card is Unplayable", Play("Mlcs08"));
        Assert.Contains("refused: something stops the play", Play("Mldj", "0"));
        Do("power player Mlnl1 6");
        Play("Mljk"); // exhausts Mlcs08 and the Mlcs01 on the draw pile: +2 energy
        // Exhausting Mlcs08 sets Mlnl1 to 0 from 6, and the play block ends with it, so Mldj then
        // takes the slime from 50 to 43.
        Assert.Equal(0, Workhorse);
        Assert.Single(Exhaust.OfType<Mlcs08>());
        Play("Mldj", "0");
        Assert.Equal(43, Enemy().CurrentHp);
    }

    [Fact]
    public void Mlcsyq1SpendsMlyqAndManaOnHitsAndStopsOtherPlays()
    {
        Calm();
        Do("card Mlcsyq1");
        Do("card Mldj");
        Do("card Mljk");
        Assert.Contains("refused: something stops the play", Play("Mldj", "0"));
        Assert.Contains("refused: something stops the play", Play("Mljk")); // Mlcs08 lets Mljk through, Mlcsyq1 does not
        Do("power player Mlyq 14");
        Do("power player Mlml 5");
        Play("Mlcsyq1"); // 10 hits at the only enemy: 3, 3, then 8 × 1
        // Of the 14 Mlyq, 10 are spent on hits and 4 remain; the hits total 3 + 3 + 8 = 14, so the
        // slime drops from 50 to 36.
        Assert.Equal((4, 0, 4), (Curse, Mana, Workhorse));
        Assert.Equal((36, 5), (Enemy().CurrentHp, Enemy().GetPowerAmount<Mlmd>()));
        Assert.Single(Exhaust.OfType<Mlcsyq1>());
    }

    [Fact]
    public void Mlcsyq1SpendsNoHitOnAnEnemyAnEarlierHitKilled()
    {
        // The bat has 1 HP, so one hit kills it and every later hit has to go to the slime.
        Calm("Slime:50:0 Bat:1:0");
        var (slime, bat) = (Enemy(0), Enemy(1));
        Do("card Mlcsyq1");
        Do("power player Mlyq 10");
        Do("power player Mlml 0");
        Play("Mlcsyq1"); // ten hits of 1 at random living enemies
        // Damage dealt across both enemies adds up to exactly ten, so no hit was lost on the dead
        // bat.
        Assert.Equal(10, 50 - slime.CurrentHp + 1 - bat.CurrentHp);
    }

    [Fact]
    public void Mlcsyq2GivesMlnl1AtTurnEndAndWithMlbxzjTakesMlyq()
    {
        Calm();
        Do("card Mlcsyq2");
        Do("end");
        Assert.Equal(3, Workhorse);
        Assert.Single(Exhaust.OfType<Mlcsyq2>());
        Do("relic Mlbxzj");
        Do("card Mlcsyq2");
        Play("Mlcsyq2");
        // With Mlbxzj, playing the card leaves Curse at 0 and 2 energy.
        Assert.Equal((0, 2), (Curse, Player.PlayerCombatState!.Energy));
    }

    [Fact]
    public void MljyIsAStatusThatHealsAndGivesMlyq()
    {
        // Mljy has to be registered in the status pool, not just exist as a class.
        Assert.Contains(ModelDb.Get<StatusCardPool>().AllCards, c => c is Mljy);
        Calm("Slime:50:22");
        Do("end"); // 22 less 2 block: HP 50
        Do("card Mljy");
        Play("Mljy");
        // Playing Mljy heals 3, from 50 to 53, and raises Curse to 2 before it exhausts.
        Assert.Equal((53, 2), (Me.CurrentHp, Curse));
        Assert.Single(Exhaust.OfType<Mljy>());
    }

    [Fact]
    public void MlmllbDropsBlockForMlmllbnl()
    {
        Fight("Slime:50:0");
        Do("card Mlfy");
        Play("Mlfy");
        Do("card Mlmllb");
        Play("Mlmllb");
        // Mlmllb removes all the block that Mlfy gave and grants one Mlmllbnl in its place.
        Assert.Equal((0, 1), (Me.Block, Me.GetPowerAmount<Mlmllbnl>()));
        Assert.Single(Exhaust.OfType<Mlmllb>());
    }
}

/*
 * Plays each Cspy card from the hand in a fight against a 50-HP slime and reads the piles, powers,
 * mana (Mlml), energy and block afterwards. Cards are set up by adding them to the hand with
 * "card" or placing them in a pile with Put, and Put also stacks the draw pile so later draws are
 * known. Questions that a card asks the player are answered in advance by queueing "choose" lines
 * on Answers, which are read when the card asks. Exhausted and InDraw count piles so that the
 * starter relic's exhaust of the played card, or cards outside the test, do not shift the numbers.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>
/// The Cspy cards, each played from the hand in a combat as example/ starts it. The starter relic Mlyw may
/// exhaust a played Cspy card, so exhaust counts leave the played card out.
/// </summary>
public class CspyCardTests : GameTest
{
    /// <summary>The exhaust pile's size without the card just played.</summary>
    private int Exhausted(CardModel played) => Piles.Exhaust.Cards.Count(c => c != played);

    /// <summary>
    /// Counts the draw pile's cards of type T, wherever they sit in the pile.
    /// </summary>
    private int InDraw<T>() => Piles.Draw.Cards.Count(c => c is T);

    [Fact]
    public void CszzDrawsTwoAndGivesManaWhenHeld()
    {
        Fight("Slime:50:6");
        Do("card Cszz");
        Do("card Cszz");
        var hand = Piles.Hand.Cards.Count;
        Play("Cszz");
        // Playing one Cszz removes it and draws two, so the hand grows by one; the Cszz still held
        // gives Cszzpower 1.
        Assert.Equal((hand + 1, 1), (Piles.Hand.Cards.Count, Me.GetPowerAmount<Cszzpower>()));
        Do("end");
        // The power is gone after the end of the turn.
        Assert.Equal((6, false), (Me.GetPowerAmount<Mlml>(), Me.HasPower<Cszzpower>())); // 2 + 2 held + 2 from Mfsnfz
    }

    [Fact]
    public void CscspyShufflesCszzIntoTheDrawPile()
    {
        Fight("Slime:50:6");
        Do("card Cscspy");
        Do("card Cscspy +");
        Play("Cscspy");
        // The test expects the first copy played to put 3 Cszz in the draw pile.
        Assert.Equal(3, InDraw<Cszz>());
        Play("Cscspy");
        // The two copies together put 7 Cszz in the draw pile and leave 2 energy.
        Assert.Equal((7, 2), (InDraw<Cszz>(), Piles.Energy));
    }

    [Fact]
    public void CscsfPaysManaForBlockAndCszz()
    {
        Fight("Slime:50:6");
        Do("card Cscsf +");
        Do("card Cscsf");
        Play("Cscsf");
        Play("Cscsf");
        // The two plays spend all the mana and together give 30 block, 2 Cscsfpower and 4 Cszz in
        // hand.
        Assert.Equal((0, 30, 2), (Me.GetPowerAmount<Mlml>(), Me.Block, Me.GetPowerAmount<Cscsfpower>()));
        Assert.Equal(4, Piles.Hand.Cards.Count(c => c is Cszz));
        Do("card Cscsf");
        // With no mana left, the third copy must be turned down.
        Assert.Contains("refused: the card's condition is not met", Play("Cscsf"));
    }

    [Fact]
    public void CscslzIsFreeAfterACspyPlayAndExhaustsOnItsSecondPlay()
    {
        Fight("Slime:50:6");
        // Six Mlfy on the draw pile make the cards that Cszz draws known.
        Put("Mlfy", PileType.Draw, 6);
        Do("card Cszz");
        Do("card Cscslz");
        Do("card Cscslz +");
        // Both copies cost 2 before any Cspy card is played.
        Assert.Contains("Cscslz (2)", Do("state"));
        Play("Cszz");
        var (first, second) = (Piles.Hand.Cards[^2], Piles.Hand.Cards[^1]);
        // After the Cszz play, the last two hand cards must cost 0.
        Assert.Equal((0, 0), (first.EnergyCost.GetWithModifiers(), second.EnergyCost.GetWithModifiers()));
        var before = Piles.Exhaust.Cards.Count;
        Play("Cscslz");
        // The first play exhausts nothing apart from the card itself.
        Assert.Equal(before, Exhausted(first));
        var mid = Piles.Exhaust.Cards.Count;
        Play("Cscslz");
        // The second play exhausts 4 more cards, and the test expects 3 Cszzpower and 3 energy
        // afterwards.
        Assert.Equal((mid + 4, 3, 3), (Exhausted(second), Me.GetPowerAmount<Cszzpower>(), Piles.Energy));
    }

    [Fact]
    public void CscsmcClonesPlayedCspyCardsOnTopOfTheDrawPile()
    {
        Fight("Slime:50:6");
        Do("card Cscsmc");
        Do("card Cszz");
        Play("Cscsmc");
        Assert.Equal(2, Me.GetPowerAmount<Cscsmcpower>());
        Play("Cszz");
        // With 2 Cscsmcpower, the played Cszz is cloned twice onto the top of the draw pile.
        Assert.All(Piles.Draw.Cards.Take(2), c => Assert.IsType<Cszz>(c));
    }

    [Fact]
    public void CscsyjTradesThreeCszzForCscsytAndAFreeCspyCard()
    {
        Fight("Slime:50:6");
        Put("Cszz", PileType.Draw, 3);
        Do("card Cscsyj");
        var hand = Piles.Hand.Cards.Count;
        Play("Cscsyj");
        // The three Cszz on the draw pile are exhausted; the hand loses the played card and gains
        // two, a net gain of one.
        Assert.Equal((3, hand + 1), (Piles.Exhaust.Cards.Count(c => c is Cszz), Piles.Hand.Cards.Count));
        // Cscsyt comes in second to last and a Cspy card costing 0 comes in last.
        Assert.IsType<Cscsyt>(Piles.Hand.Cards[^2]);
        Assert.Contains(MyKeywords.Cspy, Piles.Hand.Cards[^1].Keywords);
        Assert.Equal(0, Piles.Hand.Cards[^1].EnergyCost.GetWithModifiers());
        Do("end");
        Put("Cszz", PileType.Draw, 2);
        Do("card Cscsyj +");
        hand = Piles.Hand.Cards.Count;
        Play("Cscsyj");
        // The upgraded copy, with only 2 Cszz to draw on, leaves both in the draw pile and still
        // adds two Cspy cards.
        Assert.Equal((2, hand + 1), (InDraw<Cszz>(), Piles.Hand.Cards.Count));
        Assert.All(Piles.Hand.Cards.TakeLast(2), c => Assert.Contains(MyKeywords.Cspy, c.Keywords));
    }

    [Fact]
    public void CscsytGivesEnergyAndBlockAndFiveMakeCscskc()
    {
        Fight("Slime:50:6");
        Put("Cscsyt", PileType.Draw, 4);
        Do("card Cscsyt");
        Play("Cscsyt");
        // The played copy leaves the hand, and the four placed earlier stay in the draw pile.
        Assert.Equal(4, InDraw<Cscsyt>());
        Put("Cscsyt", PileType.Draw);
        Do("card Cscsyt");
        Play("Cscsyt");
        // With five in play, the second play takes all Cscsyt from the draw pile, and the test
        // expects 5 energy, 22 block and a Cscskc at the end of the hand.
        Assert.Equal((5, 22, 0), (Piles.Energy, Me.Block, InDraw<Cscsyt>()));
        Assert.IsType<Cscskc>(Piles.Hand.Cards[^1]);
    }

    [Fact]
    public void CscskcGetsCheaperByCurseForCspyPlaysWhileDiscarded()
    {
        Fight("Slime:50:6");
        var cscskc = Put("Cscskc", PileType.Discard);
        Do("power player Mlyq 4");
        Do("card Mlfy");
        Do("card Cszz");
        Play("Mlfy");
        // The card lies in the discard pile while Mlfy is played, and the test expects its cost to
        // read 44.
        Assert.Equal(44, cscskc.EnergyCost.GetWithModifiers());
        Play("Cszz");
        // A Cspy play while the card is discarded cuts its cost by 4, to 40.
        Assert.Equal(40, cscskc.EnergyCost.GetWithModifiers());
        CardPileCmd.Add(cscskc, PileType.Hand).Wait();
        // Even moved to the hand, the card is Unplayable.
        Assert.Contains("refused: the card is Unplayable", Play("Cscskc"));
    }

    [Fact]
    public void CscrzsSapsStrengthClonesACspyCardAndExhaustsWithAFullHand()
    {
        Fight("Slime:50:6");
        Put("Cszz", PileType.Discard);
        Do("card Cscrzs");
        // "0" targets the first enemy.
        Play("Cscrzs", "0");
        Assert.Equal((-3, 3), (Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlgwrh>()));
        // The Cszz in the discard pile is cloned to the bottom of the draw pile, and with room in
        // the hand nothing is exhausted.
        Assert.IsType<Cszz>(Piles.Draw.Cards[^1]);
        Assert.DoesNotContain(Piles.Exhaust.Cards, c => c is Cszz);
        Do("card Mlfy");
        Do("card Cscrzs +");
        Play("Cscrzs", "0");
        // The upgraded copy takes 5 more Strength and adds 5 more Mlgwrh, bringing the totals to
        // -8 and 8.
        Assert.Equal((-8, 8), (Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlgwrh>()));
        // The added Mlfy card fills the hand, so this play exhausts a second Cszz.
        Assert.Equal(2, Piles.Exhaust.Cards.Count(c => c is Cszz));
    }

    [Fact]
    public void CsdwPullsCurseCardsFromTheDrawPile()
    {
        Fight("Slime:50:6");
        Put("Mlcs01", PileType.Draw);
        Do("card Csdw");
        Play("Csdw");
        // The draw pile now holds two Mlcs01, and the test accepts either one or both being
        // pulled.
        var moved = 2 - InDraw<Mlcs01>();
        Assert.InRange(moved, 1, 2);
        Assert.Equal(1 + moved, Piles.Hand.Cards.Count(c => c is Mlcs01));
        // Once every other card has left the draw pile, the upgraded play must pull all three
        // Mlcs02 and leave it empty.
        CardPileCmd.Add(Piles.Draw.Cards.Where(c => c is not Mlcs01).ToList(), PileType.Discard).Wait();
        Put("Mlcs02", PileType.Draw, 3);
        Do("card Csdw +");
        Play("Csdw");
        Assert.Empty(Piles.Draw.Cards);
    }

    [Fact]
    public void CsjchxHitsAndCopiesAChosenDiscard()
    {
        Fight("Slime:50:6");
        Do("card Mldj");
        Do("card Csjchx");
        var csjchx = Piles.Hand.Cards[^1];
        Play("Mldj", "0");
        // Queued before the play so the discard question picks the first option, the Mldj in the
        // discard pile.
        Answers.Enqueue("choose 0");
        Play("Csjchx", "0");
        // The enemy is down to 31 HP from 50, mana is spent, and three cards are exhausted besides
        // Csjchx.
        Assert.Equal((31, 0, 3), (Enemy().CurrentHp, Me.GetPowerAmount<Mlml>(), Exhausted(csjchx)));
        Assert.IsType<Mldj>(Piles.Hand.Cards[^1]);
    }

    [Fact]
    public void CsjyzgClonesAnExhaustedCspyCardWhenYouGainCurse()
    {
        Fight("Slime:50:6");
        Do("card Cszz");
        Do("card Csjyzg");
        Do("card Mlzw");
        Play("Cszz");
        Play("Csjyzg");
        var draw = Piles.Draw.Cards.Count;
        Play("Mlzw");
        // The Mlzw play triggers the power, and one clone lands on top of the draw pile.
        Assert.Equal((true, draw + 1), (Me.HasPower<Csjyzgpower>(), Piles.Draw.Cards.Count));
        Assert.Contains(MyKeywords.Cspy, Piles.Draw.Cards[0].Keywords);
    }

    [Fact]
    public void CsqmtlGetsCheaperWithCurseAndExhaustsUnlessACspyCardIsDiscarded()
    {
        Fight("Slime:50:6");
        Put("Mlfy", PileType.Draw, 6);
        Do("card Cszz");
        Do("card Csqmtl");
        Do("card Csqmtl +");
        Assert.Contains("Csqmtl (2)", Do("state"));
        Do("power player Mlyq 3");
        // 3 Mlyq lowers each copy's cost by one, to 1.
        Assert.Contains("Csqmtl (1)", Do("state"));
        Do("power player Mlyq 4");
        var (first, second) = (Piles.Hand.Cards[^2], Piles.Hand.Cards[^1]);
        // The third card from the end of the hand is the Cszz, so the first play discards a Cspy
        // card and does not exhaust.
        Answers.Enqueue($"choose {Piles.Hand.Cards.Count - 3}");
        Play("Csqmtl");
        Assert.Equal(0, Exhausted(first));
        var mid = Piles.Exhaust.Cards.Count;
        // An empty choice discards nothing, so the second play exhausts.
        Answers.Enqueue("choose");
        Play("Csqmtl");
        // The second play exhausts 4 more cards besides itself and leaves 14 cards in hand and 3
        // energy.
        Assert.Equal((mid + 4, 14, 3), (Exhausted(second), Piles.Hand.Cards.Count, Piles.Energy));

        Do("power player Mlnl1 0"); // no new curse at turn start, so only the turn start sets the cost
        Do("card Csqmtl");
        // The new copy goes to the top of the draw pile so that the next turn draws it.
        CardPileCmd.Add(Piles.Hand.Cards[^1], PileType.Draw, CardPilePosition.Top).Wait();
        Do("end");
        // The turn start alone sets its cost, and the test expects 0.
        Assert.Contains("Csqmtl (0)", Do("state"));
    }

    [Fact]
    public void CssyszGivesAChosenCardCspyAndExhaustsTwo()
    {
        Fight("Slime:50:6");
        Put("Cszz", PileType.Draw);
        Do("card Mldj");
        Do("card Cssysz");
        var (mldj, cssysz) = (Piles.Hand.Cards[^2], Piles.Hand.Cards[^1]);
        // The second card from the end is Mldj, which becomes the chosen card.
        Answers.Enqueue($"choose {Piles.Hand.Cards.Count - 2}");
        Play("Cssysz");
        Assert.Contains(MyKeywords.Cspy, mldj.Keywords);
        // Two cards besides Cssysz are exhausted, one of them the Cszz placed on the draw pile.
        Assert.Equal(2, Exhausted(cssysz));
        Assert.Contains(Piles.Exhaust.Cards, c => c is Cszz);
    }

    [Fact]
    public void MlnqlxTurnsAChosenHandCardIntoCszzAtTurnStart()
    {
        Fight("Slime:50:6");
        Do("card Mlnqlx");
        Play("Mlnqlx");
        Assert.True(Me.HasPower<Mlnqlxnl>());
        // The answer is read when the power fires at the next turn start, so it is queued before
        // "end".
        Answers.Enqueue("choose 0");
        Do("end");
        // The chosen hand card is replaced by a single Cszz.
        Assert.Single(Piles.Hand.Cards, c => c is Cszz);
    }
}

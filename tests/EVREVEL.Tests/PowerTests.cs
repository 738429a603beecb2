/*
 * Each test sets a mod power on the player or an enemy by console. It then ends turns, adds cards
 * or raises Mlyq to reach the moment the power reacts. Checks cover the hand, draw, discard and
 * exhaust piles and power amounts. Hand and Draw read the live piles, and choices asked for
 * mid-turn come from the queued Answers.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>The mod's powers at their moments: turn starts and ends, cards entering, gains of Mlyq.</summary>
public class PowerTests : GameTest
{
    private IReadOnlyList<CardModel> Hand => Player.PlayerCombatState!.Hand.Cards;
    private IReadOnlyList<CardModel> Draw => Player.PlayerCombatState!.Draw.Cards;

    [Fact]
    public void Mlnl1AddsCursesByLevelAndTellsMlyw()
    {
        Fight("Slime:100:0");
        // Fight alone deals one Mlcs01 into the hand and puts another first on the draw pile. At
        // Mlnl1 3 the turn's card is Mlcs02, and at 9 it is Mlcs08.
        Assert.Single(Hand, c => c is Mlcs01);
        Assert.IsType<Mlcs01>(Draw[0]);
        Do("power player Mlnl1 3");
        Assert.Equal(3, Player.GetRelic<Mlyw>()!.DisplayAmount);
        Do("end");
        Assert.Single(Hand, c => c is Mlcs02);
        Assert.IsType<Mlcs01>(Draw[0]);
        Do("power player Mlnl1 9");
        Do("end");
        Assert.Single(Hand, c => c is Mlcs08);
    }

    [Fact]
    public void MlyqGrantsCardsAtTurnStartUnlessMlgcjzCancels()
    {
        QuietFight();
        Do("power player Mlyq 9");
        // At Mlyq 9, turn start gives one Mlmllb and one Mlcsyq2. With Mlgcjz 2 it gives only
        // Mlmllb and uses one Mlgcjz, and at 12 it gives Mlcsyq1 instead.
        Do("end");
        Assert.Equal((1, 1), (Hand.Count(c => c is Mlmllb), Hand.Count(c => c is Mlcsyq2)));
        Do("power player Mlgcjz 2");
        Do("end");
        Assert.Equal(1, Me.GetPowerAmount<Mlgcjz>());
        Assert.Equal((1, 0), (Hand.Count(c => c is Mlmllb), Hand.Count(c => c is Mlcsyq2)));
        Do("power player Mlgcjz 0");
        Do("power player Mlyq 12");
        Do("end");
        Assert.Equal((2, 1), (Hand.Count(c => c is Mlmllb), Hand.Count(c => c is Mlcsyq1)));
    }

    [Fact]
    public void MlewhhMultipliesItsOwnersMlyqGainsWhileAnEnemyLives()
    {
        QuietFight("Slime:7:0", "Bat:7:0");
        Do("power player Mlewhh 1");
        Do("card Mlzw");
        Play("Mlzw");
        // Mlewhh makes Mlzw's gain come to 9 Mlyq. Mlyq set on the enemy leaves the player's
        // untouched, and killing a 7-hp enemy with Mldj leaves Mlewhh at 1.
        Assert.Equal(9, Me.GetPowerAmount<Mlyq>());
        Do("power 0 Mlyq 2");
        Assert.Equal((9, 2), (Me.GetPowerAmount<Mlyq>(), Enemy().GetPowerAmount<Mlyq>()));
        Do("card Mldj");
        Play("Mldj", "0");
        Assert.Equal(1, Me.GetPowerAmount<Mlewhh>());
    }

    [Fact]
    public void MlyqfjPullsYqtxCardsOnTheEnemyTurnAndPlaysThemWhenHit()
    {
        QuietFight("Slime:100:10");
        for (var i = 0; i < 3; i++)
        {
            Do("card Mlmllb");
            Play("Mlmllb");
        }
        Do("card Cshcmy");
        Play("Cshcmy");
        Do("card Cscspy");
        Play("Cscspy");
        Assert.Equal(3, Draw.Count(c => c is Mlmllb));
        Do("power player Mlyqfj 1");
        // The queued choice picks the first Mlmllb offered. The turn's output lists all three at
        // cost 0, Mlmllbnl reaches 4 and two Mlmllb end in discard.
        Answers.Enqueue("choose 0");
        var said = Do("end");
        Assert.Contains("[0] Mlmllb (0)  [1] Mlmllb (0)  [2] Mlmllb (0)", said);
        Assert.Equal(4, Me.GetPowerAmount<Mlmllbnl>());
        Assert.Equal(2, Player.PlayerCombatState!.Discard.Cards.Count(c => c is Mlmllb));
    }

    [Fact]
    public void MlwxjynlTurnsCardsEnteringOrDrawnIntoFreeMldjlxAndWanes()
    {
        QuietFight();
        Do("power player Mlwxjynl 2");
        Do("card Mlfy");
        // With Mlwxjynl on, the new Mlfy goes to discard, and a free Mldjlx with Exhaust and
        // Retain appears in the hand.
        Assert.IsType<Mlfy>(Assert.Single(Player.PlayerCombatState!.Discard.Cards));
        var mldjlx = Assert.Single(Hand, c => c is Mldjlx);
        Assert.Equal(0, mldjlx.EnergyCost.GetWithModifiers());
        Assert.Contains(CardKeyword.Exhaust, mldjlx.Keywords);
        Assert.Contains(CardKeyword.Retain, mldjlx.Keywords);
        Do("end");
        // After the turn end, every hand card is Mldjlx, Mldj or Mllz, and Mlwxjynl drops to 1.
        Assert.All(Hand, c => Assert.True(c is Mldjlx or Mldj or Mllz, c.ToString()));
        Assert.Equal(1, Me.GetPowerAmount<Mlwxjynl>());
    }

    [Fact]
    public void CszzpowerLowersCspyCostsUntilSpentOrTurnEnd()
    {
        QuietFight();
        Do("card Cszz");
        Play("Cszz");
        Do("card Mlmlsx");
        var mlmlsx = Hand.Single(c => c is Mlmlsx);
        // Cszzpower makes Mlmlsx cost 0. Playing it with 2 Mlml leaves energy at 3 and spends the
        // power, and a fresh stack is gone after turn end.
        Assert.Equal(0, mlmlsx.EnergyCost.GetWithModifiers());
        Do("power player Mlml 2");
        Play("Mlmlsx", "0");
        Assert.Equal((3, false), (Player.PlayerCombatState!.Energy, Me.HasPower<Cszzpower>()));
        Do("power player Cszzpower 1");
        Do("end");
        Assert.False(Me.HasPower<Cszzpower>());
    }

    [Fact]
    public void CscsfpowerExhaustsTwoCardsWhenHitOrLeavesAtTurnStart()
    {
        QuietFight("Slime:100:8");
        var exhaust = Player.PlayerCombatState!.Exhaust;
        Do("power player Cscsfpower 1");
        Do("end");
        // There are 3 exhausted cards and no Cscsfpower after either turn, whether or not Mlfy was
        // played first.
        Assert.Equal((3, false), (exhaust.Cards.Count, Me.HasPower<Cscsfpower>()));
        Do("card Mlfy");
        Play("Mlfy");
        Do("power player Cscsfpower 1");
        Do("end");
        Assert.Equal((3, false), (exhaust.Cards.Count, Me.HasPower<Cscsfpower>()));
    }

    [Fact]
    public void CsyhntpowerAndMlgmPayOutOnTheOwnersMlyqGain()
    {
        QuietFight();
        Do("power player Mlyq 2");
        Do("power player Csyhntpower 2");
        Do("power player Mlgm 1");
        Do("card Mlzw");
        Play("Mlzw");
        // Mlyq 2 plus the Mlzw gain makes 6. With Csyhntpower 2 and Mlgm 1, that gain also yields
        // 12 Mlmd and 4 Mlml.
        Assert.Equal((6, 12), (Me.GetPowerAmount<Mlyq>(), Enemy().GetPowerAmount<Mlmd>()));
        Assert.Equal(1 + 4, Me.GetPowerAmount<Mlml>());
    }

    [Fact]
    public void CsjyzgpowerClonesAnExhaustedCspyCardOnMlyqGain()
    {
        QuietFight();
        Do("power player Csjyzgpower 1");
        var count = Draw.Count;
        Do("card Mlzw");
        Play("Mlzw");
        // With no exhausted Cspy card the draw pile keeps its size. After Cszz is played, the next
        // Mlyq gain puts a Cszz first on draw.
        Assert.Equal(count, Draw.Count);
        Do("card Cszz");
        Play("Cszz");
        Do("card Mlzw");
        Play("Mlzw");
        Assert.IsType<Cszz>(Draw[0]);
    }

    [Fact]
    public void CscsmcpowerClonesPlayedCurseAndCspyCardsOntoTheDrawPile()
    {
        Fight("Slime:100:0");
        Do("power player Cscsmcpower 2");
        Play("Mlcs01");
        // Three Mlcs01 lead the draw pile: Fight's one plus two clones. Mldj adds none.
        Assert.Equal(3, Draw.TakeWhile(c => c is Mlcs01).Count());
        var count = Draw.Count;
        Do("card Mldj");
        Play("Mldj", "0");
        Assert.Equal(count, Draw.Count);
    }

    [Fact]
    public void MlnqlxnlTransformsAPickedHandCardIntoCszz()
    {
        QuietFight();
        Do("power player Mlnqlxnl 1");
        Answers.Enqueue("choose 0");
        // The end-turn prompt offers choices 0..1, and choosing 0 turns that card into Cszz while
        // the hand keeps 5 cards.
        Assert.Contains("choose 0..1", Do("end"));
        Assert.Equal((1, 5), (Hand.Count(c => c is Cszz), Hand.Count));
    }

    [Fact]
    public void MlmpcnAddsAnMlmpfsPerStackAtTurnStart()
    {
        QuietFight();
        Do("card Mlmp");
        Play("Mlmp");
        Assert.Equal(1, Me.GetPowerAmount<Mlmpcn>());
        Do("power player Mlmpcn 2");
        Do("end");
        Assert.Equal(2, Hand.Count(c => c is Mlmpfs));
    }
}

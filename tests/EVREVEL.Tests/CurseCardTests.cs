/*
 * Each test builds a combat with GameTest's Fight, adds cards and powers by console command, plays
 * the card under test from the hand and checks power amounts, energy, gold, hp and piles. Enemies
 * are given as name:hp:damage, and a play's target is an enemy index. Several tests end the turn
 * between a base play and an upgraded one ('+' after the card name), so each runs on a fresh turn.
 * Some tests set Mlmllbnl to check the stronger branch.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>The Mlyq (Yqtx) cards, each played from the hand in a combat as example/ starts it.</summary>
public class CurseCardTests : GameTest
{
    /// <summary>
    /// The player's Mlyq stack, read live at each use so it reflects every play before it.
    /// </summary>
    private int Mlyq => Me.GetPowerAmount<Mlyq>();

    [Fact]
    public void CsyhntNumbsAnEnemyByCurseWhenYouGainCurse()
    {
        Fight("Slime:50:6");
        // Mlyq is set to zero first, so the 4 read afterwards is the gain from these plays alone,
        // the same as the enemy's 4 Mlmd.
        Do("power player Mlyq 0");
        Do("card Csyhnt +");
        Do("card Mlzw");
        Play("Csyhnt");
        Play("Mlzw");
        Assert.Equal((1, 4, 0), (Me.GetPowerAmount<Csyhntpower>(), Mlyq, Piles.Energy));
        Assert.Equal(4, Enemy().GetPowerAmount<Mlmd>());
    }

    [Fact]
    public void CsyjelDetonatesPartOfTheNumbness()
    {
        Fight("Slime:100:6", "Bat:100:6");
        // Each play targets its own enemy with a fresh 8 Mlmd. The base result (100 to 94 hp, 4
        // left) and the upgraded one (100 to 88, 6 left) therefore do not mix.
        Do("power 0 Mlmd 8");
        Do("card Csyjel");
        Play("Csyjel", "0");
        Assert.Equal((94, 4), (Enemy().CurrentHp, Enemy().GetPowerAmount<Mlmd>()));
        Do("end");
        Do("power 1 Mlmd 8");
        Do("card Csyjel +");
        Play("Csyjel", "1");
        Assert.Equal((88, 6), (Enemy(1).CurrentHp, Enemy(1).GetPowerAmount<Mlmd>()));
    }

    [Fact]
    public void MlbmGivesManaAndCurseAndFreesManaCards()
    {
        Fight("Slime:50:6");
        Do("card Mldcjb");
        Do("card Mldj");
        Do("card Mlbm");
        Play("Mlbm");
        Assert.Equal((8, 3), (Me.GetPowerAmount<Mlml>(), Mlyq));
        // The state text shows hand cards as name and cost in brackets. 'Mldcjb (0)' means Mlbm
        // made that card free, while Mldj kept its cost.
        var state = Do("state");
        Assert.Contains("Mldcjb (0)", state);
        Assert.DoesNotContain("Mldj (0)", state);
    }

    [Fact]
    public void MlcybyGivesMaxHpOnHitsDoubledByMlmllbnl()
    {
        Fight("Slime:50:6");
        Do("card Mlcyby");
        Do("card Mlcyby +");
        Play("Mlcyby");
        Assert.Equal(2, Me.GetPowerAmount<Mlxjtz>());
        Do("power player Mlmllbnl 1");
        Play("Mlcyby");
        Assert.Equal((6, 2), (Me.GetPowerAmount<Mlxjtz>(), Piles.Energy));
    }

    [Fact]
    public void MlemwTriplesNumbnessAndStunsWithMlmllbnl()
    {
        Fight("Slime:50:6");
        Do("power 0 Mlmd 4");
        Do("card Mlemw");
        Do("card Mlemw +");
        Play("Mlemw", "0");
        Assert.Equal((5, 12, false), (Me.GetPowerAmount<Mlml>(), Enemy().GetPowerAmount<Mlmd>(), Enemy().IsStunned));
        // Mlmllbnl turns the second play from a tripling (4 to 12) into a tripling of 12 to 36
        // that also stuns, and mana goes from 5 to 10.
        Do("power player Mlmllbnl 1");
        Play("Mlemw", "0");
        Assert.Equal((10, 36, true), (Me.GetPowerAmount<Mlml>(), Enemy().GetPowerAmount<Mlmd>(), Enemy().IsStunned));
    }

    [Fact]
    public void MlgjzjExhaustsTwoCurseCardsFromTheDrawPile()
    {
        Fight("Slime:50:6");
        // Fight already leaves one Mlcs01 on the draw pile. With these two there are three, and
        // one is expected to remain after two are exhausted.
        Put("Mlcs01", PileType.Draw);
        Put("Mlcs01", PileType.Draw);
        Do("card Mlgjzj");
        Play("Mlgjzj");
        Assert.Equal((1, 2), (Piles.Draw.Cards.Count(c => c is Mlcs01), Piles.Exhaust.Cards.Count));
        Assert.Equal((6, 2), (Me.GetPowerAmount<Mlml>(), Piles.Hand.Cards.Count(c => c is Mljy)));
    }

    [Fact]
    public void MlhbBribesTheEnemyAwayWhenYouCanPay()
    {
        Fight("Slime:100:6", "Bat:100:6");
        // Gold is added through PlayerCmd and waited on so Mlhb can pay. The later upgraded play
        // on the second enemy runs with the 21 left and is expected not to remove it.
        PlayerCmd.GainGold(300, Player).Wait();
        Do("card Mldj");
        Do("card Mlhb");
        Play("Mldj", "0");
        Play("Mlhb", "0");
        Assert.Equal((21, true), (Player.Gold, Enemy().HasEscaped));
        Do("end");
        Do("card Mlhb +");
        Play("Mlhb", "1");
        Assert.Equal((21, false), (Player.Gold, Enemy(1).HasEscaped));
    }

    [Fact]
    public void MljkExhaustsEveryCurseCardForEnergyAndDraws()
    {
        Fight("Slime:50:6");
        Do("card Mlcs08");
        Do("card Mlfy");
        Do("card Mljk");
        // While Mlcs08 is in the hand, Mlfy is refused. Mljk is then played with that curse still
        // there.
        Assert.Contains("refused: something stops the play", Play("Mlfy"));
        Play("Mljk");
        Assert.Equal((3, 3, 5), (Piles.Exhaust.Cards.Count, Piles.Energy, Mlyq));
        Assert.Equal((2, 0), (Piles.Draw.Cards.Count, Me.GetPowerAmount<Mlnl1>()));
    }

    [Fact]
    public void MllcgyBleedsAndNumbsAndAddsCurseBelowFive()
    {
        Fight("Slime:50:6");
        Do("power player Mlyq 4");
        Do("card Mllcgy");
        Do("card Mllcgy");
        Do("card Mllcgy +");
        // Mlyq starts at 4, so the two base plays add only one Mlyq (to 5) while together adding 6
        // Mllxnl and 6 Mlmd. With Mlmllbnl, the upgraded play adds 10 of each and no Mlyq.
        Play("Mllcgy", "0");
        Play("Mllcgy", "0");
        Assert.Equal((6, 6, 5), (Enemy().GetPowerAmount<Mllxnl>(), Enemy().GetPowerAmount<Mlmd>(), Mlyq));
        Do("power player Mlmllbnl 1");
        Play("Mllcgy", "0");
        Assert.Equal((16, 16, 5), (Enemy().GetPowerAmount<Mllxnl>(), Enemy().GetPowerAmount<Mlmd>(), Mlyq));
    }

    [Fact]
    public void MllqzbTurnsChosenCurseCardsIntoCurseAndNumbness()
    {
        Fight("Slime:50:6", "Bat:50:6");
        Do("card Mlcs02");
        Do("card Mllqzb");
        // The answer is queued before the play because the card asks for its choice during the
        // play; '0 1' picks two cards.
        Answers.Enqueue("choose 0 1");
        Play("Mllqzb");
        Assert.Equal((3, 2), (Mlyq, Piles.Exhaust.Cards.Count));
        Assert.Equal((10, 10), (Enemy(0).GetPowerAmount<Mlmd>(), Enemy(1).GetPowerAmount<Mlmd>()));
    }

    [Fact]
    public void MlqzzqHitsForCurseAndGainsMaxHpOnAKill()
    {
        Fight("Slime:60:6", "Bat:60:6");
        Do("power player Mlyq 10");
        Do("card Mlqzzq");
        Do("card Mlqzzq +");
        // The first hit must leave the enemy alive, so only the killing hit changes max hp, from
        // 70 to 76.
        Play("Mlqzzq", "0");
        Assert.Equal((30, 70), (Enemy().CurrentHp, Me.MaxHp));
        Play("Mlqzzq", "0");
        Assert.Equal((true, 76, 10), (Enemy().IsDead, Me.MaxHp, Mlyq));
    }

    [Fact]
    public void MlxjHitsForCurseTwiceOnNumbEnemiesAndWeakens()
    {
        Fight("Slime:50:6", "Bat:50:6");
        Do("power player Mlyq 5");
        Do("power 0 Mlmd 1");
        // Only the second enemy gets five block. The first, with 1 Mlmd, drops from 50 to 30,
        // while the second, without Mlmd, drops from 50 to 40.
        CreatureCmd.GainBlock(Enemy(1), 5, ValueProp.Unpowered, null);
        Do("card Mlxj");
        Do("card Mlxj +");
        Play("Mlxj", "0");
        Play("Mlxj", "1");
        Assert.Equal((30, 2), (Enemy(0).CurrentHp, Enemy(0).GetPowerAmount<WeakPower>()));
        Assert.Equal((40, 2), (Enemy(1).CurrentHp, Enemy(1).GetPowerAmount<WeakPower>()));
    }

    [Fact]
    public void MlxqjhCashesEveryNumbnessInForHealing()
    {
        Fight("Slime:50:6", "Bat:50:6");
        Do("power 0 Mlmd 5");
        Do("power 1 Mlmd 7");
        // Unblockable, unpowered 30 damage takes the player to 40 hp. The 52 checked later is a
        // heal of 12, the 5 plus 7 Mlmd taken from both enemies.
        CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Me, 30, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
        Do("card Mlxqjh");
        Play("Mlxqjh");
        Assert.Equal(52, Me.CurrentHp);
        Assert.False(Enemy(0).HasPower<Mlmd>() || Enemy(1).HasPower<Mlmd>());
    }

    [Fact]
    public void MlydNumbsOncePerCurseCardInDeckAndDiscard()
    {
        Fight("Slime:50:6", "Bat:50:6");
        Put("Mlcs01", PileType.Deck);
        Put("Mlcs02", PileType.Deck);
        Put("Mlcs01", PileType.Discard);
        // Three curse cards sit in the deck and discard, and Mlyq is 3. Each enemy ends with 9
        // Mlmd.
        Do("power player Mlyq 3");
        Do("card Mlyd");
        Play("Mlyd");
        Assert.Equal((9, 9), (Enemy(0).GetPowerAmount<Mlmd>(), Enemy(1).GetPowerAmount<Mlmd>()));
    }

    [Fact]
    public void MlyjgyWeakensAllAndPaysGoldPerEnemy()
    {
        Fight("Slime:50:6", "Bat:50:6");
        Do("card Mlyjgy");
        Play("Mlyjgy");
        Assert.Equal((20, 2, 2), (Player.Gold, Enemy(0).GetPowerAmount<WeakPower>(), Enemy(1).GetPowerAmount<WeakPower>()));
        // The first play paid 20 with two enemies. The relic and Mlmllbnl added here apply only to
        // the upgraded play after the turn ends.
        Do("relic Mltnlf");
        Do("power player Mlmllbnl 1");
        Do("end");
        Do("card Mlyjgy +");
        Play("Mlyjgy");
        Assert.Equal(20 + 2 * (10 + 9) * 2, Player.Gold);
    }

    [Fact]
    public void MlyqzbDropsBlockAndStacksCounterplayUpToTwo()
    {
        Fight("Slime:50:6");
        Do("card Mlyqzb");
        Play("Mlyqzb");
        Assert.Equal((0, 1, 1), (Me.Block, Me.GetPowerAmount<Mlmllbnl>(), Me.GetPowerAmount<Mlyqfj>()));
        Do("end");
        // After a turn end, the upgraded play brings both Mlmllbnl and Mlyqfj to 2 rather than 3.
        Do("card Mlyqzb +");
        Play("Mlyqzb");
        Assert.Equal((2, 2), (Me.GetPowerAmount<Mlmllbnl>(), Me.GetPowerAmount<Mlyqfj>()));
    }

    [Fact]
    public void MlyszdExhaustsEveryCurseCardForPotions()
    {
        Fight("Slime:50:6");
        // Mlnl1 starts at 5 and ends at 0. The four cards put in draw and discard join the Mlcs01
        // that Fight leaves, and six cards end in exhaust.
        Do("power player Mlnl1 5");
        Put("Mlcs08", PileType.Draw);
        Put("Mlcs07", PileType.Draw);
        Put("Mlcs02", PileType.Discard);
        Put("Mlcs01", PileType.Discard);
        Do("card Mlyszd");
        Play("Mlyszd");
        Assert.Equal((6, 4, 0), (Piles.Exhaust.Cards.Count, Mlyq, Me.GetPowerAmount<Mlnl1>()));
        Assert.Equal(2, Player.Potions.Count(p => p is Mlmy));
    }

    [Fact]
    public void MlywbfGivesEnergyAndCurse()
    {
        Fight("Slime:50:6");
        Do("card Mlywbf");
        Do("card Mlywbf +");
        Play("Mlywbf");
        Assert.Equal((6, 10), (Piles.Energy, Mlyq));
        Play("Mlywbf");
        Assert.Equal((10, 18), (Piles.Energy, Mlyq));
    }

    [Fact]
    public void MlzbacRaisesCurseUpToSixAndAlwaysGivesMlmmtz()
    {
        Fight("Slime:50:6");
        Do("power player Mlyq 5");
        Do("card Mlzbac");
        Play("Mlzbac");
        Assert.Equal((6, 50), (Mlyq, Me.GetPowerAmount<Mlmmtz>()));
        // At 6 Mlyq, the upgraded play leaves Mlyq unchanged while Mlmmtz still rises from 50 to
        // 80.
        Do("end");
        Do("power player Mlyq 6");
        Do("card Mlzbac +");
        Play("Mlzbac");
        Assert.Equal((6, 80), (Mlyq, Me.GetPowerAmount<Mlmmtz>()));
    }
}

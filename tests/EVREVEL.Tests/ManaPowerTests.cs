/*
 * Each test starts with QuietFight, which leaves the player with 1 Mlml, 2 block and no curse in
 * the hand. It then sets a power by console and ends turns or plays cards to reach the moment the
 * power acts. Hp sums start from the player's 70 and subtract the enemy's hit less the 2 block, as
 * in 70 - 9 + 2.
 */
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Models.Powers;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>The mod's powers on mana, damage and health, and the plain counters, at their moments.</summary>
public class ManaPowerTests : GameTest
{
    [Fact]
    public void MlsxnlShrinksMaxHpAndAttacksThenHalvesAtItsSideEnd()
    {
        QuietFight("Slime:100:10");
        // The 10-damage enemy hits for 9 under Mlsxnl, and its 100 max hp comes back once the
        // power leaves at its side's end.
        Do("power 0 Mlsxnl 1");
        Assert.Equal((90, 90), (Enemy().CurrentHp, Enemy().MaxHp));
        Do("end");
        Assert.Equal(70 - 9 + 2, Me.CurrentHp); // 2 blocked
        Assert.Equal((100, 100, false), (Enemy().CurrentHp, Enemy().MaxHp, Enemy().HasPower<Mlsxnl>()));
    }

    [Fact]
    public void MljwnlDoublesMlflAttacksOnBleedingTargets()
    {
        QuietFight();
        Do("power player Mljwnl 3");
        Do("power 0 Mllxnl 5");
        Do("card Mldj");
        // Against 5 Mllxnl, Mldj deals 14 (100 to 86) and uses one Mljwnl stack. The second play,
        // on 0 Mllxnl, deals 7 and uses none.
        Play("Mldj", "0");
        Assert.Equal((86, 2), (Enemy().CurrentHp, Me.GetPowerAmount<Mljwnl>()));
        Do("power 0 Mllxnl 0");
        Do("card Mldj");
        Play("Mldj", "0");
        Assert.Equal((79, 2), (Enemy().CurrentHp, Me.GetPowerAmount<Mljwnl>()));
    }

    [Fact]
    public void MlxhtzLowersManaCostsUntilTurnEnd()
    {
        QuietFight();
        Do("power player Mlml 2");
        Do("card Mldcjb");
        // With 2 Mlml, Mldcjb is refused. 2 Mlxhtz lowers its mana cost enough to play it,
        // spending all 2 Mlml.
        Assert.Contains("refused", Play("Mldcjb"));
        Do("power player Mlxhtz 2");
        Play("Mldcjb");
        Assert.Equal((85, 0), (Enemy().CurrentHp, Me.GetPowerAmount<Mlml>()));
        Do("end");
        Assert.False(Me.HasPower<Mlxhtz>());
    }

    [Fact]
    public void MlxjtzRaisesMaxHpWhenAnMlmdEnemyHitsItUnblocked()
    {
        QuietFight("Slime:100:5");
        Do("card Mlmllb");
        Play("Mlmllb");
        Do("power player Mlxjtz 3");
        Do("power 0 Mlmd 1");
        Do("end");
        // The first enemy turn raises max hp from 70 to 73, the Mlxjtz amount; the next one leaves
        // it there.
        Assert.Equal(73, Me.MaxHp);
        Do("end"); // hit through 3 block
        Assert.Equal(73, Me.MaxHp);
    }

    [Fact]
    public void MlfzjnRaisesMaxEnergyAndGivesManaAndHealthEachTurn()
    {
        QuietFight("Slime:100:5");
        Do("card Mlfz");
        Play("Mlfz");
        Assert.Equal(1, Me.GetPowerAmount<Mlfzjn>());
        Do("end");
        Assert.Equal((4, 4), (Player.PlayerCombatState!.MaxEnergy, Player.PlayerCombatState!.Energy));
        // Mlml is QuietFight's 1 plus 2 plus 1. Hp is 70, less the 5-damage hit's 3 unblocked,
        // plus 1.
        Assert.Equal((1 + 2 + 1, 70 - 3 + 1), (Me.GetPowerAmount<Mlml>(), Me.CurrentHp));
    }

    [Fact]
    public void MlzytxnlTakesStrengthAndStunsAtThePlayersTurnStart()
    {
        QuietFight("Slime:100:10");
        Do("power 0 Mlzytxnl 10");
        Do("end");
        Assert.Equal((-10, true, false), (Enemy().GetPowerAmount<StrengthPower>(), Enemy().IsStunned, Enemy().HasPower<Mlzytxnl>()));
        // With -10 strength, the 10-damage enemy's hit comes to nothing, so hp is read here and
        // compared after another turn.
        var hp = Me.CurrentHp;
        Do("end");
        Assert.Equal(hp, Me.CurrentHp);
    }

    [Fact]
    public void MlszxxHealsAndGivesManaAtTurnStartUnlessHitFirst()
    {
        QuietFight("Slime:100:9");
        Do("power player Mlszxx 3");
        Do("end");
        // 63 is 70 less the 9 hit plus 2 block: the hit came before turn start, so Mlszxx gave
        // nothing and left. After Mlfy, the next turn heals 3 to 66.
        Assert.Equal((63, false), (Me.CurrentHp, Me.HasPower<Mlszxx>()));
        Do("power player Mlszxx 3");
        Do("card Mlfy");
        Play("Mlfy");
        Do("end");
        Assert.Equal((66, 3 + 2 + 6, false), (Me.CurrentHp, Me.GetPowerAmount<Mlml>(), Me.HasPower<Mlszxx>()));
    }

    [Fact]
    public void MlgwrhGivesTheStrengthBackOnceAtItsSideEnd()
    {
        QuietFight("Slime:100:10");
        Do("power 0 StrengthPower -3");
        Do("power 0 Mlgwrh 3");
        Do("end");
        // The -3 strength brings the hit to 7, and Mlgwrh then returns the 3 strength, leaving 0.
        Assert.Equal(70 - 7 + 2, Me.CurrentHp); // 2 blocked
        Assert.Equal((0, false), (Enemy().GetPowerAmount<StrengthPower>(), Enemy().HasPower<Mlgwrh>()));
    }

    [Fact]
    public void MlcjxtnlBoostsMltxAttacksGivesManaAndLeavesOnMlyqGain()
    {
        QuietFight();
        Do("power player Mlcjxtnl 1");
        Do("power player Mlml 3");
        Do("card Mllz");
        Play("Mllz");
        Do("card Mldj");
        Play("Mldj", "0");
        // Mldj accounts for 7 of the 19 lost, as in the Mljwnl test. After the turn Mlml is 3 plus
        // 2, and gaining Mlyq removes Mlcjxtnl.
        Assert.Equal(100 - 12 - 7, Enemy().CurrentHp);
        Do("end");
        Assert.Equal(3 + 2, Me.GetPowerAmount<Mlml>());
        Do("power player Mlyq 2");
        Assert.False(Me.HasPower<Mlcjxtnl>());
    }

    [Fact]
    public void MldjjnlReflectsManaAtAttackers()
    {
        QuietFight("Slime:100:5");
        Do("power player Mldjjnl 5");
        Do("power player Mlml 6");
        Do("end");
        // With 6 Mlml, the attacker takes 6 and Mldjjnl drops from 5 to 4. At 0 Mlml, neither
        // changes.
        Assert.Equal((94, 4), (Enemy().CurrentHp, Me.GetPowerAmount<Mldjjnl>()));
        Do("power player Mlml 0");
        Do("end");
        Assert.Equal((94, 4), (Enemy().CurrentHp, Me.GetPowerAmount<Mldjjnl>()));
    }

    [Fact]
    public void MllxnlBleedsItsOwnerAtItsSideTurnStart()
    {
        QuietFight();
        Do("power 0 Mllxnl 3");
        Do("power player Mllxnl 2");
        Do("end");
        // Each side loses its Mllxnl amount in hp at its own turn start, and the stack then drops
        // by one.
        Assert.Equal((97, 2), (Enemy().CurrentHp, Enemy().GetPowerAmount<Mllxnl>()));
        Assert.Equal((68, 1), (Me.CurrentHp, Me.GetPowerAmount<Mllxnl>()));
        Do("end");
        Assert.Equal((95, 1), (Enemy().CurrentHp, Enemy().GetPowerAmount<Mllxnl>()));
    }

    [Fact]
    public void CountersStackSpendToZeroAndLeave()
    {
        QuietFight();
        foreach (var card in new[] { "Mlmllb", "Mlmllb", "Mlmlbf", "Mlcs01" })
        {
            Do("card " + card);
            Play(card);
        }
        Do("power player Mlmmtz 30");
        Do("card Mlzbac");
        Play("Mlzbac");
        // Two Mlmllb, one Mlmlbf and one Mlcs01 set the counters. Mlzbac adds 50 to the 30 Mlmmtz
        // and spends all Mlml.
        Assert.Equal((2, 1, 80), (Me.GetPowerAmount<Mlmllbnl>(), Me.GetPowerAmount<Mlmlbfbnl>(), Me.GetPowerAmount<Mlmmtz>()));
        Assert.False(Me.HasPower<Mlml>());
        Do("power 0 Mlmd 4");
        Do("end");
        Do("card Mlxqjh");
        Play("Mlxqjh");
        Assert.False(Enemy().HasPower<Mlmd>());
    }
}

using EVREVEL.Scripts.Cards;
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

/// <summary>The starter cards, played from the hand as written.</summary>
public class StarterManaCardTests : GameTest
{
    private PlayerCombatState Piles => Player.PlayerCombatState!;
    private int Mana => Me.GetPowerAmount<Mlml>();

    /// <summary>A fight (monsters as name:hp:damage, space-separated) with that much Mlml and only the named cards in hand.</summary>
    private void Ready(string monsters, int mana, params string[] cards)
    {
        Fight(monsters.Split(' '));
        foreach (var card in Piles.Draw.Cards.ToList()) CardCmd.Discard(new ThrowingPlayerChoiceContext(), card);
        Hand(mana, cards);
    }

    /// <summary>The hand goes to the discard pile; then that much Mlml and the named cards in hand.</summary>
    private void Hand(int mana, params string[] cards)
    {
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
        Assert.Equal(43, Enemy().CurrentHp);
        Play("Mldj", "0");
        Assert.Equal(33, Enemy().CurrentHp);
    }

    [Fact]
    public void MlfyBlocks7AndUpgraded9()
    {
        Ready("Slime:50:0", 0, "Mlfy", "Mlfy +");
        Play("Mlfy");
        Assert.Equal(9, Me.Block);
        Play("Mlfy");
        Assert.Equal(18, Me.Block);
    }

    [Fact]
    public void MllzPaysThreeManaAHit()
    {
        Ready("Slime:100:0", 2, "Mllz");
        Assert.Contains("refused", Play("Mllz"));
        Do("power player Mlml 10");
        Play("Mllz");
        Assert.Equal((76, 1), (Enemy().CurrentHp, Mana));
    }

    [Fact]
    public void MlmlbfTurnsManaIntoStrengthWithoutSpendingIt()
    {
        Ready("Slime:50:0", 4, "Mlmlbf", "Mlmlbf +");
        Play("Mlmlbf");
        Assert.Equal((4, 4, 4), (Me.GetPowerAmount<StrengthPower>(), Me.GetPowerAmount<Mlmlbfbnl>(), Mana));
        Do("power player Mlml 0");
        Play("Mlmlbf");
        Assert.Equal((4, 4), (Me.GetPowerAmount<StrengthPower>(), Me.GetPowerAmount<Mlmlbfbnl>()));
        Assert.IsType<Mlmlbf>(Assert.Single(Piles.Exhaust.Cards));
    }

    [Fact]
    public void MlzlHealsByTheManaLeft()
    {
        Ready("Slime:50:0", 7, "Mlzl", "Mlzl +");
        SetHp(Me, 50);
        Play("Mlzl");
        Assert.Equal((4, 54), (Mana, Me.CurrentHp));
        Do("power player Mlfzjn 1");
        Play("Mlzl");
        Assert.Equal((1, 56, 0), (Mana, Me.CurrentHp, Piles.Energy));
    }

    [Fact]
    public void MlzwGivesMlyqAndFreesYqtxCards()
    {
        Ready("Slime:50:0", 0, "Mlzw", "Mlxj", "Mldj");
        Play("Mlzw");
        Assert.Equal(5, Me.GetPowerAmount<Mlyq>());
        Assert.Equal([0, 1], Piles.Hand.Cards.Select(c => c.EnergyCost.GetWithModifiers()));
    }

    [Fact]
    public void MlzytxMarksTheTargetThenStunsIt()
    {
        Ready("Slime:30:0", 0, "Mlzytx");
        Play("Mlzytx", "0");
        Assert.Equal((25, 10, 10), (Enemy().CurrentHp, Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlzytxnl>()));
        Do("end");
        Assert.Equal((0, 0, true), (Enemy().GetPowerAmount<StrengthPower>(), Enemy().GetPowerAmount<Mlzytxnl>(), Enemy().IsStunned));
    }
}

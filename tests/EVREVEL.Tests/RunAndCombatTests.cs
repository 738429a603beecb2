/*
 * Checks a new EVREVEL run and the basic combat loop. Starting is refused while the character is
 * locked; once unlocked, the run has 70 HP, no gold, a ten-card deck and two relics. A first
 * combat spends and refills energy across a turn, and killing every monster wins the combat.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using Xunit;

namespace EVREVEL.Tests;

public class RunAndCombatTests : GameTest
{
    [Fact]
    public void RunAsEvrevelStartsWithHerDeckAndRelics()
    {
        // The lock is checked first: the start command is refused before UnlockEvrevel.
        Assert.Contains("refused: EvrevelCharacter is locked", Do("start EvrevelCharacter"));
        UnlockEvrevel();
        Do("start EvrevelCharacter");

        Assert.Equal((70, 70, 0), (Me.CurrentHp, Me.MaxHp, Player.Gold));
        // Grouping by runtime type name makes the deck check ignore card order.
        var deck = Player.Deck.Cards.GroupBy(c => c.GetType().Name).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal(new Dictionary<string, int> { ["Mldj"] = 4, ["Mlfy"] = 4, ["Mllz"] = 1, ["Mlmlbf"] = 1 }, deck);
        // Assert.Equal compares sequences, so the relic order matters as well.
        Assert.Equal([typeof(Mfsnfz), typeof(Mlyw)], Player.Relics.Select(r => r.GetType()));
    }

    [Fact]
    public void FirstCombatPlaysCardsAndTurns()
    {
        Fight("Slime:40:12");
        var combat = Player.PlayerCombatState!;
        Assert.Equal(3, combat.Energy);
        // Mlcs01 cards are left out; the remaining hand cards number five.
        Assert.Equal(5, combat.Hand.Cards.Count(c => c is not Mlcs01));
        Assert.Equal(2, Me.GetPowerAmount<Mlml>());
        Assert.Equal(2, Me.Block);

        Play("Mldj", "0");
        // Mldj takes 7, from 40 to 33.
        Assert.Equal(33, Enemy().CurrentHp);
        Play("Mlfy");
        // Mlfy's 7 adds to the starting 2 block.
        Assert.Equal(9, Me.Block);
        Do("card Mlwqdj");
        Assert.Contains("refused: not enough energy", Play("Mlwqdj", "0"));
        // Two plays leave 1 of 3 energy; the refused Mlwqdj spends none.
        Assert.Equal(1, combat.Energy);

        Do("end");
        // The 12-damage hit less 9 block costs 3 HP, and round 2 refills energy to 3.
        Assert.Equal(67, Me.CurrentHp);
        Assert.Equal(2, Game.Combat!.State.Round);
        Assert.Equal(3, combat.Energy);

    }

    [Fact]
    public void KillingEveryMonsterEndsTheCombat()
    {
        Fight("Slime:7:5", "Bat:7:5");
        Play("Mldj", "0");
        // The first kill leaves one monster, so the combat is not over; the second kill wins it.
        Assert.False(Game.Combat!.IsOver);
        Play("Mldj", "1");
        Assert.True(Game.Combat!.IsWon);
        Assert.Contains("combat won", Do("state"));
    }
}

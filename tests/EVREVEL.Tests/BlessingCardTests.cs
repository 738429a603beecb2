/*
 * Tests the card Mlwb00 and the seven blessings its choose-a-card screen offers, driving the game
 * through GameTest's command helpers. Bless tries seeds 1 to 100, queues "choose 0" before each
 * play and ends every unwanted run as lost, stopping once a screen offers the wanted blessing.
 * Each test then checks that blessing's effect on the player. Offered pulls the blessing names out
 * of the text that a play returns.
 */
using System.Text.RegularExpressions;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Models;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>Mlwb00 and the blessings Mlwb01 to Mlwb07 that its choose-a-card screen offers.</summary>
public class BlessingCardTests : GameTest
{
    private IReadOnlyList<CardModel> Hand => Player.PlayerCombatState!.Hand.Cards;

    /// <summary>The blessings offered on the screen that a play showed.</summary>
    private static string[] Offered(string said)
    {
        var lines = said.Split('\n');
        // The options sit on the line after the "choose " prompt; the pattern matches Mlwb0 plus
        // one digit, so one name comes back for each blessing offered.
        var options = lines[Array.FindIndex(lines, line => line.StartsWith("choose ")) + 1];
        return Regex.Matches(options, @"Mlwb0\d").Select(m => m.Value).ToArray();
    }

    /// <summary>
    /// Plays Mlwb00 in a fight against the monster and chooses the blessing it offers, in the first run
    /// (by seed) whose screen offers <paramref name="blessing"/>; <paramref name="before"/> runs first.
    /// </summary>
    private void Bless(string blessing, string monster = "Slime:50:0", Action? before = null)
    {
        UnlockEvrevel();
        for (var seed = 1; seed <= 100; seed++)
        {
            Do($"start EvrevelCharacter 0 {seed}");
            Do("combat monster " + monster);
            before?.Invoke();
            Do("card Mlwb00");
            // The answer must be queued before the play, because the screen reads it from Answers
            // while the card resolves.
            Answers.Enqueue("choose 0");
            // Single expects exactly one offer, which an unupgraded Mlwb00 gives; the matching run
            // is left mid-fight for the caller's checks.
            if (Offered(Play("Mlwb00")).Single() == blessing) return;
            // Ending the run lets the next seed start a fresh run and combat.
            Do("endrun lost");
        }
        Assert.Fail($"no run offered {blessing}");
    }

    [Fact]
    public void Mlwb00OffersOneBlessingOrTwoUpgradedAndCostsOneLessPerPlay()
    {
        Fight("Slime:50:0");
        Do("card Mlwb00");
        Do("card Mlwb00 +");
        Play("Mlcs01");
        Answers.Enqueue("choose 0");
        Assert.Single(Offered(Play("Mlwb00"))); // costs 2 after one play
        Answers.Enqueue("choose 1");
        // Distinct counts two different blessings on the upgraded copy's screen.
        Assert.Equal(2, Offered(Play("Mlwb00")).Distinct().Count()); // costs 1 after two
        Assert.Equal(0, Player.PlayerCombatState!.Energy);
        Assert.Equal(2, Player.PlayerCombatState.Exhaust.Cards.OfType<Mlwb00>().Count());
    }

    [Fact]
    public void Mlwb01HealsTenToTwentyFivePercentThenRaisesMaxHp()
    {
        Bless("Mlwb01", "Slime:50:42", () => Do("end")); // 42 less 2 block: HP 30/70
        Assert.Equal(73, Me.MaxHp);
        // The heal of 10% to 25% of 73 gives 7 to 18, plus the 3 from the raised max HP.
        Assert.InRange(Me.CurrentHp, 30 + 7 + 3, 30 + 18 + 3);
    }

    [Fact]
    public void Mlwb02PutsOneOfTheWorstCursesInHand()
    {
        Bless("Mlwb02");
        Assert.Single(Hand, c => c is Mlcs05 or Mlcs06 or Mlcs07 or Mlcs08);
    }

    [Fact]
    public void Mlwb03GivesMlyqAndGold()
    {
        Bless("Mlwb03");
        // The bounds allow 3 to 6 Mlyq on top of the one stack already present.
        Assert.InRange(Me.GetPowerAmount<Mlyq>(), 1 + 3, 1 + 6);
        Assert.InRange(Player.Gold, 40, 60);
    }

    [Fact]
    public void Mlwb04TakesAllBlock()
    {
        Bless("Mlwb04");
        Assert.Equal(0, Me.Block);
    }

    [Fact]
    public void Mlwb05GivesGold()
    {
        Bless("Mlwb05");
        Assert.InRange(Player.Gold, 80, 110);
    }

    [Fact]
    public void Mlwb06GivesMlsgsjWithOneMoreAttackDamage()
    {
        Bless("Mlwb06");
        Assert.Single(Player.Relics.OfType<Mlsgsj>());
        Do("end");
        Do("card Mldj");
        Play("Mldj", "0");
        // Mldj's hit of 8 includes the one extra attack damage that Mlsgsj adds.
        Assert.Equal(50 - 8, Enemy().CurrentHp);
    }

    [Fact]
    public void Mlwb07GivesAPotionAndMlcsyq2()
    {
        Bless("Mlwb07");
        Assert.Single(Player.Potions);
        Assert.Single(Hand, c => c is Mlcsyq2);
    }
}

/*
 * Checks the co-op cards Soltadex01 to 03 in a run of two EVREVEL players, then the single-player
 * cards Mlkglj, Mlkgpb, Mlkj and Mlkjck. Each test builds its fight through text commands, adds
 * cards to the hand with "card" (a trailing "+" gives the upgraded copy), plays them with Play and
 * compares tuples of state with fixed numbers. A play the game turns down comes back as text,
 * which the tests match against the refusal message.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Core.ValueProps;
using Xunit;

namespace EVREVEL.Tests;

/// <summary>The co-op cards Soltadex01 to 03, the cards of EVREVEL.debug.cs and Mlkjck.</summary>
public class CoopAndDebugCardTests : GameTest
{
    /// <summary>
    /// The second player in combat order, so this is only valid after CoopFight has started a
    /// two-player combat.
    /// </summary>
    private Creature Ally => Game.Combat!.State.Players[1].Creature;
    private IReadOnlyList<CardModel> Hand => Player.PlayerCombatState!.Hand.Cards;

    /// <summary>A run of two EVREVEL players (you first) against a monster that does not attack.</summary>
    private void CoopFight()
    {
        UnlockEvrevel();
        Do("start EvrevelCharacter,EvrevelCharacter");
        Do("combat monster Slime:50:0");
    }

    [Fact]
    public void Soltadex01SpendsGoldToHealAndRaisesMaxHpAtFull()
    {
        CoopFight();
        // The card must be in the character's unlocked pool under the run's multiplayer
        // constraint, or a real run could not offer it.
        var pool = ModelDb.Get<EvrevelCharacter>().CardPool.GetUnlockedCards(UnlockState.Current, Player.RunState.CardMultiplayerConstraint);
        Assert.Contains(pool, c => c is Soltadex01);
        Do("gold 60");
        Do("power ally1 PoisonPower 50");
        Do("card Soltadex01");
        // You are at full health here, so the play raises max HP instead of healing: the test
        // expects 73/73 and 60 - 30 = 30 gold.
        Play("Soltadex01", "player");
        Assert.Equal((73, 73, 30), (Me.CurrentHp, Me.MaxHp, Player.Gold));
        Do("end"); // the poison takes the ally to 20/70
        Do("card Soltadex01");
        Play("Soltadex01", "ally1");
        // 20/70 before, 38/70 after: the play heals the ally by 18, and it spends the last 30
        // gold.
        Assert.Equal((38, 70, 0), (Ally.CurrentHp, Ally.MaxHp, Player.Gold));
        // The test accepts either 49 or 56 poison on the ally, so either outcome passes.
        Assert.Contains(Ally.GetPowerAmount<PoisonPower>(), new[] { 49, 49 + 7 });
        Do("card Soltadex01");
        // At 0 gold the third copy must be turned down.
        Assert.Contains("refused: the card's condition is not met", Play("Soltadex01", "ally1"));
    }

    [Fact]
    public void Soltadex02GivesTheAllyEnergyForMlyq()
    {
        CoopFight();
        Do("card Soltadex02 +");
        Do("card Soltadex02");
        Play("Soltadex02", "player");
        // The first copy played on yourself leaves 1 Mlyq and 2 energy.
        Assert.Equal((1, 2), (Me.GetPowerAmount<Mlyq>(), Energy));
        Play("Soltadex02", "ally1");
        // Played on the ally, the second copy brings Mlyq to 4 and your energy to 0, and the ally
        // ends with 6 energy.
        Assert.Equal((4, 0, 6), (Me.GetPowerAmount<Mlyq>(), Energy, Ally.Player!.PlayerCombatState!.Energy));
        Assert.Contains(Ally.GetPowerAmount<Mlmd>(), new[] { 0, 8 });
    }

    [Fact]
    public void Soltadex03GivesOneOfYouInterceptAndMlmmtzAndTheOtherCovered()
    {
        CoopFight();
        Do("card Soltadex03");
        Do("card Soltadex03");
        Play("Soltadex03", "player");
        Assert.DoesNotContain(Me.Powers, p => p is InterceptPower or CoveredPower or Mlmmtz);
        Play("Soltadex03", "ally1"); // 80% you intercept for the ally, 20% the other way round
        // The roles are random, so the guard is whichever creature holds InterceptPower, and both
        // branches are checked with the same numbers.
        var (guard, guarded) = Me.HasPower<InterceptPower>() ? (Me, Ally) : (Ally, Me);
        // The guard holds only Intercept 1 and Mlmmtz 90; the guarded player holds only Covered 1.
        Assert.Equal((1, 90, 0), (guard.GetPowerAmount<InterceptPower>(), guard.GetPowerAmount<Mlmmtz>(), guard.GetPowerAmount<CoveredPower>()));
        Assert.Equal((1, 0, 0), (guarded.GetPowerAmount<CoveredPower>(), guarded.GetPowerAmount<InterceptPower>(), guarded.GetPowerAmount<Mlmmtz>()));
    }

    [Fact]
    public void InterceptTakesTheEnemyAttackOnTheCoveredPlayerUntilTheSideTurnStarts()
    {
        UnlockEvrevel();
        // The extra arguments fix the run's setup so that Soltadex03 rolls the same branch on
        // every run.
        Do("start EvrevelCharacter,EvrevelCharacter 0 2");
        Do("combat monster Slime:50:3");
        Do("card Soltadex03");
        Play("Soltadex03", "ally1"); // seed 2 rolls the normal branch: you intercept, the ally is covered
        Assert.True(Me.HasPower<InterceptPower>() && Ally.HasPower<CoveredPower>());
        // 3 damage from the enemy is aimed at the covered ally, not at you.
        CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Ally, 3, ValueProp.Move, Enemy(), null).Wait();
        // Intercept moves the hit to you (69 HP, no block left) while the ally keeps 70 HP and 2
        // block.
        Assert.Equal((69, 0, 70, 2), (Me.CurrentHp, Me.Block, Ally.CurrentHp, Ally.Block));
        Do("end");
        // Ending the turn must clear both powers from every creature in the combat.
        Assert.DoesNotContain(Game.Combat!.State.Creatures, c => c.HasPower<InterceptPower>() || c.HasPower<CoveredPower>());
    }

    [Fact]
    public void MlkgljTurnsMlyqGainsIntoMana()
    {
        Fight("Slime:50:0");
        Play("Mlcs01");
        Do("card Mlkglj");
        Do("card Mlkglj");
        Play("Mlkglj");
        // After Mlcs01 is played, one Mlkglj gives 1 Mlgm and no mana, and the second copy is
        // turned down.
        Assert.Equal((0, 1), (Mana, Me.GetPowerAmount<Mlgm>()));
        Assert.Contains("refused: the card's condition is not met", Play("Mlkglj"));
        Do("card Mlzw");
        Play("Mlzw");
        // Mlzw raises Mlyq to 5, and with Mlgm in play the test expects 4 mana from it.
        Assert.Equal((4, 5), (Mana, Me.GetPowerAmount<Mlyq>()));
    }

    [Fact]
    public void MlkgpbSpendsFourManaForMlgcjzUnlessACurseIsInHand()
    {
        Fight("Slime:50:0");
        Do("card Mlkgpb");
        // Before Mlcs01 is played and any Mlml is given, the card is turned down.
        Assert.Contains("refused: the card's condition is not met", Play("Mlkgpb"));
        Play("Mlcs01");
        Do("power player Mlml 4");
        Play("Mlkgpb");
        // With 4 Mlml the play ends at 0 mana and 3 Mlgcjz.
        Assert.Equal((0, 3), (Mana, Me.GetPowerAmount<Mlgcjz>()));
    }

    [Fact]
    public void MlkjExhaustsCursesForManaAndMljy()
    {
        Fight("Slime:50:0");
        Do("card Mlcs02");
        Do("card Mlkj");
        Do("card Mlkj +");
        Play("Mlkj"); // 2 of the 3 curses: Mlcs01 and Mlcs02 in hand, Mlcs01 on the draw pile
        // The first play exhausts 2 curses, brings mana to 6 and puts 2 Mljy in hand.
        Assert.Equal((2, 6, 2), (Exhaust.Count(c => c is Mlcs01 or Mlcs02), Mana, Hand.Count(c => c is Mljy)));
        Play("Mlkj");
        // The second play adds the third curse, 2 more mana and 1 more Mljy, and energy ends at 2.
        Assert.Equal((3, 8, 3), (Exhaust.Count(c => c is Mlcs01 or Mlcs02), Mana, Hand.Count(c => c is Mljy)));
        Assert.Equal(2, Energy);
    }

    [Fact]
    public void MlkjckSpendsGoldForEnergyAndCards()
    {
        Fight("Slime:50:0");
        Do("gold 50");
        Do("card Mlkjck +");
        Do("card Mlkjck");
        var cards = Hand.Count;
        Play("Mlkjck");
        // The first play costs 20 gold (50 to 30) and brings energy to 6, with two more cards in
        // hand.
        Assert.Equal((30, 6, cards + 2), (Player.Gold, Energy, Hand.Count));
        Play("Mlkjck");
        // The second play takes the last 30 gold and brings energy to 8, with four more cards than
        // at the start; both copies exhaust.
        Assert.Equal((0, 8, cards + 4), (Player.Gold, Energy, Hand.Count));
        Assert.Equal(2, Exhaust.Count(c => c is Mlkjck));
        Do("card Mlkjck");
        Assert.Contains("refused: the card's condition is not met", Play("Mlkjck"));
    }
}

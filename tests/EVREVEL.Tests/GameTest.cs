using Example;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVREVEL.Tests;

/// <summary>
/// Every test starts as example/ does: the mod is loaded through its [ModInitializer] once per
/// process, progress starts empty, and commands go through example's Game with queued answers.
/// </summary>
public abstract class GameTest
{
    protected readonly Queue<string> Answers = new();
    protected readonly Game Game;

    protected GameTest()
    {
        Example.Game.LoadMod();
        if (RunManager.Current != null) RunManager.EndRun(false);
        UnlockState.Current = new UnlockState();
        Game = new Game(() => Answers.TryDequeue(out var line) ? line : null);
    }

    protected Player Player => Game.Player!;
    protected Creature Me => Player.Creature;
    protected Creature Enemy(int index = 0) => Game.Combat!.State.Enemies[index];
    protected PlayerCombatState Piles => Player.PlayerCombatState!;
    protected IReadOnlyList<CardModel> Exhaust => Piles.Exhaust.Cards;
    protected int Energy => Piles.Energy;
    protected int Mana => Me.GetPowerAmount<Mlml>();
    protected int Curse => Me.GetPowerAmount<Mlyq>();

    /// <summary>Progress as a save holds it once the character's epoch is obtained: EVREVEL unlocked.</summary>
    protected void UnlockEvrevel() => UnlockState.Current.ObtainEpoch(ModelDb.Get<EVREVELCharacterEpoch>().Id);

    /// <summary>A run as EVREVEL and a combat against the given monsters (name:hp:damage[xhits]).</summary>
    protected void Fight(params string[] monsters)
    {
        UnlockEvrevel();
        Do("start EvrevelCharacter");
        Do("combat monster " + string.Join(' ', monsters));
    }

    /// <summary>A fight with Mlnl1 cleared and its Mlcs01 played away: Mlml 1, block 2, no curse in hand.</summary>
    protected void QuietFight(params string[] monsters)
    {
        Fight(monsters.Length == 0 ? ["Slime:100:0"] : monsters);
        Do("power player Mlnl1 0");
        Play("Mlcs01");
    }

    /// <summary>Puts new cards in a pile: the dev console adds each to the hand, the game's pile command moves it.</summary>
    protected CardModel Put(string card, PileType pile, int count = 1)
    {
        for (var i = 0; i < count; i++)
        {
            Do("card " + card);
            CardPileCmd.Add(Piles.Hand.Cards[^1], pile).Wait();
        }
        return pile.GetPile(Player).Cards[^1];
    }

    /// <summary>Plays the first hand card of that class (target: an enemy index, "player" or "ally1").</summary>
    protected string Play(string cardName, string target = "")
    {
        var hand = Player.PlayerCombatState!.Hand.Cards.ToList();
        var index = hand.FindIndex(card => card.GetType().Name == cardName);
        Assert.True(index >= 0, $"{cardName} is not in hand");
        return Do($"play {index} {target}");
    }

    /// <summary>Runs a command and fails on an error line or a thrown exception.</summary>
    protected string Do(string command)
    {
        var said = Game.Run(command);
        Assert.Null(Game.LastError);
        Assert.DoesNotContain("error:", said);
        return said;
    }
}

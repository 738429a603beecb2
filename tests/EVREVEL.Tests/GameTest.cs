using Example;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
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
        UnlockState.Current = new UnlockState();
        if (MegaCrit.Sts2.Core.Runs.RunManager.Current != null) MegaCrit.Sts2.Core.Runs.RunManager.EndRun(false);
        UnlockState.Current = new UnlockState();
        Game = new Game(() => Answers.TryDequeue(out var line) ? line : null);
    }

    protected Player Player => Game.Player!;
    protected Creature Me => Player.Creature;
    protected Creature Enemy(int index = 0) => Game.Combat!.State.Enemies[index];

    /// <summary>Progress as a save holds it once the character's epoch is obtained: EVREVEL unlocked.</summary>
    protected void UnlockEvrevel() => UnlockState.Current.ObtainEpoch(ModelDb.Get<EVREVELCharacterEpoch>().Id);

    /// <summary>A run as EVREVEL and a combat against the given monsters (name:hp:damage[xhits]).</summary>
    protected void Fight(params string[] monsters)
    {
        UnlockEvrevel();
        Do("start EvrevelCharacter");
        Do("combat monster " + string.Join(' ', monsters));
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

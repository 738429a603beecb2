using Example;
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

    /// <summary>Runs a command and fails on an error line or a thrown exception.</summary>
    protected string Do(string command)
    {
        var said = Game.Run(command);
        Assert.Null(Game.LastError);
        Assert.DoesNotContain("error:", said);
        return said;
    }
}

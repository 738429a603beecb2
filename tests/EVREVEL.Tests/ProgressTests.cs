/*
 * Whole runs are driven by start, combat and endrun commands, with checks on which epochs
 * UnlockState has obtained and which cards and relics the character's pools then unlock. The
 * endrun output names the character's unlock and ascension state and each epoch obtained. The last
 * two tests check the hand outline text in the state output, and adding and removing a keyword on
 * a card.
 */
using EVREVEL.Scripts;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Timeline.Scaffolding;
using Xunit;

namespace EVREVEL.Tests;

public class ProgressTests : GameTest
{
    /// <summary>
    /// True when UnlockState.Current holds the epoch whose id ModelDb gives for T.
    /// </summary>
    private static bool Has<T>() where T : EpochModel => UnlockState.Current.IsEpochObtained(ModelDb.Get<T>().Id);
    private static EvrevelCharacter Evrevel => ModelDb.Get<EvrevelCharacter>();

    [Fact]
    public void RunsUnlockTheCharacterAndHerEpochs()
    {
        Do("start Ironclad");
        // A lost run as another character unlocks EvrevelCharacter, but the card epoch's cards and
        // Mlgyez stay out of the pools.
        Assert.Contains("EvrevelCharacter: unlocked, ascension hidden", Do("endrun lost"));

        var pool = Evrevel.CardPool.GetUnlockedCards(UnlockState.Current, CardMultiplayerConstraint.SingleplayerOnly);
        Assert.DoesNotContain(pool, c => c is Mlyjgy or Mlkjck or Mlwb00);
        Assert.DoesNotContain(Evrevel.RelicPool.GetUnlockedRelics(UnlockState.Current), r => r is Mlgyez);
        Do("start EvrevelCharacter");
        // One lost run as the character obtains EVREVELCardEpoch, which adds three cards and three
        // relics to the pools.
        Do("endrun lost");
        Assert.True(Has<EVREVELCardEpoch>());
        pool = Evrevel.CardPool.GetUnlockedCards(UnlockState.Current, CardMultiplayerConstraint.SingleplayerOnly);
        Assert.Equal(3, pool.Count(c => c is Mlyjgy or Mlkjck or Mlwb00));
        Assert.Equal(3, Evrevel.RelicPool.GetUnlockedRelics(UnlockState.Current).Count(r => r is Mlgyez or Mljzf or Mlmfs));
        Assert.Equal(["Mlyjgy", "Mlkjck", "Mlwb00"], ModelDb.Get<EVREVELCardEpoch>().Cards.Select(c => c.GetType().Name));

        // Ascension 1 is refused until a won run reveals it.
        Assert.Contains("refused: ascension is not revealed", Do("start EvrevelCharacter 1"));
        Do("start EvrevelCharacter");
        Assert.False(Has<EVREVELVictoryEpoch>());
        Assert.Contains("EvrevelCharacter: unlocked, ascension revealed", Do("endrun won"));
        Assert.True(Has<EVREVELVictoryEpoch>());

        var stats = UnlockState.Current.StatsFor(Evrevel);
        (stats.EliteWins, stats.BossWins) = (14, 14);
        Do("start EvrevelCharacter 1");
        Do("combat elite Guard:7:1");
        // No card command comes first, so Play relies on Mldj being in the starting hand and fails
        // otherwise.
        Play("Mldj", "0");
        Do("endrun lost");
        Assert.True(Has<EVREVELEliteEpoch>());
        Assert.False(Has<EVREVELBossEpoch>());
        // The lost elite run obtains only the elite epoch. The won boss run then obtains both the
        // boss and the ascension-one epochs.
        Assert.False(Has<EVREVELAscensionOneEpoch>());
        Do("start EvrevelCharacter 1");
        Do("combat boss Lord:7:1");
        Play("Mldj", "0");
        Do("endrun won");
        Assert.True(Has<EVREVELBossEpoch>());
        Assert.True(Has<EVREVELAscensionOneEpoch>());
    }

    [Fact]
    public void EachBossWonCompletesAnActAndEndrunNamesItsEpoch()
    {
        UnlockEvrevel();
        Assert.DoesNotContain(Evrevel.CardPool.GetUnlockedCards(UnlockState.Current, CardMultiplayerConstraint.SingleplayerOnly), c => c is Mlmp);
        Do("start EvrevelCharacter");
        for (var boss = 0; boss < 3; boss++)
        {
            Do("combat boss Lord:7:1");
            Do("card Mldj");
            Play("Mldj", "0");
        }
        var said = Do("endrun lost");
        EpochModel[] acts = [ModelDb.Get<EVREVELAct1Epoch>(), ModelDb.Get<EVREVELAct2Epoch>(), ModelDb.Get<EVREVELAct3Epoch>()];
        // All three act epochs must appear in order, one line each.
        Assert.Contains(string.Concat(acts.Select(epoch => $"epoch obtained: {epoch.Id}\n")), said);
        Assert.Contains(Evrevel.CardPool.GetUnlockedCards(UnlockState.Current, CardMultiplayerConstraint.SingleplayerOnly), c => c is Mlmp);
    }

    [Fact]
    public void StoryHoldsItsEpochsInOrder()
    {
        var story = ModelDb.Get<EVREVELStory>();
        Assert.Equal("evrevel", story.Id);
        Assert.Equal([typeof(EVREVELCharacterEpoch), typeof(EVREVELCardEpoch), typeof(EVREVELAct1Epoch), typeof(EVREVELAct2Epoch),
            typeof(EVREVELAct3Epoch), typeof(EVREVELVictoryEpoch), typeof(EVREVELEliteEpoch), typeof(EVREVELBossEpoch),
            typeof(EVREVELAscensionOneEpoch)], story.Epochs.Select(e => e.GetType()));
        Assert.Equal(8, ModelDb.Get<EVREVELCharacterEpoch>().GetTimelineExpansion().Length);
        Assert.All(story.Epochs, e => Assert.Equal("evrevel", e.StoryId));
    }

    [Fact]
    public void HandOutlinesFollowTheirRules()
    {
        Fight("Slime:40:5");
        Do("card Mlsj");
        Do("card Mlsmgt");
        Assert.Contains("Mlsj (1) outline #ff0000", Do("state"));
        // Five enemy block removes Mlsj's outline.
        CreatureCmd.GainBlock(Enemy(), 5, ValueProp.Unpowered, null);
        Assert.DoesNotContain("outline #ff0000", Do("state"));

        CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Me, 48, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
        // 48 unblockable, unpowered damage takes 70 hp to 22, with no outline yet. One more point,
        // to 21, gives Mlsmgt its outline.
        Assert.Equal(22, Me.CurrentHp);
        Assert.DoesNotContain("outline #00ff00", Do("state"));
        CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Me, 1, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
        Assert.Contains("Mlsmgt (0) outline #00ff00", Do("state"));
    }

    [Fact]
    public void OwnedKeywordsAreFoundAddedAndRemoved()
    {
        Fight("Slime:40:5");
        Do("card Mlfy");
        var mlfy = Player.PlayerCombatState!.Hand.Cards.OfType<Mlfy>().Last();
        // Mlfl is read from ModelDb's canonical Mldj, while Cspy is added and removed on the
        // hand's own Mlfy.
        Assert.Contains(MyKeywords.Mlfl, ModelDb.Card<Mldj>().Keywords);
        Assert.DoesNotContain(MyKeywords.Cspy, mlfy.Keywords);
        CardCmd.ApplyKeyword(mlfy, MyKeywords.Cspy);
        Assert.Contains(MyKeywords.Cspy, mlfy.Keywords);
        CardCmd.RemoveKeyword(mlfy, MyKeywords.Cspy);
        Assert.DoesNotContain(MyKeywords.Cspy, mlfy.Keywords);
    }
}

/*
 * Each test grants potions with givepotion and drinks slot 0 with 'potion 0'. A used potion leaves
 * the belt, so repeated 'potion 0' calls drink each of the stack in turn. Checks read the player's
 * powers and the Mlyw relic's display.
 */
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using Xunit;

namespace EVREVEL.Tests;

public class PotionTests : GameTest
{
    private int Mlnl1 => Me.GetPowerAmount<Mlnl1>();

    /// <summary>Puts that many of the potion in the belt.</summary>
    private void Give(string potion, int count = 1)
    {
        for (var i = 0; i < count; i++) Do("givepotion " + potion);
    }

    [Fact]
    public void MlljysLowersMlnl1AndTheMlywCounterInAndOutOfCombat()
    {
        Fight("A:7:0");
        var relic = Player.GetRelic<Mlyw>()!;
        Give("Mlljys", 3);
        Do("power player Mlnl1 5");
        Do("potion 0");
        // Mlnl1 drops from 5 to 3, while from 1 it stays at 1, and the relic shows the same value
        // each time.
        Assert.Equal((3, 3), (Mlnl1, relic.DisplayAmount));
        Do("power player Mlnl1 1");
        Do("potion 0");
        Assert.Equal((1, 1), (Mlnl1, relic.DisplayAmount));

        Do("power player Mlnl1 6");
        Do("card Mldj");
        Play("Mldj", "0");
        // A card is played first, so the third potion is drunk mid-combat. The relic's 4 then
        // carries into the next combat's Mlnl1.
        Assert.Contains("used Mlljys", Do("potion 0"));
        Assert.Equal(4, relic.DisplayAmount);
        Do("combat monster B:50:0");
        Assert.Equal(4, Mlnl1);
    }

    [Fact]
    public void MlmyHealsThirtyAndGivesTenManaAndSevenMlyq()
    {
        Fight("A:50:50");
        Do("end");
        Give("Mlmy");
        Do("potion 0");
        Assert.Equal((52, 14, 9), (Me.CurrentHp, Mana, Curse));
    }

    [Fact]
    public void MlppslHitsEveryEnemyForTwentyAndGivesSixMllxnl()
    {
        Fight("A:30:0", "B:30:0");
        Give("Mlppsl");
        Do("potion 0");
        Assert.All(Game.Combat!.State.Enemies, e => Assert.Equal((10, 6), (e.CurrentHp, e.GetPowerAmount<Mllxnl>())));
    }

    [Fact]
    public void MlqcysMultipliesManaByTheMlyqBand()
    {
        Fight("A:50:0");
        Give("Mlqcys", 3);
        // Mlml is reset to 4 each round: Mlyq 0 gives 16 (x4), 3 gives 8 (x2) and 5 gives 4 (x1).
        foreach (var (curse, mana) in new[] { (0, 16), (3, 8), (5, 4) })
        {
            Do("power player Mlml 4");
            Do($"power player Mlyq {curse}");
            Do("potion 0");
            Assert.Equal(mana, Mana);
        }
    }

    [Fact]
    public void MlqxysLiftsUpToTenMlyqInCombatOnly()
    {
        UnlockEvrevel();
        Do("start EvrevelCharacter");
        Give("Mlqxys", 2);
        // The refused use outside combat keeps the potion, so both are still there for the combat.
        // 15 drops by 10 to 5, and 6 stops at 0.
        Assert.Contains("refused: Mlqxys can only be used in combat", Do("potion 0"));
        Do("combat monster A:50:0");
        Do("power player Mlyq 15");
        Do("potion 0");
        Assert.Equal(5, Curse);
        Do("power player Mlyq 6");
        Do("potion 0");
        Assert.Equal((0, 0), (Curse, Player.Potions.Count));
    }
}

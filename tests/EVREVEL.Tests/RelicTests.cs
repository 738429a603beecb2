/*
 * Tests EVREVEL's relics by starting a run, obtaining relics and entering a combat, then checking
 * HP, block, Mana, powers, piles and relic counters against fixed numbers. FightWith unlocks the
 * character before the start command, since a locked character is refused. It adds the relics
 * before the combat command, so their combat-start effects apply to that combat. Tests that follow
 * a relic between combats first win the fight, usually with one 7-damage Mldj against a 7- or 9-HP
 * monster, and then start a second combat in the same run.
 */
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using Xunit;

namespace EVREVEL.Tests;

public class RelicTests : GameTest
{
    /// <summary>
    /// Expression-bodied, so each call reads the pile as it is at that moment; counts taken after a
    /// play see the updated pile.
    /// </summary>
    private IEnumerable<CardModel> Pile(PileType pile) => Player.GetPile(pile).Cards;

    /// <summary>A run as EVREVEL, the relics obtained right after the start, then a combat against the monsters.</summary>
    private void FightWith(string relics, params string[] monsters)
    {
        UnlockEvrevel();
        Do("start EvrevelCharacter");
        // Split on single spaces, so each relic is one space-free token, obtained in the order
        // given.
        foreach (var relic in relics.Split(' ')) Do("relic " + relic);
        Do("combat monster " + string.Join(' ', monsters));
    }

    /// <summary>Adds the card to the hand and plays it.</summary>
    private string Add(string card, string target = "")
    {
        Do("card " + card);
        // The card is created in hand first, so the play does not depend on the starting draw; the
        // returned text is Play's outcome, which tests search for refusal or "played" messages.
        return Play(card, target);
    }

    [Fact]
    public void MfsnfzAddsTwoManaThenBlocksForAllMana()
    {
        // A plain Fight keeps the starting relics Mfsnfz and Mlyw: the first turn gives 2 Mana and
        // block equal to it.
        Fight("A:50:0");
        Assert.Equal((2, 2), (Mana, Me.Block));
        // Mlml set to 3 plus the turn's 2 gives 5 Mana and, again, 5 block.
        Do("power player Mlml 3");
        Do("end");
        Assert.Equal((5, 5), (Mana, Me.Block));
    }

    [Fact]
    public void TouchOfOrobasGivesMfsnfzsjAndArchaicToothGivesMllzsj()
    {
        UnlockEvrevel();
        Do("start EvrevelCharacter");
        Do("relic TouchOfOrobas");
        Do("relic ArchaicTooth");
        // TouchOfOrobas swaps the starter Mfsnfz for Mfsnfzsj; ArchaicTooth swaps the deck's
        // single Mllz for Mllzsj, hence counts 0 and 1.
        Assert.Null(Player.GetRelic<Mfsnfz>());
        Assert.NotNull(Player.GetRelic<Mfsnfzsj>());
        Assert.Equal((0, 1), (Pile(PileType.Deck).Count(c => c is Mllz), Pile(PileType.Deck).Count(c => c is Mllzsj)));

        Do("combat monster A:50:0");
        // The swapped relic's first turn gives 3 Mana, 1 Mlxhtz and 3 block, against 2 Mana and 2
        // block without it.
        Assert.Equal((3, 1, 3), (Mana, Me.GetPowerAmount<Mlxhtz>(), Me.Block));
    }

    [Fact]
    public void MlywCarriesMlnl1FromCombatToCombat()
    {
        Fight("A:7:0");
        var relic = Player.GetRelic<Mlyw>();
        // The run starts with 2 Mlnl1 and a Curse value of 1.
        Assert.Equal((2, 1), (Me.GetPowerAmount<Mlnl1>(), Curse));
        Do("power player Mlnl1 5");
        // One 7-damage Mldj kills the 7-HP monster, ending the combat so the next combat command
        // can run.
        Add("Mldj", "0");
        Do("combat monster B:7:0");
        // The same relic instance is kept, and the 5 Mlnl1 set in the last combat is restored.
        Assert.Same(relic, Player.GetRelic<Mlyw>());
        Assert.Equal((5, 1), (Me.GetPowerAmount<Mlnl1>(), Curse));
        Do("power player Mlnl1 0");
        Add("Mldj", "0");
        Do("combat monster C:7:0");
        // A carried amount of 0 comes back as 1, not 0.
        Assert.Equal(1, Me.GetPowerAmount<Mlnl1>());
    }

    [Fact]
    public void MlywGivesAnExtraTurnForTwoMlewhhAndExhaustsSomeCspyCards()
    {
        // 200 HP keeps the monster alive and its 5 damage shows whether its turn happened.
        Fight("A:200:5");
        Do("power player Mlewhh 2");
        Do("end");
        // Round 2 with HP still 70 shows the monster's hit was skipped, while 2 Mlewhh dropped to
        // 1.
        Assert.Equal((2, 70, 1), (Game.Combat!.State.Round, Me.CurrentHp, Me.GetPowerAmount<Mlewhh>()));

        Do("power player Mlml 20");
        for (var i = 0; i < 6; i++) Add("Mlwxmq");
        // Of six Mlwxmq plays with 20 Mlml, one copy is exhausted and five are discarded.
        Assert.Equal((1, 5), (Pile(PileType.Exhaust).Count(c => c is Mlwxmq), Pile(PileType.Discard).Count(c => c is Mlwxmq)));
    }

    [Fact]
    public void MlbxzjMakesMlcsyq2FreeAndItsPlayLiftsOneMlyq()
    {
        FightWith("Mlbxzj", "A:50:0");
        Do("power player Mlyq 8");
        Do("end");
        // Mlyq set to 8 reads as a Curse value of 9 after the turn end.
        Assert.Equal(9, Curse);
        Add("Mlcsyq2");
        // Playing Mlcs2 lowers it to 8 and leaves all 3 turn energy, so the card cost nothing.
        Assert.Equal((8, 3), (Curse, Energy));
    }

    [Fact]
    public void MlccssCostsOneEnergyAndRewardsMlcfExhaustsAcrossCombats()
    {
        FightWith("Mlccss", "A:7:10");
        // The relic takes one from the usual 3 max energy.
        Assert.Equal(2, Player.PlayerCombatState!.MaxEnergy);
        Do("end");
        // The 10-damage hit less 2 block leaves 62 HP; the second turn gives 4 Mana and 4 block.
        Assert.Equal((62, 4, 4), (Me.CurrentHp, Mana, Me.Block));
        Play("Mlcs01");
        // Mlcs01 here adds 3 HP, 2 Mana and 3 block.
        Assert.Equal((65, 6, 7), (Me.CurrentHp, Mana, Me.Block));
        var relic = Player.GetRelic<Mlccss>()!;
        Assert.Equal(1, relic.DisplayAmount);
        Add("Mldj", "0");
        Do("combat monster B:50:0");
        // The counter and the lowered max energy both last into the next combat.
        Assert.Equal((1, 2), (relic.DisplayAmount, Player.PlayerCombatState!.MaxEnergy));
    }

    [Fact]
    public void MlgyezKeepsMlszxxThroughDamageAndDoublesItsHeal()
    {
        FightWith("Mlgyez", "A:50:20");
        Do("power player Mlszxx 3");
        Do("end");
        // The 58 fits 70 less 18 (20 damage minus 2 block) plus 6, twice the 3 stored, and the
        // power is gone after its heal.
        Assert.Equal((58, 10, 4), (Me.CurrentHp, Mana, Energy));
        Assert.False(Me.HasPower<Mlszxx>());
    }

    [Fact]
    public void MljzfGivesFiveMlgcjzOnEnteringACombat()
    {
        FightWith("Mljzf", "A:50:0");
        Assert.Equal(5, Me.GetPowerAmount<Mlgcjz>());
    }

    [Fact]
    public void MlmfsCountsMltxPlaysAcrossCombatsAndGivesSevenManaOnTheFifth()
    {
        FightWith("Mlmfs", "A:7:0");
        var relic = Player.GetRelic<Mlmfs>()!;
        for (var i = 0; i < 3; i++) Add("Mlmlbf");
        Add("Mldj", "0");
        // Three plays set the counter to 3, and it keeps that value after the combat ends.
        Assert.Equal(3, relic.DisplayAmount);
        Do("combat monster B:50:0");
        Add("Mlmlbf");
        // The fourth play, in the next combat, makes 4; Mlmlbf spent the Mana, so it reads 0.
        Assert.Equal((4, 0), (relic.DisplayAmount, Mana));
        Add("Mlmlbf");
        Assert.Equal((0, 9), (relic.DisplayAmount, Me.GetPowerAmount<StrengthPower>())); // 2, then the 7 it gives first
    }

    [Fact]
    public void MlmlmpHealsAndGivesManaForMljyAndMlcs05ys()
    {
        FightWith("Mlmlmp", "A:50:22");
        // The 22-damage hit less 2 block takes 20 HP, leaving room under the 70 cap for the heals
        // checked next.
        Do("end");
        Add("Mljy");
        Assert.Equal((56, 7), (Me.CurrentHp, Mana));
        Add("Mlcs05ys");
        Assert.Equal((59, 12), (Me.CurrentHp, Mana));
    }

    [Fact]
    public void MlmmttPutsMlppslInThePotionBeltAtCombatStart()
    {
        FightWith("Mlmmtt", "A:50:0");
        // Assert.Single also proves the belt holds exactly one potion.
        Assert.IsType<Mlppsl>(Assert.Single(Player.Potions));
    }

    [Fact]
    public void MlrhjSparesYouMlcs07AndMlcs08TurnEndHarm()
    {
        FightWith("Mlrhj", "A:50:0");
        Do("card Mlcs07");
        Do("card Mlcs08");
        Do("end");
        // Holding Mlcs07 and Mlcs08 through the turn end still raises the Curse value to 20 and
        // leaves four Mljy in the deck; only HP loss and the debuffs are spared.
        Assert.Equal((70, 20, 4), (Me.CurrentHp, Curse, Pile(PileType.Deck).Count(c => c is Mljy)));
        Assert.False(Me.HasPower<WeakPower>() || Me.HasPower<FrailPower>() || Me.HasPower<VulnerablePower>());
    }

    [Fact]
    public void MlsgsjAttackBonusCarriesToTheNextCombat()
    {
        FightWith("Mlsgsj", "A:9:0");
        // The bonus is added straight on the relic: Mldj's 7 plus 2 kills the 9-HP monster.
        Player.GetRelic<Mlsgsj>()!.AddAttackBonus(2);
        Add("Mldj", "0");
        Assert.True(Game.Combat!.IsWon);
        Do("combat monster B:50:0");
        Add("Mldj", "0");
        // 50 less 41 is 9, so the +2 is kept in the next combat.
        Assert.Equal(41, Enemy().CurrentHp);
    }

    [Fact]
    public void MltnlfPutsOneFreeUpgradedMlyjgyInTheDrawPileEachCombat()
    {
        FightWith("Mltnlf", "A:7:0");
        var card = Assert.Single(Pile(PileType.Draw).OfType<Mlyjgy>());
        Assert.Equal((true, 0), (card.IsUpgraded, card.EnergyCost.GetWithModifiers()));
        Do("end");
        // Counting over all combat cards after the turn end shows no second copy was added on turn
        // two.
        Assert.Single(Player.PlayerCombatState!.AllCards.OfType<Mlyjgy>());
        Add("Mldj", "0");
        Do("combat monster B:50:0");
        // The next combat gets its own single copy.
        Assert.Single(Pile(PileType.Draw).OfType<Mlyjgy>());
    }

    [Fact]
    public void MlwqjpPutsOneFreeUpgradedRetainMlwqdjInHandEachCombat()
    {
        FightWith("Mlwqjp", "A:7:0");
        var card = Assert.Single(Pile(PileType.Hand).OfType<Mlwqdj>());
        Assert.Equal((true, 0, true), (card.IsUpgraded, card.EnergyCost.GetWithModifiers(), card.Keywords.Contains(CardKeyword.Retain)));
        Do("end");
        // Retain keeps the same instance in hand through the turn end.
        Assert.Same(card, Assert.Single(Player.PlayerCombatState!.AllCards.OfType<Mlwqdj>()));
        Assert.Equal(PileType.Hand, card.Pile!.Type);
        Add("Mldj", "0");
        Do("combat monster B:50:0");
        Assert.Single(Pile(PileType.Hand).OfType<Mlwqdj>());
    }

    [Fact]
    public void MlxhsGivesThreeMlyqAndThreeFreeYqtxCardsOnEachCombatsFirstTurn()
    {
        FightWith("Mlxhs", "A:7:0");
        var added = Pile(PileType.Draw).Where(c => c.Keywords.Contains(MyKeywords.Yqtx)).ToList();
        // A Curse value of 4 is the starting 1 plus the relic's 3 Mlyq; the three added Yqtx cards
        // cost 0.
        Assert.Equal((4, 3), (Curse, added.Count));
        Assert.All(added, c => Assert.Equal(0, c.EnergyCost.GetWithModifiers()));
        Do("end");
        // Mlmllb is excluded so only the relic's cards are counted; the turn end adds no new ones.
        Assert.Equal((5, 3), (Curse, Player.PlayerCombatState!.AllCards.Count(c => c.Keywords.Contains(MyKeywords.Yqtx) && c is not Mlmllb)));
        Add("Mldj", "0");
        Do("combat monster B:50:0");
        // The next combat starts again at 4.
        Assert.Equal(4, Curse);
    }

    [Fact]
    public void MlxtdAddsSixToMlflAttacksOnly()
    {
        FightWith("Mlxtd", "A:50:0");
        Add("Mldj", "0");
        // Mldj's 7 plus 6 takes 13, from 50 to 37.
        Assert.Equal(37, Enemy().CurrentHp);
        Add("Mlsj", "0");
        // Mlsj takes 18, the same as without the relic in StarterManaCardTests, so it gets no
        // bonus.
        Assert.Equal(19, Enemy().CurrentHp);
    }

    [Fact]
    public void MlxxhyStopsMltxAndMlflPlaysAndSpreadsMlmdEqualToMlyq()
    {
        FightWith("Mlxxhy", "A:50:0", "B:50:0");
        // Each of two enemies starts with 1 Mlmd.
        Assert.Equal((1, 1), (Enemy(0).GetPowerAmount<Mlmd>(), Enemy(1).GetPowerAmount<Mlmd>()));
        Do("card Mldj");
        Assert.Contains("refused: something stops the play", Play("Mldj", "0"));
        Do("card Mlmlbf");
        Assert.Contains("refused: something stops the play", Play("Mlmlbf"));
        // Mlfy is not stopped, so the refusals are limited to the cards above.
        Assert.Contains("played Mlfy", Add("Mlfy"));
        Do("power player Mlyq 3");
        Do("end");
        // With Mlyq set to 3, the turn end leaves the second enemy at 5 Mlmd.
        Assert.Equal(5, Enemy(1).GetPowerAmount<Mlmd>());
    }

    [Fact]
    public void MlzssjMakesMlmlsxHitEveryEnemy()
    {
        FightWith("Mlzssj", "A:30:0", "B:30:0", "C:30:0");
        Add("Mlmlsx", "1");
        // Only enemy 1 is targeted, yet all three take 9, from 30 to 21.
        Assert.Equal([21, 21, 21], Game.Combat!.State.Enemies.Select(e => e.CurrentHp));
    }

    [Fact]
    public void MlzzydHealsOnYourMllxnlAndOnTheDeathOfAnEnemyWithIt()
    {
        FightWith("Mlzzyd", "A:10:20");
        Do("end");
        Add("Mldjlx", "0");
        // After the turn end HP is 52 (20 damage less 2 block); Mldjlx applies 3 Mllxnl and HP
        // reaches 54.
        Assert.Equal((54, 3), (Me.CurrentHp, Enemy().GetPowerAmount<Mllxnl>()));
        Add("Mldj", "0");
        // Mldj kills the 3-HP enemy that carries Mllxnl, and HP rises by 7 to 61.
        Assert.Equal(61, Me.CurrentHp);
    }
}

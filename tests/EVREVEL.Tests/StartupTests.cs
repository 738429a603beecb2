/*
 * Checks what start-up has registered. The EvrevelCharacter model starts locked and is unlocked by
 * obtaining its epoch. Its card, relic and potion pools have fixed sizes, and Mljy joins the
 * shared status pool. The eight custom keywords are distinct values outside the CardKeyword enum.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.CardPools;
using MegaCrit.Sts2.Core.Unlocks;
using EVREVEL.Scripts;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using Xunit;

namespace EVREVEL.Tests;

public class StartupTests : GameTest
{
    [Fact]
    public void InitRegistersCharacterPoolsAndKeywords()
    {
        var evrevel = ModelDb.Find<CharacterModel>("EvrevelCharacter")!;
        // UnlockState.Current is shared state, so the locked check must come before the epoch is
        // obtained.
        Assert.False(evrevel.IsUnlocked(UnlockState.Current));
        Assert.Contains("EvrevelCharacter: locked", Example.Game.Characters());
        UnlockState.Current.ObtainEpoch(ModelDb.Get<EVREVELCharacterEpoch>().Id);
        Assert.True(evrevel.IsUnlocked(UnlockState.Current));

        Assert.IsType<EvrevelCardPool>(evrevel.CardPool);
        Assert.IsType<EvrevelRelicPool>(evrevel.RelicPool);
        Assert.IsType<EvrevelPotionPool>(evrevel.PotionPool);
        // Exact counts fail as soon as a card, relic or potion is added to or removed from a pool.
        Assert.Equal(103, evrevel.CardPool.AllCards.Count);
        Assert.Contains(ModelDb.Get<StatusCardPool>().AllCards, card => card is EVREVEL.Scripts.Cards.Mljy);
        Assert.Equal(19, evrevel.RelicPool.AllRelics.Count);
        Assert.Equal(5, evrevel.PotionPool.AllPotions.Count);

        CardKeyword[] keywords = [MyKeywords.Yqtx, MyKeywords.Mltx, MyKeywords.Mlfl, MyKeywords.Mlcf, MyKeywords.Mljx,
            MyKeywords.Mlzjlx, MyKeywords.Cspy, MyKeywords.Cszzmodified];
        Assert.Equal(8, keywords.Distinct().Count());
        // Enum.IsDefined being false shows that none of the keywords is one of CardKeyword's
        // declared members.
        Assert.All(keywords, k => Assert.False(Enum.IsDefined(k)));
        Assert.Equal(MyKeywords.Yqtx, MyKeywords.Yqtx);
    }
}

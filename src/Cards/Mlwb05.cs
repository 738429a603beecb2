/*
 * Defines the plainest blessing card in the set: a pure gold reward. OnChosen plays the cast
 * animation and draws a gold amount from 80 to 110 with the run's shuffle RNG. It plays the gold
 * sound only outside test mode, then grants the gold to the owner. Unlike Mlwb03, this card
 * carries no drawback.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Context;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.TestSupport;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 老板的示好：获得80~110金币。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwb05 : ModCardTemplate, KnowledgeDemon.IChoosable
{
    /// <summary>
    /// This card is never upgraded or generated in combat; the picker is its only source.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    protected override IEnumerable<DynamicVar> CanonicalVars => [];
    public override CardAssetProfile AssetProfile => new CardAssetProfile("res://EVREVEL/ui/cards/mlwb05.png", null, "res://EVREVEL/ui/kakuang/wbk.png");

    // 构造函数
    public Mlwb05() : base(
        canonicalEnergyCost: -1,
        type: CardType.Status,
        rarity: CardRarity.Status,
        targetType: TargetType.None,
        shouldShowInCardLibrary:false)
    {
    }

    public async Task OnChosen()
    {
        await CreatureCmd.TriggerAnim(base.Owner.Creature, "cast", base.Owner.Character.CastAnimDelay);
        Rng rng = base.Owner.RunState.Rng.Shuffle;
        // The bounds 80 and 111 give 80 to 110 gold. Example: a roll of 95 grants 95 gold.
        int goldAmount = rng.NextInt(80, 111);
        // The test-mode check affects only the sound, so runs in test mode still receive the gold.
        if (TestMode.IsOff)
        {
            SfxCmd.Play("event:/sfx/ui/gold_gain");
        }

        await PlayerCmd.GainGold(goldAmount, base.Owner);
    }
}

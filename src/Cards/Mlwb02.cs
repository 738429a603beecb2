/*
 * Defines a blessing card with the same Status, hidden, non-upgradable setup as the other choices.
 * Its OnChosen plays a hurt animation and draws an index from 0 to 3 with the run's shuffle RNG.
 * The switch maps that index to one of four Mlcs cards, and one copy of that card goes into the
 * owner's hand with a preview. Each of the four cards has an equal chance.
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
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 夜半的鬼火：随机将一张MLCS系列卡加入手牌。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwb02 : ModCardTemplate, KnowledgeDemon.IChoosable
{
    /// <summary>
    /// Generation in combat is disabled, so this card only appears when the Mlwb00 picker creates
    /// it.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    protected override IEnumerable<DynamicVar> CanonicalVars => [];
    public override CardAssetProfile AssetProfile => new CardAssetProfile("res://EVREVEL/ui/cards/mlwb02.png", null, "res://EVREVEL/ui/kakuang/wbk.png");

    // 构造函数
    public Mlwb02() : base(
        canonicalEnergyCost: -1,
        type: CardType.Status,
        rarity: CardRarity.Status,
        targetType: TargetType.None,
        shouldShowInCardLibrary:false)
    {
    }

    public async Task OnChosen()
    {

        await CreatureCmd.TriggerAnim(base.Owner.Creature, "hurt", base.Owner.Character.CastAnimDelay);
        Rng rng = base.Owner.RunState.Rng.Shuffle;
        // NextInt(4) yields 0 through 3, and each value has a case below. If this bound is raised,
        // the extra indices match no case and add nothing.
        int randomIndex = rng.NextInt(4);
        switch (randomIndex)
        {
        case 0:
            // Each case passes the owner's creature, the Hand pile, a count of 1 and the owner.
            // The cases differ only in the card type. Example: a roll of 0 adds one Mlcs08.
            await CardPileCmd.AddToCombatAndPreview<Mlcs08>([Owner.Creature], PileType.Hand, 1, Owner);
            break;
        case 1:
            await CardPileCmd.AddToCombatAndPreview<Mlcs07>([Owner.Creature], PileType.Hand, 1, Owner);
            break;
        case 2:
            await CardPileCmd.AddToCombatAndPreview<Mlcs06>([Owner.Creature], PileType.Hand, 1, Owner);
            break;
        case 3:
            await CardPileCmd.AddToCombatAndPreview<Mlcs05>([Owner.Creature], PileType.Hand, 1, Owner);
            break;
        }
    }
}

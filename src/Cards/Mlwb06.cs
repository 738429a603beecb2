/*
 * Defines a blessing card that strengthens the Mlsgsj relic. OnChosen plays the cast animation and
 * looks the relic up on the owner. If the relic is held, its attack bonus is raised by 1.
 * Otherwise a new Mlsgsj is obtained through RelicCmd, and the same +1 is applied to the returned
 * instance. Either way, one call adds exactly one point of bonus.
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
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Relics;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 孤独的锻造：遗物神秘双手的攻击伤害+1。若玩家未持有 神秘双手 则获得一个。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwb06 : ModCardTemplate, KnowledgeDemon.IChoosable
{
    /// <summary>
    /// An upgrade cap of 0 means the +1 bonus never scales.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    protected override IEnumerable<DynamicVar> CanonicalVars => [];
    public override CardAssetProfile AssetProfile => new CardAssetProfile("res://EVREVEL/ui/cards/mlwb06.png", null, "res://EVREVEL/ui/kakuang/wbk.png");

    // 构造函数
    public Mlwb06() : base(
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

        // GetRelic returns null when the owner lacks the relic, which selects the obtain branch
        // below.
        EVREVEL.Scripts.Relics.Mlsgsj? heldMlsgsj = base.Owner.GetRelic<EVREVEL.Scripts.Relics.Mlsgsj>();
        if (heldMlsgsj != null)
        {
            heldMlsgsj.AddAttackBonus(1);
        }
        else
        {
            // Obtain may return null. The null-conditional then skips the bonus, so the owner ends
            // with no extra point from this pick.
            Mlsgsj? obtainedMlsgsj = await RelicCmd.Obtain<EVREVEL.Scripts.Relics.Mlsgsj>(base.Owner);
            obtainedMlsgsj?.AddAttackBonus(1);
        }
    }
}

/*
 * Common relic, gated behind the Act 3 epoch, that heals the owner around Mllxnl. The owner heals
 * 2 whenever they raise Mllxnl on an enemy. The owner heals 7 whenever an enemy dies while
 * carrying Mllxnl. Both heal amounts are flat constants, whatever the stack counts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.HoverTips;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Combat;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct3Epoch))]
public class Mlzzyd : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Common;

    private const int HealOnApply = 2;
    private const int HealOnDeath = 7;

    /// <summary>
    /// Left empty, because the heal amounts are constants rather than dynamic vars.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
    };

    /// <summary>
    /// Adds the Mllxnl tooltip next to the relic's own tooltip.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mllxnl>()
        ];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlzzyd.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlzzyd.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlzzyd.png"
    );

    /// <summary>
    /// This hook sees every power change in combat. All three conditions must hold: the power is
    /// Mllxnl, the owner's creature applied it, and it sits on an enemy.
    /// </summary>
    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature applier, CardModel cardSource)
    {
        if (power is EVREVEL.Scripts.Powers.Mllxnl &&
            applier == Owner.Creature &&
            power.Owner.Side == CombatSide.Enemy)
        {
            
            // Only increases heal, so reductions and expiry do not. Applying 4 stacks still heals
            // just 2.
            if (amount > 0)
            {
                Flash();
                await CreatureCmd.Heal(Owner.Creature, HealOnApply, true);
            }
        }
    }
    
    public override async Task AfterDeath(PlayerChoiceContext choiceContext, Creature target, bool wasRemovalPrevented, float deathAnimLength)
    {
        // Whoever applied the Mllxnl, any enemy that dies with it triggers the heal.
        if (target.Side == CombatSide.Enemy && target.HasPower<EVREVEL.Scripts.Powers.Mllxnl>())
        {
            Flash();
            await CreatureCmd.Heal(Owner.Creature, HealOnDeath, true);
        }
    }
}

/*
 * A stacking buff that pays out once at the start of its owner's turn. It heals by its stack
 * count, applies twice that many Mlml stacks, then removes itself. Taking unblocked damage before
 * then removes it with no payout, unless the owning player holds an Mlgyez relic. That relic also
 * doubles the heal and grants one energy.
 */
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Combat;
using EVREVEL.Scripts.Relics;
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlszxx : ModPowerTemplate
{
    public override STS2RitsuLib.Scaffolding.Content.PowerAssetProfile? AssetProfile =>
        new STS2RitsuLib.Scaffolding.Content.PowerAssetProfile(
            "res://EVREVEL/ui/powers/mlszxx.png",
            "res://EVREVEL/ui/powers/mlszxx.png"
        );
    
    public override PowerType Type => PowerType.Buff;
    
    public override PowerStackType StackType => PowerStackType.Counter;
    
    /// <summary>
    /// Non-player owners never count as holding the relic.
    /// </summary>
    private bool HasMlgyezRelic()
    {
        if (Owner.Player == null) return false;
        return Owner.Player.Relics.Any(r => r is Mlgyez);
    }
    
    public override async Task AfterDamageReceived(
        PlayerChoiceContext choiceContext,
        Creature target,
        DamageResult result,
        ValueProp props,
        Creature? dealer,
        CardModel? cardSource)
    {
        // Damage fully absorbed by block leaves UnblockedDamage at 0 and keeps the buff.
        if (target == Owner && result.UnblockedDamage != 0)
        {
            if (!HasMlgyezRelic())
            {
                await PowerCmd.Remove(this);
            }
        }
    }
    
    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        MegaCrit.Sts2.Core.Entities.Players.Player player)
    {
        if (player == Owner.Player && base.Amount > 0)
        {
            int healAmount = base.Amount;
            // The Mlml gain is computed before the relic doubling, so it is always twice the stack
            // count. With 3 stacks and the relic: heal 6, Mlml 6 and 1 energy. Without the relic:
            // heal 3 and Mlml 6.
            int manaGain = healAmount * 2;
            
            bool hasRelic = HasMlgyezRelic();
            if (hasRelic)
            {
                healAmount = base.Amount * 2;
            }
            
            await CreatureCmd.Heal(Owner, healAmount, true);
            await PowerCmd.Apply<Scripts.Powers.Mlml>(choiceContext, Owner, manaGain, Owner, null, false);
            
            if (hasRelic)
            {
                await PlayerCmd.GainEnergy(1, Owner.Player);
            }
            
            await PowerCmd.Remove(this);
        }
    }
}

/*
 * A counter buff that raises its owner's max HP by its amount just before the owner takes damage
 * from another creature holding a positive Mlmd power, provided the owner has no block at that
 * moment.
 */
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlxjtz : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/mlxjtz.png", "res://EVREVEL/ui/powers/mlxjtz.png");
    
    public override async Task BeforeDamageReceived(PlayerChoiceContext choiceContext, Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        // All guards must pass: the damage targets the owner, the dealer is known and is not the
        // owner, and block is zero. Example: Amount 3, no block, dealer with Mlmd 1 gives 3 max HP
        // before the hit lands.
        if (target != Owner || dealer == null || dealer == Owner || Owner.Block > 0)
            return;
            
        var mlmdPower = dealer.GetPower<Mlmd>();
        if (mlmdPower == null || mlmdPower.Amount <= 0)
            return;
            
        // The whole stack count is the gain; stacks are not spent by it.
        var hpGain = Amount;
        if (hpGain > 0)
        {
            await CreatureCmd.GainMaxHp(Owner, hpGain);
        }
    }
}

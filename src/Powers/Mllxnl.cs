using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Bleed debuff counter that runs down like Poison: at the start of its owner's side turn it deals
/// Amount unblockable, unpowered damage to its owner, then loses 1 stack, so n stacks deal
/// n(n+1)/2 in total.
/// </summary>
[RegisterPower]
public class Mllxnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile("res://EVREVEL/ui/powers/mllxnl.png", "res://EVREVEL/ui/powers/mllxnl.png");

    public override async Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
    {
        // Only the owner's own side ticks, and only while the owner is still alive.
        if (side != Owner.Side || !Owner.IsAlive || Amount <= 0)
            return;

        Flash();
        await CreatureCmd.Damage(
            new ThrowingPlayerChoiceContext(),
            Owner,
            Amount,
            ValueProp.Unblockable | ValueProp.Unpowered,
            null,
            null);

        // The stack is lowered after the hit, so 3 stacks deal 3, then 2, then 1.
        if (Owner.IsAlive)
        {
            await PowerCmd.Decrement(this);
        }
    }
}

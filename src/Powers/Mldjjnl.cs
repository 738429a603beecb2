/*
 * Reflects damage back at whoever hits the owner, spending one stack of itself per reflection.
 * After the owner takes damage from another creature, it reads the owner's Mlml amount and deals
 * that much back to the attacker, with the owner as the source. It then lowers its own count by
 * one. Mlml itself is only read, never spent.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// mldjjnl: 若有【凛】，受击为玩家自己时，对击打者反伤【凛】等量伤害。
    /// mldjjnl: If player has Mlml when owner is hit, deal that amount back to the attacker.
    /// </summary>
    [RegisterPower]
    // mldjjnl: 反伤能力 / Reflect power
    public class Mldjjnl : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Counter;

        public override PowerAssetProfile AssetProfile =>
            new PowerAssetProfile(
                "res://EVREVEL/ui/powers/mldjjnl.png",
                "res://EVREVEL/ui/powers/mldjjnl.png"
            );

        public override async Task AfterDamageReceived(
            PlayerChoiceContext choiceContext,
            Creature target,
            DamageResult result,
            ValueProp props,
            Creature dealer,
            CardModel cardSource)
        {
            // A hit only reflects if it lands on the owner and comes from a known creature other
            // than the owner. A null dealer leaves nothing to hit back, and without the self
            // check, self-inflicted damage would be reflected onto the owner.
            if (target != Owner)
            {
                return;
            }

            if (dealer == null)
            {
                return;
            }

            if (dealer == Owner)
            {
                return;
            }

            // The reflected amount ignores how much damage was actually taken. With 5 Mlml, any
            // qualifying hit deals 5 to the attacker. With zero or negative Mlml, nothing is
            // reflected and the stack is kept.
            int currentMana = Owner.GetPowerAmount<Mlml>();
            if (currentMana <= 0)
            {
                return;
            }

            await CreatureCmd.Damage(
                choiceContext,
                dealer,
                currentMana,
                ValueProp.Unblockable | ValueProp.Unpowered,
                Owner,
                null
            );

            // Applying -1 of itself removes one stack per reflection, so 3 stacks become 2.
            await PowerCmd.Apply<Mldjjnl>(
                choiceContext,
                Owner,
                -1,
                Owner,
                default,
                false
            );
        }
    }
}

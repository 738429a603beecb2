/*
 * A debuff that gives back Strength equal to its stacks, once. This happens either at the end of
 * the owner's side's turn, after which it removes itself, or when it is removed some other way.
 * Both paths go through RestoreStrength, whose flag lets only the first call apply Strength.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// mlgwrh: 不弱幻
    /// 回合结束或被移除时，按层数归还力量，且只归还一次。
    /// mlgwrh: restores strength equal to its amount once, at turn end or when removed
    /// </summary>
    [RegisterPower]
    // mlgwrh: 不弱幻 能力
    public class Mlgwrh : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Debuff;

        public override PowerStackType StackType => PowerStackType.Counter;

        public override PowerAssetProfile AssetProfile =>
            new PowerAssetProfile(
                "res://EVREVEL/ui/powers/mlgwrh.png",
                "res://EVREVEL/ui/powers/mlgwrh.png"
            );

        /// <summary>
        /// This flag is never reset, so one instance restores Strength at most once. If
        /// AfterRemoved runs after the turn-end path, it returns early.
        /// </summary>
        private bool _isRestoring = false; // 防止重复归还

        public override async Task BeforeSideTurnEnd(
            PlayerChoiceContext choiceContext,
            CombatSide side,
            IEnumerable<Creature> participants)
        {
            if (side != Owner.Side) return;

            await RestoreStrength(choiceContext);

            // 移除自身能力
            await PowerCmd.Remove(this);
        }

        // 若被其它能力/事件移除也归还一次，保证“结束时恢复失去的量”
        public override async Task AfterRemoved(Creature oldOwner)
        {
            // AfterRemoved receives no choice context, so a new one is created for the Strength
            // apply.
            var choiceContext = new ThrowingPlayerChoiceContext();

            await RestoreStrength(choiceContext);
        }

        /// <summary>
        /// 恢复力量的公共方法
        /// </summary>
        private async Task RestoreStrength(PlayerChoiceContext choiceContext)
        {
            if (_isRestoring) return; // 防止重复归还

            // The flag is set before awaiting, and even when Amount is zero, so any later call
            // never restores. With 3 stacks, the owner gains 3 Strength.
            _isRestoring = true;
            
            int strengthReduction = Amount; // 1:1 对应失去的量
            if (strengthReduction > 0)
            {
                await PowerCmd.Apply<StrengthPower>(choiceContext, Owner, strengthReduction, Owner, null);
            }
        }
    }
}

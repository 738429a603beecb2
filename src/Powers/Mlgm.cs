/*
 * Turns the owner's own applications of Mlyq into Mlml: each Mlyq stack the owner adds yields as
 * many Mlml as this power has stacks. Only the applier is checked, so Mlyq the owner puts on any
 * creature counts. Mlyq applied by anyone else does not.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// mlgm: 拥有者自己施加【弥】时，每新增一层【弥】获得等同本能力层数的【凛】。
    /// mlgm: 【弥】的被动能力。
    /// </summary>
    [RegisterPower]
    // mlgm: 弥（小偷命） 能力
    public class Mlgm : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Counter;

        public override PowerAssetProfile AssetProfile =>
            new PowerAssetProfile(
                "res://EVREVEL/ui/powers/mlgm.png",
                "res://EVREVEL/ui/powers/mlgm.png"
            );

        public override async Task AfterPowerAmountChanged(
            PlayerChoiceContext choiceContext,
            PowerModel power,
            decimal amount,
            Creature? applier,
            CardModel? cardSource)
        {
            // 需满足：
            // 1）变化的能力为【弥】
            // 2）弥的层数增加（amount > 0）
            // 3）叠加者与 mlgm 拥有者为同一角色
            if (amount > decimal.Zero &&
                applier == Owner &&
                power is Mlyq)
            {
                Flash();
                // The reward is based on this change, not on Mlyq's new total. With 2 stacks of
                // this power, gaining 3 Mlyq gives 6 Mlml.
                int mlgmAmount = Amount;

                // 直接按照本次新增的【弥】层数进行奖励，而非重新读取最新总层数。
                decimal manaGain = mlgmAmount * amount;
                // The apply is skipped when this power's Amount is zero or negative. The Mlml
                // gained re-enters this hook but fails the Mlyq check, so it does not loop.
                if (manaGain > decimal.Zero)
                {
                    await PowerCmd.Apply<Mlml>(
                        choiceContext,
                        Owner,
                        manaGain,
                        Owner,
                        cardSource);
                }
            }
        }
    }
}

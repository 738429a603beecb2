/*
 * Raises the owner's maximum energy by its stack count. At the start of each of the owner's turns,
 * it grants that many Mlml and heals that much. Both hooks read the current Amount, so gaining or
 * losing stacks changes all three effects together.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// mlfzjn: 抚慰：每层提供 1 点能量上限；回合开始时获得等量【凛】并恢复等量生命值。
    /// mlfzjn: comfort; +1 max energy per stack, gain Mlml and heal by the amount each turn.
    /// </summary>
    [RegisterPower]
    // mlfzjn: 抚慰 能力
    public class Mlfzjn : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Counter;

        public override PowerAssetProfile AssetProfile =>
            new PowerAssetProfile(
                "res://EVREVEL/ui/powers/mlfzjn.png",
                "res://EVREVEL/ui/powers/mlfzjn.png"
            );

        /// <summary>
        /// Shows the energy hover tip alongside this power's own tip.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
            new IHoverTip[]
            {
                HoverTipFactory.ForEnergy(this)
            };

        public override decimal ModifyMaxEnergy(Player player, decimal amount)
        {
            // Other players' energy limits pass through unchanged. For the owner, 2 stacks turn a
            // limit of 3 into 5.
            if (player != Owner.Player)
            {
                return amount;
            }

            // mlfzjn: 每层抚慰提供 1 点能量上限
            return amount + Amount;
        }

        /// <summary>
        /// 每回合开始时，为拥有者增加等同层数的【凛】
        /// </summary>
        public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
        {
            // Each turn start of the owner's player, Mlml is applied before the heal, so 2 stacks
            // give 2 Mlml and then 2 HP.
            if (player != Owner.Player) return;

            // mlfzjn：每回合为自己增加【凛】
            await PowerCmd.Apply<Mlml>(choiceContext, Owner, Amount, Owner, null);
            
            // mlfzjn：同时恢复等量生命值
            await CreatureCmd.Heal(Owner, Amount, true);
        }
    }
}

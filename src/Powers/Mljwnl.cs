using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// mljwnl: 镜雾凛
    /// 带有 Mlfl 关键词的牌由拥有者或其宠物攻击带有 Mllxnl 的目标时伤害×2；此后打出该类牌时降一层。
    /// mljwnl: Doubles powered attacks of Mlfl cards against targets with Mllxnl; decrements on the next Mlfl card played.
    /// </summary>
    [RegisterPower]
    // mljwnl: 镜雾凛 能力
    public class Mljwnl : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Counter;

        public override Color AmountLabelColor => _normalAmountLabelColor;

		public override PowerAssetProfile AssetProfile =>
			new PowerAssetProfile(
				"res://EVREVEL/ui/powers/mljwnl.png",
				"res://EVREVEL/ui/powers/mljwnl.png"
			);

        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
            new IHoverTip[]
            {
                HoverTipFactory.FromPower<Mllxnl>()
            };

        /// <summary>
        /// 攻击者为 Owner 或 Owner 的宠物、卡牌带有 Mlfl、目标带有 Mllxnl 时伤害×2
        /// </summary>
        /// <param name="target">被攻击者 / Target</param>
        /// <param name="amount">伤害值 / Damage amount</param>
        /// <param name="props">伤害类型 / Damage type</param>
        /// <param name="dealer">伤害来源 / Damage dealer</param>
        /// <param name="cardSource">卡牌来源 / Card source</param>
        public override decimal ModifyDamageMultiplicative(
            Creature? target,
            decimal amount,
            ValueProp props,
            Creature? dealer,
            CardModel? cardSource)
        {
            // Doubling needs every condition met: a powered attack from a card with Mlfl, dealt by
            // the owner or one of their pets, against a target with Mllxnl; anything else returns
            // a multiplier of 1.
            if (!props.IsPoweredAttack())
            {
                return decimal.One;
            }

            if (cardSource == null)
            {
                return decimal.One;
            }

            if (cardSource.CanonicalKeywords == null ||
                !cardSource.CanonicalKeywords.Contains(MyKeywords.Mlfl))
            {
                return decimal.One;
            }

            if (dealer == null)
            {
                return decimal.One;
            }

            if (dealer != Owner && !Owner.Pets.Contains(dealer))
            {
                return decimal.One;
            }

            if (target == null || !target.HasPower<Mllxnl>())
            {
                return decimal.One;
            }

            // Only records that a doubling happened; the stack is spent after the card is played,
            // so several hits from one card cost one stack.
            _didDoubleThisAttack = true;
            return new decimal(2);
        }

        /// <summary>
        /// A flag left by a damage preview is dropped when a play starts, so only a hit of this
        /// play can spend a stack.
        /// </summary>
        public override Task BeforeCardPlayed(CardPlay cardPlay)
        {
            _didDoubleThisAttack = false;
            return Task.CompletedTask;
        }

        // mljwnl: 打出带有 Mlfl 的牌且本能力已使伤害翻倍时，降一层
        public override async Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
        {
            // Only the owner's cards count, and only cards with Mlfl that actually got doubled
            // take a stack off.
            if (cardPlay.Card.Owner != Owner.Player)
            {
                return;
            }

            if (cardPlay.Card.CanonicalKeywords != null &&
                cardPlay.Card.CanonicalKeywords.Contains( MyKeywords.Mlfl ))
            {
                if (_didDoubleThisAttack)
                {
                    await PowerCmd.Decrement(this);
                    _didDoubleThisAttack = false;
                }
            }
        }
      
        // mljwnl: 记录本次攻击是否已翻倍
        private bool _didDoubleThisAttack = false;
    }
}

/*
 * Defines a zero-cost status card, registered in the game's status card pool, that heals its owner
 * by 3 and then gives them one stack of Mlyq when played.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.CardPools;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Models.Assets;
using STS2RitsuLib.Scaffolding.Models.Stats;
using STS2RitsuLib.Settings.Pipeline.TypeResolvers.Registries;
namespace EVREVEL.Scripts.Cards
{
    // 注册到状态牌池
    [RegisterCard(typeof(StatusCardPool))]
    public class Mljy() : ModCardTemplate(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
        private const int energyCost = 0;
        /// <summary>
        /// Status type and rarity match its registration in StatusCardPool rather than the
        /// character's own pool.
        /// </summary>
        private const CardType type = CardType.Status;
        private const CardRarity rarity = CardRarity.Status;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Shown through HealVar and also passed directly to CreatureCmd.Heal, so changing it
        /// changes both the card text and the amount healed.
        /// </summary>
        private const int HealAmount = 3; // 回血数值
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new HealVar(HealAmount)
        ];

        // 关键词
        public override IEnumerable<CardKeyword> CanonicalKeywords =>
            [CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Yqtx];

        // 资源路径
        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            PortraitPath: $"res://EVREVEL/ui/cards/mljy.png",
            FramePath: GetFramePathByType());

        private string GetFramePathByType()
        {
            CardType type = CardType.Status;
            // Status shares the skill frame here, so this returns the skill frame path.
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill or CardType.Status => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => ""
            };
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.Heal(Owner.Creature, HealAmount, true);

            // Applied after the heal: each play adds one Mlyq stack, with the owner as both target
            // and source.
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, 1, Owner.Creature, this);
        }

        protected override void OnUpgrade()
        {
           
        }
    }
}

/*
 * A one-cost common skill that adds Cszz cards to the owner's draw pile, three by default, and
 * then calls a shuffle for the owner. Its Cspy keyword lets a following Cscslz cost zero and puts
 * it among the cards Cscsyj can generate. Upgrading adds one more Cszz and lowers the cost by one,
 * so the upgraded card costs zero and adds four.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELVictoryEpoch))]
    public class Cscspy : ModCardTemplate
    {
        // 常量定义
        private const int energyCost = 1;
        private const CardType type = CardType.Skill;       // 类型
        private const CardRarity rarity = CardRarity.Common;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        /// <summary>
        /// Seeds the CardsVar; OnUpgrade adds 1 to it, giving the value of UpgradedAmount.
        /// </summary>
        private const int BaseAmount = 3;
        private const int UpgradedAmount = 4;

        // 常量默认赋值
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new CardsVar(BaseAmount)
        };

        public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
        {
            MyKeywords.Cspy
        };

        /// <summary>
        /// Previews the Cszz card that OnPlay creates.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
        {
            HoverTipFactory.FromCard<Cszz>(false)
        };

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/cscspy.png",
            PackedPortraitPath: null,
            FramePath: GetFramePathByType(),
            FrameMaterialPath: null,
            BannerTexturePath: null,
            BannerMaterialPath: null,
            EnergyIconPath: null,
            TextEnergyIconPath: null,
            OverlayPath: null,
            CustomFrameMaterial: null,
            HoloMaterial: null);

        // 根据 typeof 判断类型
        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }

        public Cscspy() : base(
            canonicalEnergyCost: energyCost,
            type: type,
            rarity: rarity,
            targetType: targetType,
            shouldShowInCardLibrary: shouldShowInCardLibrary)
        {
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // Read from the CardsVar at play time: 3, or 4 after upgrade.
            var addCount = (int)DynamicVars.Cards.BaseValue;
            // The new Cszz cards are added to the draw pile with a preview, and the shuffle is
            // called only after they are in place.
            await CardPileCmd.AddToCombatAndPreview<Cszz>(new[] { Owner.Creature }, PileType.Draw, addCount, Owner);
            await CardPileCmd.Shuffle(choiceContext, Owner);


        }

        protected override void OnUpgrade()
        {
            DynamicVars.Cards.UpgradeValueBy(1m);
            // Cost drops from 1 to 0 along with the extra card.
            EnergyCost.UpgradeBy(-1);
        }
    }
}

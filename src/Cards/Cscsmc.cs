/*
 * A two-cost rare power card that plays the owner's cast animation and then applies Cscsmcpower to
 * the owner, with the amount of 2 taken from its PowerVar. Its Cspy keyword makes it count toward
 * Cscslz's zero-cost rule and lets Cscsyj generate it. Upgrading leaves the amount and cost alone
 * and only makes the card Innate.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAscensionOneEpoch))]
    public class Cscsmc : ModCardTemplate
    {
        // 常量定义
        private const int energyCost = 2;
        private const CardType type = CardType.Power;       // 类型
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Holds the power amount so the card text and OnPlay share one value; OnPlay reads it back
        /// under the key "Cscsmcpower".
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new PowerVar<Cscsmcpower>(2m)
        };

        public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
        {
            MyKeywords.Cspy
        };

        /// <summary>
        /// Adds the tooltip of the power the card applies.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
        {
            HoverTipFactory.FromPower<Cscsmcpower>()
        };

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/cscsmc.png",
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
            // type is the constant Power, so this resolves to the power frame for this card.
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }

        public Cscsmc() : base(
            canonicalEnergyCost: energyCost,
            type: type,
            rarity: rarity,
            targetType: targetType,
            shouldShowInCardLibrary: shouldShowInCardLibrary)
        {
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The cast animation is awaited with the character's cast delay before the power is
            // applied.
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            // The owner's creature is both the target and the source of the power.
            await PowerCmd.Apply<Cscsmcpower>(
                choiceContext,
                Owner.Creature,
                DynamicVars["Cscsmcpower"].BaseValue,
                Owner.Creature,
                this);
        }

        protected override void OnUpgrade()
        {
            // Innate is the only upgrade effect here.
            AddKeyword(CardKeyword.Innate);
        }
    }
}

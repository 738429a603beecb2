/*
 * An uncommon power card, gated behind an epoch, that applies Mlxjtz to its owner. It applies 2
 * stacks, or 4 when the owner already has Mlmllbnl. The ApplyAmount variable works out the same
 * number for the card text, and OnPlay repeats that logic when applying. Upgrading drops the
 * energy cost from 1 to 0.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
namespace EVREVEL.Scripts.Cards;
//压制1

[RegisterCard(typeof(EvrevelCardPool))]

[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlcyby(
) : ModCardTemplate(energyCost,
     type,
     rarity,
     targetType,
     shouldShowInCardLibrary)
{
    private const int energyCost = 1;

    private const CardType type = CardType.Power;

    private const CardRarity rarity = CardRarity.Uncommon;

    private const TargetType targetType = TargetType.Self;

    private const bool shouldShowInCardLibrary = true;

    private const int BaseApplyAmount = 2;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed("ApplyAmount", BaseApplyAmount, (card, target) =>
        {
            // With no card or no owner creature, as when nothing is in combat, the base 2 is
            // shown.
            if (card == null)
            {
                return BaseApplyAmount;
            }

            var owner = card.Owner?.Creature;
            if (owner == null)
            {
                return BaseApplyAmount;
            }

            int amountPerApply = BaseApplyAmount;

            if (owner.HasPower<Mlmllbnl>())
            {
                amountPerApply *= 2;
            }

            return amountPerApply;
        })

    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx  // 污染_伽马
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlxjtz>(),
        HoverTipFactory.FromPower<Mlmllbnl>()

    ];
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlcyby.png",
        FramePath: GetFramePathByType()
    );

    /// <summary>
    /// This always returns the Power frame, because the switch reads the local Power constant and
    /// not the card's type.
    /// </summary>
    private string GetFramePathByType()
    {
        CardType type = CardType.Power;
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/awzfhf.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/javzfhf.png",
            _ => "res://EVREVEL/ui/kakuang/pyfhf.png"
        };
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {

        // 播放触发动画
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "Cast",
            Owner.Character.CastAnimDelay
        );

        // For example, 2 stacks is the base, and the doubling below makes it 4 when Mlmllbnl is
        // present.
        int applyAmount = BaseApplyAmount;

        // 双倍佳能
        if (Owner.Creature.HasPower<Mlmllbnl>())
        {
            applyAmount *= 2;
        }

        await PowerCmd.Apply<Mlxjtz>(
            choiceContext,
            Owner.Creature,  // 给自己施加
            applyAmount,
            Owner.Creature,   // 来源是自己
            this
        );
    }

    /// <summary>
    /// UpgradeBy(-energyCost) subtracts the whole base cost of 1, leaving the upgraded card at 0.
    /// </summary>
    protected override void OnUpgrade()
    {
        // 效果相同，消耗变0
        this.EnergyCost.UpgradeBy(-energyCost);

    }
}

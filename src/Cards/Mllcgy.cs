/*
 * Defines an enemy-targeted Skill card that applies the Mllxnl and Mlmd powers to the chosen enemy
 * in equal amounts. While the owner has fewer than 5 Mlyq stacks, it also gives the owner one Mlyq
 * stack. The amount comes from the BleedCount variable, 3 base and 5 upgraded, and is doubled when
 * the owner has the Mlmllbnl power, so the possible values are 3, 6, 5 and 10.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mllcgy : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseAmount = 3;
    private const int CurseGain = 1;
    private const int CurseMaxThreshold = 5;

    public Mllcgy() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLQZZQ-MANA-REWARD", decimal.Zero).WithSharedTooltip("EVREVEL-MLQZZQ-EXTRA", "static_hover_tips"),
        new IntVar("BleedCount", BaseAmount),
        new YqxhVar(CurseGain)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mllxnl>(),
        HoverTipFactory.FromPower<Mlmd>(),
        HoverTipFactory.FromPower<Mlmllbnl>(),
    ];

    public override CardAssetProfile AssetProfile =>
        new(
            "res://EVREVEL/ui/cards/mllcgy.png",
            null,
            GetFramePathByType(),
            null,
            null,
            null,
            null,
            null,
            null
        );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://SlayTheAmethyst/ui/cards/frame_greygreen.png"
        };
    }

    /// <summary>
    /// 计算实际效果量：基础层数；若拥有魔力回复加成则翻倍。
    /// </summary>
    private int GetActualAmount()
    {
        // Reads BaseValue rather than a constant so that the +2 from OnUpgrade is picked up here.
        var baseAmount = (int)DynamicVars["BleedCount"].BaseValue;
        // 若拥有魔力回复能力：效果翻倍
        if (Owner.Creature.HasPower<Mlmllbnl>())
        {
            return baseAmount * 2;
        }
        return baseAmount;
    }

    /// <summary>
    /// 判断本次是否应施加诅咒：当前诅咒层数低于上限时施加。
    /// </summary>
    /// <returns>true = 施加诅咒, false = 不施加</returns>
    private bool ShouldApplyCurse()
    {
        var currentCurseCount = Owner.Creature.GetPowerAmount<Mlyq>();
        // The test is strictly less than. With 4 stacks one more is applied, reaching 5; at 5 or
        // more none is, so this card's own +1 never takes the count above 5.
        return currentCurseCount < CurseMaxThreshold;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A play without a target fails here, before any animation or power is applied.
        ArgumentNullException.ThrowIfNull(cardPlay.Target);
        // Computed once before the animation, so both powers get the same amount. The doubling
        // depends on whether Mlmllbnl was present when the play started.
        var actualAmount = GetActualAmount();
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "gaochao",
            Owner.Character.CastAnimDelay);
        // 应用「魔力满溢」
        await PowerCmd.Apply<Mllxnl>(
            choiceContext,
            cardPlay.Target,
            actualAmount,
            Owner.Creature,
            this);
        
        // 应用「愚蠢」
        await PowerCmd.Apply<Mlmd>(
            choiceContext,
            cardPlay.Target,
            actualAmount,
            Owner.Creature,
            this);
        
        // 施加诅咒
        if (ShouldApplyCurse())
        {
            // Checked only after both enemy powers are applied, and the stack goes on the owner,
            // not the target.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                CurseGain,
                Owner.Creature,
                this
                );
        }
        
    }

    protected override void OnUpgrade()
    {
        // Raises BleedCount from 3 to 5, so the amount becomes 5, or 10 with Mlmllbnl.
        DynamicVars["BleedCount"].UpgradeValueBy(2m);
    }
}

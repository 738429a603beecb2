/*
 * Defines an attack card that spends a "mana" stack, the owner's Mlml power, and hits harder when
 * enough mana remains. The mana cost is 2, lowered by the owner's Mlxhtz amount but never below 0.
 * After paying, if 10 or more mana is left, the play is enhanced: base damage is doubled and the
 * target loses 10 strength instead of 5. The dynamic vars repeat this arithmetic so the card text
 * matches what OnPlay will do. IsPlayable, the previews and OnPlay all share GetActualManaCost's
 * formula.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Cards.DynamicVars;
using Godot;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlrhfd : ModCardTemplate
{
    /// <summary>
    /// This field is not const because OnUpgrade raises it to 7, and the damage vars are built from
    /// it.
    /// </summary>
    private int _baseDamage = 5;
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    private const int UpgradedDamage = 7;
    private const int BaseStrengthLoss = 5;
    private const int BaseManaCost = 2;
    /// <summary>
    /// This is both the least mana that must remain for the enhanced effect and the strength
    /// removed when enhanced.
    /// </summary>
    private const int DoubleThreshold = 10;

    public Mlrhfd() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLRHFD-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLRHFD-EXTRA", "static_hover_tips"),
        new CalculationBaseVar(_baseDamage),
        new ExtraDamageVar(_baseDamage),
        new CalculatedDamageVar(ValueProp.Move).WithMultiplier((card, target) =>
        {
            // Gives multiplier 1 only when mana after paying would be at least 10, the same test
            // OnPlay uses to double damage. Example: 13 mana and 1 Mlxhtz give a cost of 1,
            // leaving 12, so the multiplier is 1.
            if (card?.Owner?.Creature is not { } owner) return 0m;
            var currentMana = owner.GetPowerAmount<Mlml>();
            var manaCost = BaseManaCost;
            var reduction = owner.GetPowerAmount<Mlxhtz>();
            if (reduction > 0) manaCost = Math.Max(0, BaseManaCost - reduction);
            var remaining = currentMana - manaCost;
            return remaining < DoubleThreshold ? 0m : 1m;
        }),
        ModCardVars.Computed("StrengthLossPreview", BaseStrengthLoss, (card, _) =>
        {
            // Previews a strength loss of 5 normally and 10 when enhanced, falling back to 5 when
            // there is no owner creature.
            if (card?.Owner?.Creature is not { } owner) return BaseStrengthLoss;
            var currentMana = owner.GetPowerAmount<Mlml>();
            var manaCost = BaseManaCost;
            var reduction = owner.GetPowerAmount<Mlxhtz>();
            if (reduction > 0) manaCost = Math.Max(0, BaseManaCost - reduction);
            var remaining = currentMana - manaCost;
            return remaining < DoubleThreshold ? BaseStrengthLoss : DoubleThreshold;
        }),
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, _) =>
        {
            if (card?.Owner?.Creature is not { } owner) return BaseManaCost;
            var baseCost = BaseManaCost;
            var reduction = owner.GetPowerAmount<Mlxhtz>();
            // Example: a base cost of 2 with 3 Mlxhtz gives max(0, -1) = 0.
            return reduction > 0 ? Math.Max(0, baseCost - reduction) : baseCost;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    private int GetActualManaCost()
    {
        var reduction = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // The card cannot be played unless the current mana covers the reduced cost. A cost of
            // 0 always passes.
            return currentMana >= GetActualManaCost();
        }
    }

    public override STS2RitsuLib.Scaffolding.Content.CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mlrhfd.png", FramePath: GetFramePathByType());

    /// <summary>
    /// Picks a frame by card type; since the type is Attack, the default attack frame is used.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A target is required because the damage and the power changes all apply to it.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        var actualManaCost = GetActualManaCost();
        var currentMana = Owner!.Creature.GetPowerAmount<Mlml>();
        // Mana is checked again at resolution, and the play ends with no effect if the mana is
        // short.
        if (currentMana < actualManaCost) return;
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualManaCost, Owner.Creature, this);
        // The remaining mana comes from the value read before paying, not from a fresh read.
        // Example: 11 mana and cost 2 leave 9, which is below 10, so the play is not enhanced.
        var manaAfter = currentMana - actualManaCost;

        var shouldEnhance = manaAfter >= DoubleThreshold;

        if (shouldEnhance)
        {
            var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
            if (vfx != null) NRun.Instance?.GlobalUi.AddChildSafely(vfx);
        }

        // Example: upgraded and enhanced gives 7 * 2 = 14 damage.
        var baseDamage = IsUpgraded ? UpgradedDamage : _baseDamage;
        var actualDamage = shouldEnhance ? baseDamage * 2 : baseDamage;
        var strengthLoss = shouldEnhance ? DoubleThreshold : BaseStrengthLoss;

        await DamageCmd.Attack(actualDamage)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_starry_impact", "4444ff")
            .Execute(choiceContext);

        if (strengthLoss > 0)
        {
            // Strength is removed first, then Mlgwrh is applied with the same positive amount.
            await PowerCmd.Apply<MegaCrit.Sts2.Core.Models.Powers.StrengthPower>(choiceContext, cardPlay.Target, -strengthLoss, Owner.Creature, this);
            await PowerCmd.Apply<Mlgwrh>(choiceContext, cardPlay.Target, strengthLoss, Owner.Creature, this);
        }

    }

    protected override void OnUpgrade()
    {
        // Both damage vars are updated so the preview's base and extra parts stay equal to the new
        // base damage.
        _baseDamage = UpgradedDamage;
        DynamicVars.CalculationBase.BaseValue = _baseDamage;
        DynamicVars.ExtraDamage.BaseValue = _baseDamage;
    }
}

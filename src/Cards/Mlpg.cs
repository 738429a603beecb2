/*
 * Defines a two-energy attack that spends Mlml mana and deals extra damage to a wounded enemy. Its
 * damage var's multiplier returns the card's base damage only when the target is at or below a
 * fraction of its max HP: 30% normally, 50% once upgraded. The mana cost is 3 minus the owner's
 * Mlxhtz amount, floored at zero. The same formula appears in the ManaCost display var and in
 * GetActualManaCost, which both IsPlayable and OnPlay use. OnPlay checks mana again, deducts it by
 * applying a negative Mlml amount, and then attacks the chosen target.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;  
using STS2RitsuLib.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
public class Mlpg : ModCardTemplate
{
    private const decimal BaseDoubleDamageThreshold = 0.3m;

    private const decimal UpgradedDoubleDamageThreshold = 0.5m;

private const int BaseDamage = 20;
private const int UpgradedDamage = 28;
private const int BaseManaCost = 3;
    
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;

    private const TargetType targetType = TargetType.AnyEnemy;

    private const bool shouldShowInCardLibrary = true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        new DynamicVar[]
        {
            new CalculationBaseVar(BaseDamage),
            new ExtraDamageVar(1m),
            new CalculatedDamageVar(ValueProp.Move)
                .WithMultiplier((card, target) => 
                {
                    // With no target, the bonus multiplier is zero.
                    if (target == null)
                        return 0m;
                    
                    // Example: base 20 and a target at 30 of 100 HP with threshold 0.3 gives 30 <=
                    // 30, so the multiplier is 20; at 31 HP it is 0. When upgraded, base 28 and a
                    // target at 50 of 100 HP gives 28.
                    int baseDamage = (int)card.DynamicVars.CalculationBase.BaseValue;
                    
                    
                    decimal threshold = card.IsUpgraded 
                        ? UpgradedDoubleDamageThreshold 
                        : BaseDoubleDamageThreshold;
                    
                    if (target.CurrentHp <= target.MaxHp * threshold)
                    {
                        return baseDamage * 1m; 
                    }
                    
                    return 0m;
                }),
            ModCardVars.Computed(
                varName: "ManaCost",
                defaultBaseValue: BaseManaCost,
                computeFn: (card, target) =>
                {
                    // Falls back to the unreduced cost when there is no card or owner creature to
                    // read the Mlxhtz power from.
                    if (card == null)
                        return BaseManaCost;
                    
                    int baseCost = BaseManaCost;
                    var owner = card.Owner?.Creature;
                    if (owner == null)
                        return baseCost;

                    int reduction = owner.GetPowerAmount<Mlxhtz>();
                    // Example: a reduction of 1 gives a cost of 2, and a reduction of 5 gives 0
                    // rather than -2.
                    return reduction > 0 ? Math.Max(0, baseCost - reduction) : baseCost;
                })
        };
    public override IEnumerable<CardKeyword> CanonicalKeywords => new CardKeyword[]
    {
        MyKeywords.Mltx, 
    };
    
    /// <summary>
    /// Mirrors the ManaCost var's formula so that the shown cost and the deducted cost agree. It
    /// reads Owner directly and assumes it is set.
    /// </summary>
    private int GetActualManaCost()
{
    var owner = Owner.Creature;
    int reduction = owner.GetPowerAmount<Mlxhtz>();
    return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
}

protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable)
                return false;
            // Mana is the owner's Mlml power amount. The card is playable only when that amount
            // covers the reduced cost.
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            return currentMana >= GetActualManaCost();
            }
    }

    public override CardAssetProfile AssetProfile => new CardAssetProfile(FramePath: GetFramePathByType(),PortraitPath: "res://EVREVEL/ui/cards/mlpg.png"); 
    private string GetFramePathByType()
{
    return type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png", 
        _ => "res://EVREVEL/ui/kakuang/attack.png" 
    };
}
    
    public Mlpg() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int actualCost = GetActualManaCost();
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();

        // Mana is checked again when the card resolves. If it falls short, nothing is spent and no
        // attack happens.
        if (currentMana < actualCost)
            return;

        // The cost is spent by applying it as a negative Mlml amount.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            -actualCost,
            Owner.Creature,
            this
        );
        if (cardPlay.Target == null)
            return;
        // Damage uses CalculatedDamage, so the low-HP bonus is evaluated against this specific
        // target.
        await DamageCmd.Attack(DynamicVars.CalculatedDamage)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_blunt", sfx: "blunt_attack.mp3")
            .Execute(choiceContext);
    }
    
    protected override void OnUpgrade()
    {
        // Raises CalculationBase from 20 to 28. The multiplier reads this value, so the low-HP
        // bonus also rises, while the threshold switch comes from IsUpgraded.
        DynamicVars.CalculationBase.UpgradeValueBy(8);
  }
}
}

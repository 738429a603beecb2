/*
 * Defines a one-cost common attack whose damage comes from the Mlyq amount on its own player
 * rather than a fixed number. OnPlay multiplies that amount by 2, or by 3 when upgraded, and
 * doubles it if the owner has Mlmllbnl. It hits once, or twice when the target has any Mlmd, and
 * PerformAttack deals each hit and then applies Weak. The computed DamagePreview and HitCount vars
 * repeat the same formulas for the card text, so any change to OnPlay needs the matching change
 * there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 奏都连刺 - Attack card.
/// Deal damage equal to 2 times curse value (doubled with Mana effect). Apply Weak.
/// Hits twice if the target has Numbness.
/// Upgrade: Multiply by 3 and apply 2 Weak.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxj : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        // Mana reward variable with shared tooltip
        new DynamicVar("EVREVEL-MLXJ-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLXJ-EXTRA", "static_hover_tips"),

        // Computed dynamic var for damage preview
        ModCardVars.Computed("DamagePreview", 0m, 
            (card, target) =>
            {
                // Without a card or an owner creature, the preview shows 0 instead of failing.
                if (card is null) return 0m;

                var creature = card.Owner?.Creature;
                if (creature is null) return 0m;

                var curseAmount = creature.GetPowerAmount<Mlyq>();
                var multiplier = card.IsUpgraded ? 3 : 2;
                var damagePerHit = curseAmount * multiplier;

                // Double if Mana effect active
                if (creature.HasPower<Mlmllbnl>())
                {
                    // Example: 5 Mlyq on an upgraded copy with Mlmllbnl gives 5 × 3 = 15, doubled
                    // to 30.
                    damagePerHit *= 2;
                }

                return damagePerHit;
            }),

        // Computed dynamic var for hit count
        ModCardVars.Computed("HitCount", 1m, 
            (card, target) =>
            {
                // With no target chosen yet, the preview assumes a single hit.
                if (target is null) return 1m;
                return target.GetPowerAmount<Mlmd>() > 0 ? 2 : 1;
            }),
        
        new IntVar("WeakCount", _weakPerHit)
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<WeakPower>(),
        HoverTipFactory.FromPower<Mlmd>(),
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlxj.png",
        FramePath: GetFramePathByType());

    private string GetFramePathByType()
    {
        var type = CardType.Attack;
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    /// <summary>
    /// Feeds only the displayed WeakCount var; OnPlay works out its own Weak from IsUpgraded,
    /// giving the same 1 or 2.
    /// </summary>
    private int _weakPerHit = 1;

    public Mlxj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Deals one hit from this card with ValueProp.Unpowered, then applies weakAmount Weak from the
    /// owner, in that order for each hit.
    /// </summary>
    private async Task PerformAttack(PlayerChoiceContext choiceContext, Creature target, int damage, int weakAmount)
    {
        // Deal damage
        await CreatureCmd.Damage(
            choiceContext,
            target,
            damage,
            ValueProp.Unpowered,
            this);

        // Apply Weak (1 stack base, 2 stacks if upgraded)
        if (weakAmount > 0)
        {
            await PowerCmd.Apply<WeakPower>(
                choiceContext,
                target,
                weakAmount,
                Owner.Creature,
                this);
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target);

        var target = cardPlay.Target;
        // Mlyq is read from the owner, not the target, so with 0 Mlyq every hit deals 0 damage but
        // still applies Weak.
        var curseAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        var hasManaReward = Owner.Creature.HasPower<Mlmllbnl>();
        var multiplier = IsUpgraded ? 3 : 2;
        var damagePerHit = curseAmount * multiplier;

        // Double if Mana effect active
        if (hasManaReward)
        {
            damagePerHit *= 2;
        }

        var weakPerHit = IsUpgraded ? 2 : 1;
        var hasNumbness = target.GetPowerAmount<Mlmd>() > 0;
        // Example: an upgraded copy with 5 Mlyq and Mlmllbnl against a target with Mlmd makes two
        // hits of 30 for 60 damage, with a Weak application of 2 after each hit.
        var hitCount = hasNumbness ? 2 : 1;

        // Perform attack(s)
        for (var i = 0; i < hitCount; i++)
        {
            // All values are fixed before the loop, so the second hit uses the same damage and
            // Weak even if the first changed the creatures' powers.
            await PerformAttack(choiceContext, target, damagePerHit, weakPerHit);
        }
    }

    protected override void OnUpgrade()
    {
        _weakPerHit = 2;
        // Updates the displayed WeakCount from 1 to 2 to match the upgraded OnPlay.
        DynamicVars["WeakCount"].BaseValue = _weakPerHit;
    }
}

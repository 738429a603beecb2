/*
 * A skill card that spends stacks of the Mlml power as an extra mana cost and then auto-plays
 * attack cards from the discard pile. The cost starts at 5 and drops by one for each Mlxhtz stack
 * the owner has, down to 0. The ManaCost card variable, IsPlayable and OnPlay all do this same
 * math. OnPlay checks and pays the mana, adds 99 Mlxhtz, and plays up to the Cards count of
 * shuffled, playable attacks that carry the Mltx keyword. At the end it takes away the 99 Mlxhtz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Extensions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Registered to the Evrevel card pool and gated behind the elite epoch.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELEliteEpoch))]
public class Mlqygr() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.RandomEnemy;
    private const bool shouldShowInCardLibrary = true;

    
    private const int BaseCardsToPlay = 3;
    private const int UpgradedCardsToPlay = 4;
    private const int BaseManaCost = 5;
    /// <summary>
    /// Added just after the mana is paid and removed after the auto-plays, so it never lowers this
    /// play's own cost.
    /// </summary>
    private const int TempMlxhtzAmount = 99; 

    /// <summary>
    /// Cards starts at 3 and OnUpgrade raises it to 4.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(BaseCardsToPlay),
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            // Without a card there is no owner to read, so the preview shows the base cost.
            if (card == null) return BaseManaCost;
            int baseCost = BaseManaCost;
            var owner = card.Owner?.Creature;
            if (owner == null) return baseCost;
            
            int mlxhtzAmount = owner.GetPowerAmount<Mlxhtz>();
            // For example, 2 Mlxhtz gives 5 - 2 = 3, while 7 Mlxhtz gives max(0, -2) = 0, so the
            // cost never goes negative.
            return mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    /// <summary>
    /// The same math as the ManaCost variable, but it assumes Owner.Creature is present.
    /// </summary>
    private int GetActualManaCost()
    {
        int baseCost = BaseManaCost;
        int mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
    }
    private int GetCardsToPlay()
    {
        return (int)DynamicVars.Cards.BaseValue;
    }

    protected override bool IsPlayable
    {
        get
        {
            // The energy check and the other base rules come first, and the Mlml mana is only
            // checked after they pass.
            if (!base.IsPlayable) return false;
            int availableMana = Owner.Creature.GetPowerAmount<Mlml>();
            int requiredMana = GetActualManaCost();
            return availableMana >= requiredMana;
        }
    }

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlqygr.png",
        null,
        GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        // type is the constant Skill, so this always resolves to the skill frame, and only Attack
        // would pick a different one.
        return (type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Status => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Curse => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        });
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int actualCost = GetActualManaCost();
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        // The mana is checked again at play time, so nothing is spent or applied if the stacks
        // fell below the cost.
        if (currentMana < actualCost) return;
        // A negative amount removes that many Mlml stacks, which pays the cost.
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualCost, Owner.Creature, this);
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        await PowerCmd.Apply<Mlxhtz>(choiceContext, Owner.Creature, TempMlxhtzAmount, Owner.Creature, this);
        var discardPile = PileTypeExtensions.GetPile(PileType.Discard, Owner);
        int cardsToPlay = GetCardsToPlay();
        
        // This keeps non-Unplayable Mltx attacks, shuffles them with the run's shuffle RNG and
        // takes at most cardsToPlay of them, so it plays fewer if fewer match.
        var attackCards = discardPile.Cards
            .Where(c => c.Type == CardType.Attack && 
                        !c.Keywords.Contains(CardKeyword.Unplayable) && 
                        c.CanonicalKeywords != null && 
                        c.CanonicalKeywords.Contains(MyKeywords.Mltx))
            .ToList()
            .StableShuffle(Owner.RunState.Rng.Shuffle)
            .Take(cardsToPlay);
        if (CombatState == null) return;

        foreach (var card in attackCards)
        {
            // Auto-playing stops as soon as combat is ending, but the Mlxhtz removal below still
            // runs.
            if (CombatManager.Instance.IsOverOrEnding) 
            {
                break; 
            }
            // Cards that need a chosen enemy get one picked from the hittable enemies with the
            // combat-target RNG, and the rest play with no target.
            if (card.TargetType == TargetType.AnyEnemy)
            {
                var randomEnemy = Owner.RunState.Rng.CombatTargets.NextItem(CombatState.HittableEnemies);
                await CardCmd.AutoPlay(choiceContext, card, randomEnemy);
            }
            else
            {
                await CardCmd.AutoPlay(choiceContext, card, null);
            }
        }
        await PowerCmd.Apply<Mlxhtz>(choiceContext, Owner.Creature, -TempMlxhtzAmount, Owner.Creature, this);
    }
    
    protected override void OnUpgrade()
    {
        DynamicVars.Cards.UpgradeValueBy(1); 
        // Lowers the energy cost from 3 to 2, on top of the extra card.
        EnergyCost.UpgradeBy(-1); 
    }
}

/*
 * Defines a 3-energy self-targeting skill that, besides energy, spends stacks of the Mlml power as
 * a second cost and fills the draw pile with generated attacks. The stack cost starts at 5 and
 * drops by the owner's Mlxhtz amount. The card-text variable, GetActualManaCost, IsPlayable and
 * OnPlay each compute it the same way. Playing it removes that many Mlml stacks, then picks
 * unlocked attacks with the Mltx keyword from the character pool and adds the chosen number to
 * random draw-pile positions, free for this combat. Upgrading adds one generated card and lowers
 * the energy cost by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Audio;
using MegaCrit.Sts2.Core.Helpers;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Cards.DynamicVars;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELEliteEpoch))]
public class Mlhylz : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseCardsToGenerate = 3;
    private const int UpgradedCardsToGenerate = 4;

    private const int BaseManaCost = 5;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(BaseCardsToGenerate),
        ModCardVars.Computed("ManaCost", BaseManaCost,
            (card, target) =>
            {
                // Shows the unreduced cost of 5 whenever there is no card or no owner creature to
                // read Mlxhtz from.
                if (card is not { } c) return BaseManaCost;
                var baseCost = BaseManaCost;
                var creature = c.Owner?.Creature;
                if (creature is not { } owner) return baseCost;

                var manaReductionAmount = owner.GetPowerAmount<Mlxhtz>();
                // Clamped at zero: with 2 Mlxhtz the cost shows 3, and with 7 it shows 0 rather
                // than -2.
                return manaReductionAmount > 0 ? Math.Max(0, baseCost - manaReductionAmount) : baseCost;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    private int GetActualManaCost()
    {
        // Same formula as the display variable, but it reads Owner.Creature with no null check, so
        // it assumes an owner creature exists.
        var manaReductionAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return manaReductionAmount > 0 ? Math.Max(0, BaseManaCost - manaReductionAmount) : BaseManaCost;
    }

    private int GetCardsToGenerate()
    {
        // Reads the Cards variable's base value, which is 3 before upgrade and 4 after OnUpgrade
        // raises it by one, cast to an int.
        return (int)DynamicVars.Cards.BaseValue;
    }

    protected override bool IsPlayable
    {
        get
        {
            // The base checks run first, and the Mlml stack count is compared only when they pass;
            // 4 stacks against a cost of 5 makes the card unplayable.
            if (!base.IsPlayable) return false;

            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            return currentMana >= GetActualManaCost();
        }
    }

    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/mlhylz.png",
            framePath: GetFramePathByType());

    private string GetFramePathByType()
    {
        const CardType type = CardType.Skill;
        // The switch is on the local constant, so it always yields the skill frame.
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }


    public Mlhylz()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var actualCost = GetActualManaCost();
        var currentMana = Owner.Creature.GetPowerAmount<Mlml>();

        // The cost is recomputed when the play resolves. If the owner no longer holds enough Mlml,
        // the play ends here with no stacks removed and no cards generated.
        if (currentMana < actualCost) return;

        // Applying a negative amount lowers the stack: 7 Mlml and a cost of 5 leave 2.
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualCost, Owner.Creature, this);

        var cardsToGenerate = GetCardsToGenerate();
        // Only attacks whose canonical keywords include Mltx qualify. Cards with a null keyword
        // list are skipped rather than throwing.
        var availableCards = Owner.Character.CardPool
            .GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint)
            .Where(c => c.Type == CardType.Attack && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mltx))
            .ToList();

        // The pick draws on the run's CombatCardGeneration random stream instead of a separate
        // generator.
        var generatedCards = CardFactory.GetForCombat(Owner!, availableCards, cardsToGenerate, Owner!.RunState.Rng.CombatCardGeneration);

        foreach (CardModel card in generatedCards)
        {
            // Each generated card is made free for this combat before it is added at a random
            // draw-pile position and previewed.
            card.SetToFreeThisCombat();
            CardModel cardModel = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, this.Owner, CardPilePosition.Random);
            CardCmd.PreviewCardPileAdd(cardModel, 1.2f);
        }
    }

    protected override void OnUpgrade()
    {
        // Cards goes from 3 to 4 and the energy cost from 3 to 2; the Mlml stack cost is
        // unaffected.
        DynamicVars.Cards.UpgradeValueBy(1m);
        EnergyCost.UpgradeBy(-1);
    }
}

/*
 * Defines a 1-energy self-targeted skill that exhausts cards with the Mlcf keyword from the
 * owner's draw pile and turns the count into rewards. OnPlay plays the cast animation and a purple
 * burst, exhausts up to _maxExhaustCount matches, applies Mlml stacks and adds as many Mljy cards
 * to the hand. OnUpgrade raises the cap and lowers the cost.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Keywords;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.Cards;
#pragma warning disable CA2007
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlgjzj : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Mlml stacks granted for each exhausted card; the total is exhaustCount times this value.
    /// </summary>
    private const int ManaPerCard = 2;


    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(_maxExhaustCount)
    ];


    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];


    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlgjzj.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType() => type switch
    {
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ => "res://EVREVEL/ui/kakuang/skill.png"
    };

    public Mlgjzj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Cap on cards exhausted per play: 2 base, 3 after OnUpgrade. It also seeds the Cards dynamic
    /// variable shown on the card.
    /// </summary>
    private int _maxExhaustCount = 2;


    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        // The node can be absent, either because there is no combat room instance or because the
        // creature has no node; the visual effect is then skipped but the effect still runs.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        if (creatureNode != null)
        {
            var purpleVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("aa66ff"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(purpleVfx);
        }

        var drawPile = PileType.Draw.GetPile(Owner).Cards;
        // Leaves out this card and checks canonical keywords only; a card whose keyword list is
        // null counts as not matching.
        var keywordCards = drawPile.Where(card =>
            card != this && card.CanonicalKeywords?.Contains(MyKeywords.Mlcf) == true).ToList();

        // With no matches nothing is exhausted and no power or cards are granted.
        if (keywordCards.Count == 0)
            return;


        // Example: 5 matches with cap 2 exhausts 2; 1 match with the upgraded cap of 3 exhausts 1.
        var exhaustCount = Math.Min(_maxExhaustCount, keywordCards.Count);
        // Takes the first matches in draw-pile order, with no player choice.
        var selectedCards = keywordCards.Take(exhaustCount).ToList();

        foreach (var card in selectedCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }


        // Example: 2 exhausted cards give 2 * 2 = 4 Mlml stacks, with the owner as both target and
        // source.
        int totalMana = exhaustCount * ManaPerCard;
        if (totalMana > 0)
        {
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, totalMana, Owner.Creature, this);
        }


        if (exhaustCount > 0)
        {
            // Adds one Mljy per exhausted card to the top of the hand.
            await CardPileCmd.AddToCombatAndPreview<Mljy>(new[]
            {
                Owner.Creature
            }, PileType.Hand, exhaustCount, Owner, CardPilePosition.Top);
        }
    }

    protected override void OnUpgrade()
    {
        _maxExhaustCount = 3;
        // The variable was built from the old cap, so without this it would still show 2.
        DynamicVars.Cards.BaseValue = _maxExhaustCount;

        EnergyCost.UpgradeBy(-1);
    }
}

/*
 * Defines a rare 3-energy self skill that applies 4 stacks of Mlyq to its owner. It then exhausts
 * every Mlcf card in the hand and draw pile, turning each into one energy and one card draw.
 * Matching cards are gathered into one list from the hand, skipping this card, and from the draw
 * pile. The list is counted, the cards are exhausted one at a time, and only then are the energy
 * and draws granted. Upgrading lowers the cost to 2 and adds Retain.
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
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Audio;
using MegaCrit.Sts2.Core.Helpers;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELBossEpoch))]
public class Mljk : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int CurseGain = 4;

    /// <summary>
    /// The YqxhVar is built from the same CurseGain constant that OnPlay applies directly.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new YqxhVar(CurseGain)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

    /// <summary>
    /// Adds no condition of its own, so the card is playable whenever the base rules allow.
    /// </summary>
    protected override bool IsPlayable => base.IsPlayable;

    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/mljk.png",
            framePath: GetFramePathByType());

    private string GetFramePathByType()
    {
        const CardType type = CardType.Skill;
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Mljk()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The amount comes from the constant, not from the dynamic variable, and is applied before
        // any cards are exhausted.
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseGain, Owner.Creature, this);

        // 获取手牌和抽牌堆中的卡牌
        var handCards = PileType.Hand.GetPile(Owner).Cards;
        var drawCards = PileType.Draw.GetPile(Owner).Cards;
        
        // 整合卡牌
        var allMlcfCards = new List<CardModel>();
        
        // The played card is excluded from the hand search, and cards with a null keyword list are
        // skipped. AddRange materializes the filtered cards, so the loop below walks a fixed list
        // rather than the live piles.
        allMlcfCards.AddRange(handCards
            .Where(card => card != this && card.CanonicalKeywords != null && 
                          card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
            
        allMlcfCards.AddRange(drawCards
            .Where(card => card.CanonicalKeywords != null && 
                          card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));

        // Counted before exhausting, so the energy and draws match the cards found: 2 in hand and
        // 1 in the draw pile give 3 energy and 3 draws.
        var exhaustedCount = allMlcfCards.Count;

        // Each exhaust is awaited before the next card is handled.
        foreach (var card in allMlcfCards)
        {
            // 只调用一次命令这会触发单体消失演出。
            await CardCmd.Exhaust(choiceContext, card, false, false); 
        }

        // With no matching cards, no energy is gained and nothing is drawn.
        if (exhaustedCount > 0)
        {
            await PlayerCmd.GainEnergy(exhaustedCount, Owner);
            // The draw happens after the Mlcf cards have been exhausted out of the draw pile, so
            // none of them can come back through it.
            await CardPileCmd.Draw(choiceContext, exhaustedCount, Owner);
        }
    }

    protected override void OnUpgrade()
    {
        EnergyCost.UpgradeBy(-1);
        // Retain comes with the upgrade, alongside the cost drop from 3 to 2.
        AddKeyword(CardKeyword.Retain);
    }
}

/*
 * A counter buff that lowers by one the energy cost of the owner's Cspy cards while they are in
 * hand, and spends one stack each time such a discounted card is played. Discounted cards are
 * tagged with the Cszzmodified keyword inside the cost hook, and AfterCardPlayed reads that tag to
 * know the play used the discount. When a decrease leaves Amount at zero, the tags are stripped
 * from every pile. The whole power is removed at the end of the player side's turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Cszzpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/cszzpower.png",
        "res://EVREVEL/ui/powers/cszzpower.png");

    /// <summary>
    /// Checks both base and current keywords, so a Cspy keyword held either way qualifies.
    /// </summary>
    private bool HasCspyKeyword(CardModel card)
    {
        if (card == null)
            return false;
        
        if (card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Cspy))
            return true;
        
        if (card.Keywords != null && card.Keywords.Contains(MyKeywords.Cspy))
            return true;
        
        return false;
    }

    private bool HasModifiedMarker(CardModel card)
    {
        if (card == null)
            return false;
        
        if (card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Cszzmodified))
            return true;
        
        if (card.Keywords != null && card.Keywords.Contains(MyKeywords.Cszzmodified))
            return true;
        
        return false;
    }

    /// <summary>
    /// Removes the Cszzmodified tag from cards in the hand, draw, discard and exhaust piles. An
    /// InvalidOperationException in one pile is swallowed, so the remaining piles are still
    /// cleared.
    /// </summary>
    private void ClearAllMarkers()
    {
        var player = Owner.Player;
        if (player == null)
            return;

        PileType[] piles = { PileType.Hand, PileType.Draw, PileType.Discard, PileType.Exhaust };
        foreach (PileType pileType in piles)
        {
            try
            {
                CardPile? pile = pileType.GetPile(player);
                if (pile != null)
                {
                    foreach (CardModel card in pile.Cards)
                    {
                        if (HasModifiedMarker(card))
                        {
                            CardCmd.RemoveKeyword(card, MyKeywords.Cszzmodified);
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// Returns true with the reduced cost only for the owner's Cspy cards in hand while stacks
    /// remain. Every other path returns false with the cost unchanged.
    /// </summary>
    public override bool TryModifyEnergyCostInCombat(CardModel card, decimal originalCost, out decimal modifiedCost)
    {
        // The out value has to be set before any early return.
        modifiedCost = originalCost;
        
        if (card.Owner.Creature != Owner)
            return false;

        if (!HasCspyKeyword(card))
            return false;

        if (card.Pile?.Type != PileType.Hand)
            return false;
        
        if (Amount <= 0)
            return false;

        // Cards costing zero or less are left alone, so the result never drops below zero. For
        // example, a cost of 2 becomes 1 and a cost of 1 becomes 0.
        if (originalCost <= 0)
            return false;

        modifiedCost = originalCost - 1;
        
        // Tagging here, as a side effect of the cost query, is what links a later play to this
        // discount.
        if (!HasModifiedMarker(card))
        {
            CardCmd.ApplyKeyword(card, MyKeywords.Cszzmodified);
        }

        return true;
    }

    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        CardModel card = cardPlay.Card;
        
        if (card.Owner.Creature != Owner)
            return;

        // Plays of untagged cards, which never received the discount, cost no stack.
        if (!HasModifiedMarker(card))
            return;
        
        CardCmd.RemoveKeyword(card, MyKeywords.Cszzmodified);
        
        if (Amount > 0)
        {
            // Example: with Amount 2 and two discounted cards in hand, playing one leaves Amount
            // 1.
            await PowerCmd.Decrement(this);
        }
    }
    
    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
    {
        // Acts only on a decrease of this power itself that leaves it at zero. Cards tagged while
        // stacks remained then lose their tag once no discount is left.
        if (power == this && amount < 0 && Amount == 0)
        {
            ClearAllMarkers();
        }
        
        await Task.CompletedTask;
    }
    
    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        // Only the player side's turn end removes the power.
        if (side != CombatSide.Player)
            return;

        if (Amount > 0)
        {
            await PowerCmd.Remove(this);
        }
    }
}

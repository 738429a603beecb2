/*
 * A counter buff that, while its amount is above zero, swaps cards the owning player gets into
 * combat or draws for a Mldjlx card. Both hooks filter the same way: the card must belong to the
 * owner's player, must not be a Mldjlx, and must not carry Mlfl among its canonical keywords. A
 * passing card is discarded, one Mldjlx is added at the bottom of the hand, and each Mldjlx in the
 * new slice of the hand is made free and given Exhaust and Retain. Swaps do not spend stacks; one
 * stack is removed at each start of the owner's turn, so the amount works as a count of turns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Keywords;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlwxjynl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/mlwxjynl.png", "res://EVREVEL/ui/powers/mlwxjynl.png");

    protected override IEnumerable<IHoverTip> AdditionalHoverTips
    {
        get
        {
            // Shows the Mldjlx card's tip beside the power, since that is the card every swap puts
            // into the hand.
            yield return HoverTipFactory.FromCard<Mldjlx>();
        }
    }

    public override async Task AfterCardEnteredCombat(CardModel card)
    {
        // A card whose owner differs from the power owner's player is left alone.
        if (card.Owner != Owner.Player)
            return;
        
        // Mldjlx cards are exempt, so the cards this power creates are not themselves replaced.
        if (card is Mldjlx)
            return;
        
        // A card with a null keyword set counts as lacking Mlfl rather than throwing.
        var hasMlfl = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlfl);
        if (hasMlfl)
            return;
            
        // At zero or below the power is spent, so no swap happens.
        if (Amount <= 0)
            return;

        // This hook receives no choice context, so one is created here for the discard and the
        // add.
        var choiceContext = new ThrowingPlayerChoiceContext();
        await TransformCard(choiceContext, card);
    }

    public override async Task AfterCardDrawn(PlayerChoiceContext choiceContext, CardModel card, bool fromHandDraw)
    {
        if (card.Owner != Owner.Player)
            return;
        
        if (card is Mldjlx)
            return;
        
        var hasMlfl = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlfl);
        if (hasMlfl)
            return;
            
        if (Amount <= 0)
            return;

        // Unlike the entered-combat hook, this one passes on the context it was given.
        await TransformCardForDraw(choiceContext, card);
    }

    /// <summary>
    /// The new cards are found as everything past the hand size counted after the discard. Example:
    /// a hand of 5 holding the card drops to 4 after the discard, grows to 5 after the add, and
    /// Skip(4) yields only the new Mldjlx.
    /// </summary>
    private async Task TransformCard(PlayerChoiceContext choiceContext, CardModel card)
    {
        var player = Owner.Player;
        // With no player there is no hand to count, so the card is not even discarded.
        if (player == null) return;

        await CardCmd.Discard(choiceContext, card);

        // Counted after the discard, so a card that left the hand does not push the Skip below
        // past the new card.
        var handCountBefore = PileType.Hand.GetPile(player).Cards.Count;

        // The Skip below relies on the added card landing after the counted cards, at the end of
        // the list.
        await CardPileCmd.AddToCombatAndPreview<Mldjlx>(
            new Creature[] { Owner }, 
            PileType.Hand, 
            1, 
            Owner.Player, 
            CardPilePosition.Bottom);

        var handCardsAfter = PileType.Hand.GetPile(player).Cards;
        var newCards = handCardsAfter.Skip(handCountBefore).ToList();

        foreach(var addedCard in newCards)
        {
            if (addedCard is Mldjlx mldjlxCard)
            {
                // The zero cost lasts for this turn or until the card is played.
                mldjlxCard.EnergyCost.SetThisTurnOrUntilPlayed(0);

                // Keywords are applied only when missing, so a Mldjlx that already has Exhaust or
                // Retain does not get it twice.
                if (!mldjlxCard.Keywords.Contains(CardKeyword.Exhaust))
                    CardCmd.ApplyKeyword(mldjlxCard, CardKeyword.Exhaust);

                if (!mldjlxCard.Keywords.Contains(CardKeyword.Retain))
                    CardCmd.ApplyKeyword(mldjlxCard, CardKeyword.Retain);
            }
        }
    }
    
    /// <summary>
    /// Same swap as TransformCard, for a drawn card: the hand size is taken after the discard, so
    /// the drawn card leaving the hand does not shift the Skip index.
    /// </summary>
    private async Task TransformCardForDraw(PlayerChoiceContext choiceContext, CardModel card)
    {
        var player = Owner.Player;
        if (player == null) return;

        var handCountBeforeDiscard = PileType.Hand.GetPile(player).Cards.Count;
        
        await CardCmd.Discard(choiceContext, card);

        // This count, taken between discard and add, is the one the Skip below uses.
        var handCountBeforeAdd = PileType.Hand.GetPile(player).Cards.Count;

        await CardPileCmd.AddToCombatAndPreview<Mldjlx>(
            new Creature[] { Owner }, 
            PileType.Hand, 
            1, 
            Owner.Player, 
            CardPilePosition.Bottom);

        var handCardsAfter = PileType.Hand.GetPile(player).Cards;
        var newCards = handCardsAfter.Skip(handCountBeforeAdd).ToList();

        foreach(var addedCard in newCards)
        {
            if (addedCard is Mldjlx mldjlxCard)
            {
                mldjlxCard.EnergyCost.SetThisTurnOrUntilPlayed(0);

                if (!mldjlxCard.Keywords.Contains(CardKeyword.Exhaust))
                    CardCmd.ApplyKeyword(mldjlxCard, CardKeyword.Exhaust);

                if (!mldjlxCard.Keywords.Contains(CardKeyword.Retain))
                    CardCmd.ApplyKeyword(mldjlxCard, CardKeyword.Retain);
            }
        }
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Each start of the owner's turn removes one stack, and the Amount > 0 check keeps it from
        // going below zero.
        if (Owner.Player == player && Amount > 0)
        {
            await PowerCmd.Decrement(this);
        }
    }
}

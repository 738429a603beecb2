/*
 * A counter buff that, as the enemy turn starts, moves up to five randomly chosen cards with the
 * Yqtx keyword from the owner's draw pile into hand and records them in _drawnCards. During that
 * enemy turn, each time the owner takes unblocked damage, the player may choose up to Amount of
 * the recorded cards still in hand, and the chosen ones are auto-played and dropped from the list.
 * When the enemy turn ends, recorded cards still in hand are discarded and the list is emptied, so
 * the cards last only through that one enemy turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Relics;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlyqfj : ModPowerTemplate
{
    /// <summary>
    /// Upper bound on cards pulled per enemy turn; fewer are taken when the draw pile holds fewer
    /// Yqtx cards.
    /// </summary>
    private const int FixedDrawCount = 5;
    
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/mlyqfj.png", "res://EVREVEL/ui/powers/mlyqfj.png");
    
    // Track cards drawn this enemy turn
    private List<CardModel> _drawnCards = new();
    
    public override async Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
    {
        if (side == CombatSide.Enemy)
        {
            // Starting empty means only cards pulled this turn can be counter-played.
            _drawnCards.Clear();
            
            var player = Owner.Player;
            if (player == null) return;
            
            var yqtxCards = PileType.Draw.GetPile(player).Cards
                .Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Yqtx))
                .ToList();
            
            if (yqtxCards.Count == 0) return;
            
            // Example: 8 Yqtx cards in the draw pile gives 5 pulled; 3 gives all 3.
            var actualDrawCount = Math.Min(FixedDrawCount, yqtxCards.Count);
            
            var rng = player.RunState.Rng.Shuffle;
            var shuffled = yqtxCards.ToList();
            // A Fisher-Yates shuffle over a copy, driven by the run's Shuffle RNG; j runs from 0
            // to i inclusive, and the draw pile's own order is untouched.
            for (var i = shuffled.Count - 1; i > 0; i--)
            {
                var j = rng.NextInt(i + 1);
                (shuffled[i], shuffled[j]) = (shuffled[j], shuffled[i]);
            }
            var cardsToDraw = shuffled.Take(actualDrawCount).ToList();
            
            foreach (var card in cardsToDraw)
            {
                // Each card is recorded right after it is moved, so the list matches what reached
                // the hand.
                await CardPileCmd.Add(card, PileType.Hand, CardPilePosition.Bottom);
                _drawnCards.Add(card);
            }
        }
    }
    
    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        // When enemy turn ends, discard all drawn Yqtx cards still in hand
        if (side == CombatSide.Enemy)
        {
            // Iterates over a snapshot, since discards are awaited inside the loop.
            foreach (var card in _drawnCards.ToList())
            {
                // A recorded card may have been played or moved since it was pulled; only those
                // still in hand are discarded.
                if (card != null && card.Pile != null && card.Pile.Type == PileType.Hand)
                {
                    await CardCmd.Discard(choiceContext, new List<CardModel> { card });
                }
            }
            _drawnCards.Clear();
        }
    }
    
    // Counter play: When taking damage during enemy turn, play Yqtx cards
    public override async Task AfterDamageReceived(PlayerChoiceContext choiceContext, Creature target, DamageResult result, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        // Counter play happens only during the enemy side's turn, the same window in which
        // _drawnCards is filled.
        if (Owner.CombatState == null || Owner.CombatState.CurrentSide != CombatSide.Enemy)
            return;
            
        if (target != Owner)
            return;

        // A hit fully absorbed by block does not trigger a counter play.
        if (result.UnblockedDamage <= 0)
            return;
            
        // Amount caps how many cards may be chosen per hit.
        var selectCount = Amount;
        if (selectCount <= 0)
            return;
            
        var player = Owner.Player;
        if (player == null) return;
        
        // Filter drawn cards that are still in hand (Pile.Type == PileType.Hand)
        var playableCards = _drawnCards.Where(c => c != null && c.Pile != null && c.Pile.Type == PileType.Hand).ToList();
            
        if (playableCards.Count == 0)
            return;
        
        // Example: Amount 3 with 2 eligible cards allows up to 2 picks; the minimum is 0, so the
        // player may choose none.
        var actualSelectCount = Math.Min(selectCount, playableCards.Count);
        
        var prefs = new MegaCrit.Sts2.Core.CardSelection.CardSelectorPrefs(
            new LocString("epochs", "EVREVEL_COUNTER_PLAY_TITLE"), 
            0, 
            actualSelectCount
        );

        // The grid offers only the eligible recorded cards, not the whole hand.
        var selectedCards = await CardSelectCmd.FromSimpleGrid(choiceContext, playableCards, player, prefs);

        // Choosing nothing ends here without a Flash.
        if (selectedCards == null || !selectedCards.Any()) return;
            
        foreach (var cardToPlay in selectedCards)
        {
            // Removed before playing, so a later hit in the same turn cannot offer the card again.
            _drawnCards.Remove(cardToPlay);
            await CardCmd.AutoPlay(choiceContext, cardToPlay, null);
        }
        
        Flash();
    }
}

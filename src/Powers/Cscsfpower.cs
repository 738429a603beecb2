/*
 * A counter buff that, when its owner takes unblocked damage, exhausts random cards from the
 * owner's draw and discard piles, two per stack, and then removes itself. It also removes itself
 * when its owner's turn starts. AfterDamageReceived calls the exhaust helper once per stack. Each
 * call rebuilds its candidate list from the piles as they stand and takes Cszz cards before any
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Cards;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Cscsfpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/cscsfpower.png", "res://EVREVEL/ui/powers/cscsfpower.png");

    /// <summary>
    /// Exhausts up to totalCount cards, chosen with the run's shuffle generator. With fewer
    /// candidates than totalCount it exhausts them all, and with none it does nothing.
    /// </summary>
    private async Task ExhaustRandomResolveCardsFromDrawAndDiscard(PlayerChoiceContext choiceContext, int totalCount)
    {
        if (Owner.Player == null)
            return;
        
        if (Owner.Player.RunState == null)
            return;
        
        var rng = Owner.Player.RunState.Rng.Shuffle;
        
        var drawCards = PileType.Draw.GetPile(Owner.Player).Cards;
        var discardCards = PileType.Discard.GetPile(Owner.Player).Cards;
        
        // Distinct keeps a card listed in both piles from being counted or picked twice.
        var allCandidates = drawCards.Concat(discardCards).Distinct().ToList();
        
        if (!allCandidates.Any())
        {
            return;
        }
        var cszzCandidates = allCandidates.Where(c => c is Cszz).ToList();
        var normalCandidates = allCandidates.Where(c => c is not Cszz).ToList();
        
        // Example: totalCount 2 with one Cszz card and three others gives remain 2. The first loop
        // exhausts the Cszz card, and the second exhausts one of the others.
        var remain = Math.Min(totalCount, allCandidates.Count);
        
        while (remain > 0 && cszzCandidates.Any())
        {
            var selected = rng.NextItem(cszzCandidates);
            if (selected == null)
                continue;
            
            // Taking the pick out of the list stops the same card being chosen again within this
            // call.
            cszzCandidates.Remove(selected);
            normalCandidates.Remove(selected);
            
            await CardCmd.Exhaust(choiceContext, selected);
            remain--;
        }
        
        while (remain > 0 && normalCandidates.Any())
        {
            var selected = rng.NextItem(normalCandidates);
            if (selected == null)
                continue;
            
            normalCandidates.Remove(selected);
            
            await CardCmd.Exhaust(choiceContext, selected);
            remain--;
        }
    }
    public override async Task AfterDamageReceived(PlayerChoiceContext choiceContext, Creature? target, DamageResult result, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        if (target != Owner)
        {
            return;
        }
        
        // Fully blocked hits do not trigger the effect.
        if (!(result.UnblockedDamage > 0))
        {
            return;
        }
        
        var stackCount = Amount;
        if (!(stackCount > 0))
        {
            return;
        }
        
        // Example: Amount 3 makes three calls, exhausting up to six cards in all.
        for (var i = 0; i < stackCount; i++)
        {
            await ExhaustRandomResolveCardsFromDrawAndDiscard(choiceContext, 2);
        }
        // Removal follows the loop, so the power is spent by a single damage trigger whatever its
        // stack count.
        await PowerCmd.Remove(this);
    }
    
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Only the owning player's turn start clears the power; other players' turns leave it in
        // place.
        if (player != Owner.Player)
        {
            return;
        }

        if (Amount > 0)
        {
            await PowerCmd.Remove(this);
        }
    }
}

/*
 * At the start of each of the owner's turns, offers a pick of one hand card that is not a status,
 * curse or quest card, and transforms it into a newly created Cszz. The same eligibility test
 * drives both the early-out check and the selection filter. As a result, the prompt only opens
 * when at least one eligible card is in hand.
 */
using System;
using System.Threading.Tasks;
using EVREVEL.Scripts.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using System.Collections.Generic;
using System.Linq;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlnqlxnl : ModPowerTemplate
{
    public override STS2RitsuLib.Scaffolding.Content.PowerAssetProfile? AssetProfile =>
        new STS2RitsuLib.Scaffolding.Content.PowerAssetProfile(
            "res://EVREVEL/ui/powers/mlnqlxnl.png",
            "res://EVREVEL/ui/powers/mlnqlxnl.png"
        );
    
    public override PowerType Type => PowerType.Buff;
    
    /// <summary>
    /// The effect does not scale with stacks; the turn-start hook never reads Amount.
    /// </summary>
    public override PowerStackType StackType => PowerStackType.Single;
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => Array.Empty<IHoverTip>();
    
    /// <summary>
    /// Null, Status, Curse and Quest cards are excluded; every other card type is eligible.
    /// </summary>
    private static bool IsTransformableCard(CardModel card)
    {
        if (card == null) return false;
        if (card.Type == CardType.Status || card.Type == CardType.Curse || card.Type == CardType.Quest)
        {
            return false;
        }
        return true;
    }
    
    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        Player player)
    {
        if (player != Owner.Player)
        {
            return;
        }
        
        var handPile = PileType.Hand.GetPile(player);
        var candidates = handPile.Cards.Where(IsTransformableCard).ToList();
        
        // With no eligible card, the power neither flashes nor prompts.
        if (candidates.Count == 0)
        {
            return;
        }
        
        Flash();
        
        var prefs = new CardSelectorPrefs(
            new LocString("powers", "MLNQL_SELECT_TITLE"),
            0,
            1);
            
        // The selection result can come back empty, which is checked below before any transform.
        var selectedCards = (await CardSelectCmd.FromHand(
            choiceContext,
            player,
            prefs,
            card => IsTransformableCard(card),
            this)).ToList();
            
        if (selectedCards.Count == 0)
        {
            return;
        }
        
        foreach (var selected in selectedCards)
        {
            // A fresh Cszz is created for each selected card, so each transform gets its own
            // instance.
            var targetCard = CombatState.CreateCard<Cszz>(player);
            await CardCmd.Transform(selected, targetCard, CardPreviewStyle.HorizontalLayout);
        }
    }
}

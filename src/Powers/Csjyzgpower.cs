/*
 * A single-stack buff that reacts whenever its owner causes a positive change to an Mlyq power on
 * any creature. It picks one random Cspy card from the owner's exhaust pile and adds a clone of it
 * to the top of the owner's draw pile. The original card stays in the exhaust pile, so it can be
 * picked again on a later trigger.
 */
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Csjyzgpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;
    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/csjyzgpower.png", "res://EVREVEL/ui/powers/csjyzgpower.png");

    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
    {
        // amount is the change being reported; decreases, zero changes and changes applied by
        // anyone other than the owner are ignored.
        if (amount <= 0 || applier != Owner)
            return;

        if (power is not Mlyq)
            return;

        Player? ownerPlayer = Owner.Player;
        if (ownerPlayer == null)
            return;

        CardPile exhaustPile = PileType.Exhaust.GetPile(ownerPlayer);
        // An empty candidate list returns before Flash, so nothing is shown when there is no card
        // to copy.
        var candidates = exhaustPile.Cards.Where(HasTargetKeyword).ToList();
        
        if (candidates.Count == 0)
            return;

        Flash();
        
        // The pick uses the run's shuffle generator.
        var rng = ownerPlayer.RunState.Rng.Shuffle;
        var selected = rng.NextItem(candidates);
        if (selected == null) return;
        
        CardModel card = selected.CreateClone();
        CardCmd.PreviewCardPileAdd(await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, Owner.Player, CardPilePosition.Top), 1.5f, CardPreviewStyle.MessyLayout);
    }

    private static bool HasTargetKeyword(CardModel card)
    {
        if (card == null)
            return false;

        // A Cspy match in either the base or the current keywords counts.
        var hasCanonicalKeyword = card.CanonicalKeywords != null &&
                     card.CanonicalKeywords.Any(k => k == MyKeywords.Cspy);
        
        var hasKeyword = card.Keywords != null &&
                        card.Keywords.Any(k => k == MyKeywords.Cspy);
        
        return hasCanonicalKeyword || hasKeyword;
    }
}

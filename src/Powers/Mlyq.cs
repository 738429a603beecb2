/*
 * A counter debuff that, at the start of its owning player's turn, puts cards into hand once its
 * amount reaches 5. If the owner holds at least one Mlgcjz stack, that stack is spent instead and
 * no cards are added. Otherwise Mlmllb is added, plus Mlcsyq1 at 12 or more or Mlcsyq2 at 7 to 11;
 * with the Mlbxzj relic, that Mlcsyq2 is made free. The debuff's own amount is never changed here.
 */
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
using EVREVEL.Scripts.Relics;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlyq : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/mlyq.png", "res://EVREVEL/ui/powers/mlyq.png");
    
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Only the turn start of the owner's own player triggers this.
        if (player != Owner.Player)
            return;

        var amount = Amount;
        // Below 5 nothing happens at all, and Mlgcjz is not spent either.
        var shouldGiveCard = amount >= 5;
        
        if (!shouldGiveCard)
            return;
        
        var mlgcjzAmount = Owner.GetPowerAmount<Mlgcjz>();
        if (mlgcjzAmount >= 1)
        {
            // Mlgcjz is active: consume one stack of it instead of adding cards
            await PowerCmd.Apply<Mlgcjz>(choiceContext, Owner, decimal.MinusOne, Owner, null);
            // Returning here means a turn with Mlgcjz gets no cards at all, not even Mlmllb.
            return;
        }
        
        // The relic is looked up on the turn's player, which at this point is the owner's player.
        var relic = player.GetRelic<Mlbxzj>();
        var hasRelic = relic != null;
        var ownerPlayer = Owner.Player;
        if (ownerPlayer == null)
            return;
        // Counted before any add, so the later Skip covers both Mlmllb and Mlcsyq2; only Mlcsyq2
        // passes the type check.
        var handCountBefore = PileType.Hand.GetPile(ownerPlayer).Cards.Count;

        // Always true here, given the return below 5.
        if (amount >= 5)
        {
            await CardPileCmd.AddToCombatAndPreview<Mlmllb>(
                new Creature[] { Owner }, 
                PileType.Hand, 
                1, 
                ownerPlayer, 
                CardPilePosition.Bottom);
        }
        
        // Example: 12 gives Mlmllb and Mlcsyq1, 9 gives Mlmllb and Mlcsyq2, 6 gives Mlmllb only.
        if (amount >= 12)
        {
            await CardPileCmd.AddToCombatAndPreview<Mlcsyq1>(
                new Creature[] { Owner }, 
                PileType.Hand, 
                1, 
                ownerPlayer, 
                CardPilePosition.Bottom);
        }
        else if (amount >= 7 && amount <= 11)
        {
            await CardPileCmd.AddToCombatAndPreview<Mlcsyq2>(
                new Creature[] { Owner }, 
                PileType.Hand, 
                1, 
                ownerPlayer, 
                CardPilePosition.Bottom);
                
            // The relic discount applies only to Mlcsyq2; Mlcsyq1 keeps its normal cost.
            if (hasRelic)
            {
                var handCards = PileType.Hand.GetPile(ownerPlayer).Cards;
                var newCards = handCards.Skip(handCountBefore).ToList();
                foreach(var card in newCards)
                    {
                        if(card is Mlcsyq2 mlcsyq2Card)
                        {
                            mlcsyq2Card.EnergyCost.SetThisTurnOrUntilPlayed(0);
                        }
                    }
            }
        }
    }
}

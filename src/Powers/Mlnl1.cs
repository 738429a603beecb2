/*
 * Tracks a stacking debuff whose count drives two things. Every change to this power's amount is
 * pushed to the owning player's Mlyw relic. At the start of the owner's turn, the current count
 * picks which card is added to the hand, along with an Mlcs01 placed on top of the draw pile. The
 * two hooks share only the power's Amount, so the relic already holds the latest total by the time
 * the turn-start hook reads it.
 */
using System.Threading.Tasks;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Relics;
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
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Registered automatically as a power; its Amount is the only state the hooks below use.
/// </summary>
[RegisterPower]
public class Mlnl1 : ModPowerTemplate
{
    /// <summary>
    /// Both profile entries point to the same image.
    /// </summary>
    public override STS2RitsuLib.Scaffolding.Content.PowerAssetProfile? AssetProfile =>
        new STS2RitsuLib.Scaffolding.Content.PowerAssetProfile(
            "res://EVREVEL/ui/powers/mlnl1.png",
            "res://EVREVEL/ui/powers/mlnl1.png"
        );
    
    public override PowerType Type => PowerType.Debuff;
    
    /// <summary>
    /// Amount is read as a plain count by the turn-start tiers below.
    /// </summary>
    public override PowerStackType StackType => PowerStackType.Counter;
    
    public override async Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext,
        PowerModel power,
        decimal amount,
        Creature? applier,
        CardModel? cardSource)
    {
        // The hook runs for changes to any power, so only changes to this instance are forwarded.
        if (power == this)
        {
            // Owner.Player is null when the owner is not a player creature, and then there is no
            // relic to update.
            var player = Owner.Player;
            if (player != null)
            {
                var relic = player.GetRelic<Mlyw>();
                if (relic != null)
                {
                    // Passes the new total Amount, not the change, so the relic always receives
                    // the absolute count; going from 3 to 5 sends 5.
                    relic.UpdateMlnl1Counter(base.Amount);
                }
            }
        }
        // Nothing else here is awaited, so the method completes as soon as the relic is updated.
        await Task.CompletedTask;
    }
    
    public override async Task AfterPlayerTurnStart(
        PlayerChoiceContext choiceContext,
        Player player)
    {
        // Turn start fires for every player; only the owner's own turn creates cards.
        if (player == Owner.Player)
        {
            var count = base.Amount;
            
            // Tiers are checked from the highest down, so at most one branch runs. Counts of 9 or
            // more all give Mlcs08, 8 gives Mlcs07, and so on down to 3 giving Mlcs02. A count of
            // 0 or below matches no branch and adds nothing.
            if (count >= 9)
            {
                // The tier card is created into the hand first. The follow-up Mlcs01 then goes on
                // top of the draw pile, so it is the next card drawn.
                await CardPileCmd.AddToCombatAndPreview<Mlcs08>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                // Every branch from 2 upward ends with this same Mlcs01 on the draw pile; only the
                // hand card differs.
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 8)
            {
                await CardPileCmd.AddToCombatAndPreview<Mlcs07>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 7)
            {
                await CardPileCmd.AddToCombatAndPreview<Mlcs06>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 6)
            {
                await CardPileCmd.AddToCombatAndPreview<Mlcs05>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 5)
            {
                // A count of 5 lands here: Mlcs04 goes to the hand and Mlcs01 to the top of the
                // draw pile.
                await CardPileCmd.AddToCombatAndPreview<Mlcs04>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 4)
            {
                await CardPileCmd.AddToCombatAndPreview<Mlcs03>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 3)
            {
                await CardPileCmd.AddToCombatAndPreview<Mlcs02>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 2)
            {
                // At a count of exactly 2, both created cards are Mlcs01, one in hand and one on
                // the draw pile.
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Hand,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
                
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
            else if (count >= 1)
            {
                // A count of exactly 1 adds nothing to the hand, only the Mlcs01 on top of the
                // draw pile.
                await CardPileCmd.AddToCombatAndPreview<Mlcs01>(
                    new List<Creature> { Owner },
                    PileType.Draw,
                    1,
                    base.Owner.Player!,
                    CardPilePosition.Top);
            }
        }
    }
}

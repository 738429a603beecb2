/*
 * A single-stack buff that scales the owner's powered attacks from Mltx cards by 1.5 and grants 3
 * Mlml to the owner at the end of each of the owner's side turns. It is removed when the owner
 * plays a card whose base keywords include Yqtx, or when any Mlyq power gains a positive amount.
 */
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlcjxtnl : ModPowerTemplate
{
    private const decimal DamageMultiplier = 1.5m;
    private const int ManaGainAmount = 3;

    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;
    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlcjxtnl.png",
        "res://EVREVEL/ui/powers/mlcjxtnl.png");
    
    /// <summary>
    /// Returns the neutral factor 1 unless the owner deals a powered attack from a card whose base
    /// keywords include Mltx. Otherwise it returns 1.5, so a hit of 10 is scaled to 15 by this
    /// factor.
    /// </summary>
    public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        if (dealer != Owner)
            return 1m;

        // Only CanonicalKeywords is read here, so a Mltx keyword present only in Keywords is not
        // checked.
        if (cardSource?.CanonicalKeywords == null || !cardSource.CanonicalKeywords.Contains(MyKeywords.Mltx))
            return 1m;

        if (!props.IsPoweredAttack())
            return 1m;

        return DamageMultiplier;
    }
    public override async Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side != Owner.Side)
            return;

        // The Mlml is applied with the owner as both target and applier and with no source card.
        await PowerCmd.Apply<Mlml>(choiceContext, Owner, ManaGainAmount, Owner, null);
    }

    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return;

        // As with damage, only the base keywords are checked for Yqtx.
        if (cardPlay.Card.CanonicalKeywords != null && cardPlay.Card.CanonicalKeywords.Contains(MyKeywords.Yqtx))
        {
            await PowerCmd.Remove(this);
        }
    }

    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
    {
        // Checks neither the applier nor which creature holds the Mlyq, so an Mlyq gain anywhere
        // ends this power.
        if (amount > 0 && power is Mlyq)
        {
            await PowerCmd.Remove(this);
        }
    }
}

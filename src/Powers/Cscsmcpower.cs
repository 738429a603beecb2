/*
 * A counter buff that, after its owner plays a card carrying the Cspy or Mlcf keyword, puts Amount
 * clones of that card on top of the owner's draw pile and previews each one. BeforeCardPlayed
 * records qualifying cards in a per-instance set, and AfterCardPlayed consumes the record. As a
 * result, the keyword test uses the card as it stood before the play.
 */
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public sealed class Cscsmcpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/cscsmcpower.png", "res://EVREVEL/ui/powers/cscsmcpower.png");

    /// <summary>
    /// Gives each instance its own Data, so marks are not shared between power instances.
    /// </summary>
    protected override object InitInternalData() => new Data();

    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return Task.CompletedTask;

        if (!HasTargetKeyword(cardPlay.Card))
            return Task.CompletedTask;

        GetInternalData<Data>().MarkedCards.Add(cardPlay.Card);
        return Task.CompletedTask;
    }

    public override async Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player)
            return;

        // Remove both tests for the mark and clears it, so a single play produces clones only
        // once.
        if (!GetInternalData<Data>().MarkedCards.Remove(cardPlay.Card))
            return;

        Flash();

        // Example: Amount 2 adds two clones of the played card.
        for (var i = 0; i < Amount; i++)
        {
            var copy = cardPlay.Card.CreateClone();
            CardCmd.PreviewCardPileAdd(await CardPileCmd.AddGeneratedCardToCombat(
                copy, PileType.Draw, Owner.Player, CardPilePosition.Top), 1.5f, CardPreviewStyle.MessyLayout);
        }
    }

    private static bool HasTargetKeyword(CardModel card)
    {
        if (card == null)
            return false;

        // A match in either the card's base keywords or its current keywords counts.
        var hasCanonicalKeyword = card.CanonicalKeywords != null &&
                     card.CanonicalKeywords.Any(k => k == MyKeywords.Cspy || k == MyKeywords.Mlcf);
        
        var hasKeyword = card.Keywords != null &&
                        card.Keywords.Any(k => k == MyKeywords.Cspy || k == MyKeywords.Mlcf);
        
        return hasCanonicalKeyword || hasKeyword;
    }

    private class Data
    {
        /// <summary>
        /// Holds cards marked before play and not yet handled after it.
        /// </summary>
        public readonly HashSet<CardModel> MarkedCards = [];
    }
}

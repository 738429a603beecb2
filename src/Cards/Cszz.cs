/*
 * Defines a free Ethereal, Exhaust skill of Event rarity that is kept out of the card library.
 * Playing it draws 2 cards and then applies 1 Cszzpower to the owner. If it is still in hand at
 * turn end, it applies 2 Mlml to the owner instead. Upgrading changes nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Cszz : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;
    
    /// <summary>
    /// Marks the card as having an effect at turn end while held in hand, which OnTurnEndInHand
    /// supplies.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Exhaust,
        CardKeyword.Ethereal,
        MyKeywords.Cspy,
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Cszzpower>(),
        HoverTipFactory.FromPower<Mlml>()
    ];

    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/cszz.png", null, GetFramePathByType());

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/skill.png"
    };

    public Cszz() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }

    /// <summary>
    /// Applies a fixed 2 Mlml to the owner with this card as the source; the amount does not change
    /// on upgrade.
    /// </summary>
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            2M,
            Owner.Creature,
            this
        );
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The draw is awaited first, so the 2 cards are in hand before Cszzpower lands on the
        // owner.
        await CardPileCmd.Draw(choiceContext, 2M, Owner);
        
        await PowerCmd.Apply<Cszzpower>(
            choiceContext,
            Owner.Creature,
            1M,
            Owner.Creature,
            this
        );
    }

    /// <summary>
    /// Left empty, so an upgraded copy plays and ends the turn exactly like the base card.
    /// </summary>
    protected override void OnUpgrade()
    {
    }
}

/*
 * Defines a 2-cost Ancient skill that applies Mlml and 2 Mlyq to its owner. It then makes every
 * other hand card that declares the Mltx keyword cost 0 for this turn or until played. The Mlml
 * amount comes from the MlxhVar, and that var is the only thing upgrading changes. A hurt
 * animation plays last, after all the effects resolve.
 */
using System.Collections.Generic;
using System.Linq;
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
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlbm : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new MlxhVar(6)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx,
    ];

    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/mlbm.png", null, GetFramePathByType());

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/skill.png"
    };

    public Mlbm() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The MlxhVar sits under the "EVREVEL-Mlxh" key; it starts at 6 and becomes 8 when upgraded.
        int manaGain = (int)DynamicVars["EVREVEL-Mlxh"].BaseValue;
        
        // Mlml is applied before Mlyq, and both are applied before any hand cost changes.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            manaGain,
            Owner.Creature,
            this
        );
        
        await PowerCmd.Apply<Mlyq>(
            choiceContext,
            Owner.Creature,
            2M,
            Owner.Creature,
            this
        );
        
        // Hand cards are matched on the keywords they declare in CanonicalKeywords, with this card
        // excluded. The matches are copied with ToList before any cost is changed.
        var handCards = PileType.Hand.GetPile(Owner).Cards;
        
        var mltxCards = handCards
            .Where(card => card != this && 
                          card.CanonicalKeywords != null && 
                          card.CanonicalKeywords.Contains(MyKeywords.Mltx))
            .ToList();
        
        foreach (var card in mltxCards)
        {
            // Uses SetThisTurnOrUntilPlayed rather than a permanent change to the card's cost.
            card.EnergyCost.SetThisTurnOrUntilPlayed(0);
        }
        
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
        // OnPlay reads the BaseValue of this same key, so the upgrade raises the amount of Mlml
        // applied.
        DynamicVars["EVREVEL-Mlxh"].UpgradeValueBy(2M);
    }
}

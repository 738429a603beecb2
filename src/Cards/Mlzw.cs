/*
 * Defines a one-energy basic self skill that gives its owner stacks of the Mlyq power, then makes
 * the other Yqtx-keyword cards in hand cost nothing. The Mlyq amount comes from the YqxhVar card
 * variable, read back by its EVREVEL-Yqxh key at play time. The cost change runs after the power
 * is applied, so it touches only the cards in hand at that point.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlzw() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new YqxhVar(4m)
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];
    public override CardAssetProfile AssetProfile => new(
        CardPath: "res://EVREVEL/ui/cards/mlzw.png",  
        FramePath: GetFramePathByType()
    );

   
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int curseGain = (int)DynamicVars["EVREVEL-Yqxh"].BaseValue;
        await PowerCmd.Apply<Powers.Mlyq>(
            choiceContext,
            Owner.Creature,
            curseGain,
            Owner.Creature,
            this
        );

        var handCards = PileType.Hand.GetPile(Owner).Cards;
        // This card is excluded even though it also carries Yqtx. ToList takes a snapshot of the
        // matches before any costs change.
        var yqtxCards = handCards
            .Where(card => card != this &&
                           card.CanonicalKeywords != null &&
                           card.CanonicalKeywords.Contains(MyKeywords.Yqtx))
            .ToList();
        foreach (var card in yqtxCards)
        {
            // Each matched card gets a temporary zero cost through SetThisTurnOrUntilPlayed; Yqtx
            // cards that reach the hand later are not changed.
            card.EnergyCost.SetThisTurnOrUntilPlayed(0);
        }
        
        // The animation plays after the effects have been applied rather than before them.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
    }

    protected override  void OnUpgrade()
    {
        // The upgrade lowers energy from 1 to 0; the Mlyq amount stays at 4.
        EnergyCost.UpgradeBy(-1);
    }
}

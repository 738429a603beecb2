/*
 * Defines a basic one-energy self-targeted skill tagged as Defend. When played, it runs the mfpz
 * animation and then gives its owner block, 7 before upgrade and 9 after. The block amount lives
 * in an instance field that seeds the Block var and is rewritten on upgrade.
 */
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlfy : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    
    protected override HashSet<CardTag> CanonicalTags => [CardTag.Defend];
    /// <summary>
    /// This is an instance field rather than a constant because OnUpgrade overwrites it;
    /// CanonicalVars reads it when building the Block var.
    /// </summary>
    private int _baseBlock = 7;
    
    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {   
            return
            [
                new BlockVar(_baseBlock, ValueProp.Move)
            ];
        }
    }

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile(
            PortraitPath: "res://EVREVEL/ui/cards/mlfy.png",
            FramePath: GetFramePathByType()
        );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
    
    public Mlfy()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    
    
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);

        // Block is taken from the card's Block var rather than from _baseBlock, so it reflects
        // whatever base value the var holds, which is 9 after upgrade.
        await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, cardPlay, false);
    }

    protected override void OnUpgrade()
    {
        // The field and the var are set to an absolute 9 instead of being raised by an amount, so
        // a repeated upgrade call would still leave the block at 9.
        _baseBlock = 9;
        DynamicVars.Block.BaseValue = _baseBlock;
    }
}

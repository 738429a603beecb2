/*
 * Plays as a power card that removes all of the owner's block, applies one Mlmllbnl to the owner,
 * and then raises the owner's Mlyqfj. The Mlyqfj gain is capped so the total never goes above
 * MaxAmount through this card. Upgrading doubles the gain from 1 to 2 and mirrors it in the
 * PowerAmount variable.
 */
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Orbs;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELVictoryEpoch))]
public class Mlyqzb : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.TargetedNoCreature;
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Cap on the owner's total Mlyqfj that this card will build up to.
    /// </summary>
    private const int MaxAmount = 2;
    
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("PowerAmount", _increaseAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips
    {
        get
        {
            return
            [
                HoverTipFactory.FromPower<Mlmllbnl>(),
                HoverTipFactory.FromPower<Mlyqfj>()
            ];
        }
    }
    
    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/mlyqzb.png", null, GetFramePathByType());

    /// <summary>
    /// The frame follows the constant card type; as a Power card this resolves to the power frame.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ when type == CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
    };
    
    /// <summary>
    /// Gain per play, shown through PowerAmount; 1 before upgrade and 2 after.
    /// </summary>
    private int _increaseAmount = 1;

    public Mlyqzb() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        
        // The whole current block is removed, and only when there is some to lose.
        int currentBlock = Owner.Creature.Block;
        if (currentBlock > 0)
        {
            await CreatureCmd.LoseBlock(Owner.Creature, currentBlock);
        }
        
        // Mlmllbnl is always applied at 1, whether or not the card is upgraded.
        await PowerCmd.Apply<Mlmllbnl>(
            choiceContext,
            Owner.Creature,
            1m,
            Owner.Creature,
            this);
        
        // Example: holding 1 Mlyqfj with a gain of 2 gives 3, above the cap of 2, so the gain is
        // cut to 1.
        int currentAmount = Owner.Creature.GetPowerAmount<Mlyqfj>();
        int actualIncrease = _increaseAmount;
        
        if (currentAmount + actualIncrease > MaxAmount)
        {
            actualIncrease = MaxAmount - currentAmount;
        }
        
        // At or past the cap the trimmed gain is zero or negative, so the application is skipped
        // entirely.
        if (actualIncrease > 0)
        {
            await PowerCmd.Apply<Mlyqfj>(
                choiceContext,
                Owner.Creature,
                actualIncrease,
                Owner.Creature,
                this);
        }
    }

    /// <summary>
    /// The upgrade changes only the gain, not the cost or the Mlmllbnl amount.
    /// </summary>
    protected override void OnUpgrade()
    {
        _increaseAmount = 2;
        DynamicVars["PowerAmount"].BaseValue = _increaseAmount;
    }
}

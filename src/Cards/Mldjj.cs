/*
 * Defines a two-cost Power card that pays with the owner's Mlml power as its resource. It is
 * playable only when no card in hand carries the Mlcf keyword and the Mlml amount covers the cost,
 * which is lowered by Mlxhtz stacks. Playing it runs a cast animation and sound, removes the cost
 * from Mlml and grants Mldjjnl stacks: 5, or 7 once upgraded. The displayed ManaCost var and
 * GetActualManaCost compute the same reduced cost, so a change to the formula has to be made in
 * both places.
 */
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Interop.AutoRegistration;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Keywords;
using MegaCrit.Sts2.Core.Entities.Creatures;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using System.Linq;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mldjj() : ModCardTemplate(
    canonicalEnergyCost: BaseManaCost,
    canonicalType: type,
    canonicalRarity: rarity,
    canonicalTargetType: targetType,
    shouldShowInCardLibrary: shouldShowInCardLibrary)
{
    private const int energyCost = 2;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    
    private const int BaseManaCost = 2;
    private const int BaseStackCount = 5;
    private const int UpgradedStackCount = 7;

    /// <summary>
    /// ManaCost is recomputed from the owner's Mlxhtz stacks so the card text shows the reduced
    /// cost. With no owner creature, as in the card library, it falls back to the base cost of 2.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed(
            "ManaCost",
            baseValue: BaseManaCost,
            computation: (card, _) =>
            {
                if (card?.Owner?.Creature == null)
                    return BaseManaCost;
                
                var owner = card.Owner.Creature;
                int mlxhtzStacks = owner.GetPowerAmount<Mlxhtz>();
                
                if (mlxhtzStacks > 0)
                {
                    // Each Mlxhtz stack takes one off the cost, floored at zero. With 1 stack the
                    // cost is 1; with 3 stacks it is max(0, -1) = 0.
                    return Math.Max(0, BaseManaCost - mlxhtzStacks);
                }
                
                return BaseManaCost;
            }
        ),
        ModCardVars.Int("StackCount", BaseStackCount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [MyKeywords.Mltx, MyKeywords.Mljx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mldjjnl>()
    ];
    
    /// <summary>
    /// Used by both IsPlayable and OnPlay. Unlike the display computation, it reads Owner.Creature
    /// without a null check, so it only works while the card has an owning creature.
    /// </summary>
    private int GetActualManaCost()
    {
        var owner = Owner.Creature;
        int mlxhtzStacks = owner.GetPowerAmount<Mlxhtz>();
        
        if (mlxhtzStacks > 0)
        {
            return Math.Max(0, BaseManaCost - mlxhtzStacks);
        }
        
        return BaseManaCost;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable)
                return false;
                
            // Any card in hand whose canonical keywords include Mlcf blocks this card completely,
            // before the cost is checked.
            var hand = PileType.Hand.GetPile(Owner);
            int mlcfCount = hand.Cards.Count(card => 
                card.CanonicalKeywords != null && 
                card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            
            if (mlcfCount > 0)
                return false;
            
            int requiredCost = GetActualManaCost();
            int mlmlAmount = Owner.Creature.GetPowerAmount<Mlml>();
            // Mlml acts as the mana pool here. With Mlml 1 and a reduced cost of 1 the card is
            // playable; with Mlml 0 it is not.
            return mlmlAmount >= requiredCost;
        }
    }
    
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mldjj.png",
        FramePath: GetFramePathByType());    
    
    private string GetFramePathByType()
    {
        const CardType type = CardType.Power;
        
        // The switch is over a local constant, so this always yields the power frame path.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/Default.png"
        };
    }
    
    private void PlayCastSound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            // The player frees itself once playback finishes, so repeated casts do not leave sound
            // nodes behind in the combat room.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }
    
    /// <summary>
    /// Runs when the play is enqueued: it awaits the cast animation, using the character's cast
    /// delay, before starting the sound.
    /// </summary>
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(
            Owner.Creature, 
            "mfpz",
            Owner.Character.CastAnimDelay);
        
        PlayCastSound();
    }

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext, 
        CardPlay cardPlay)
    {
        // Cost and Mlml are checked again at resolution, since either can change after the
        // playability check. If Mlml now falls short, the play does nothing.
        int actualCost = GetActualManaCost();
        
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        if (currentMana < actualCost)
            return;
        
        // The cost is paid by applying a negative amount of Mlml to the owner.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            -actualCost,
            Owner.Creature,
            this);
        
        // The stack count comes from IsUpgraded and the constants, not from the StackCount var.
        int stackCount = IsUpgraded ? UpgradedStackCount : BaseStackCount;
        
        await PowerCmd.Apply<Mldjjnl>(
            choiceContext,
            Owner.Creature,
            stackCount,
            Owner.Creature,
            this);
    }
    
    protected override void OnUpgrade()
    {
        DynamicVars["StackCount"].UpgradeValueBy(2m);
    }
}

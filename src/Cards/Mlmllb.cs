/*
 * Defines a zero-cost, non-upgradable skill that is hidden from the card library, exhausts and is
 * retained. Queuing it plays the owner's cast animation, then a one-shot sound. Resolving it
 * strips all of the owner's block, grants one stack of the Mlmllbnl power and spawns a purple gas
 * effect at the owner's position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using Godot;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Cards.Hidden;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmllb : ModCardTemplate  
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Quest;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;

    /// <summary>
    /// Zero upgrade levels, so the card cannot be upgraded.
    /// </summary>
    public override int MaxUpgradeLevel => 0;

    // 关键词
    public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
    {
        CardKeyword.Exhaust, 
        CardKeyword.Retain, 
        MyKeywords.Yqtx
    };

    // 悬浮提示
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
        HoverTipFactory.FromPower<Mlmllbnl>()
    };

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        "res://EVREVEL/ui/cards/mlmllb.png",
        null,
        this.GetFramePathByType(),
        null, null, null, null, null, null, null, null
    );

    private string GetFramePathByType()
    {
        // The type is fixed here, so this always yields the skill frame path.
        var cardType = CardType.Skill;
        return cardType switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => null
        };
    }

    public Mlmllb() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }


    void PlayCastSound()
    {
        // The stream is loaded on each cast, and nothing is played when loading returns null.
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmfrh.mp3");
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            // Frees the player node once playback ends, so each cast's player removes itself.
            player.Finished += () => player.QueueFree();
            // The player is attached to the combat room only when a room instance exists.
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play(0f);  // 直接播放，不设位置
        }
    }

    // ==================== VFX 方法 ====================
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // The animation is awaited with the cast delay before the sound starts.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        
        PlayCastSound();
    }

    // ==================== 核心逻辑 ====================
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Takes the whole current block; at zero there is nothing to lose, so the call is skipped.
        int block = Owner.Creature.Block;
        
        if (block > 0)
        {
            await CreatureCmd.LoseBlock(Owner.Creature, block);
        }
        
        // Applies exactly one stack of Mlmllbnl to the owner, with the owner and this card as its
        // source.
        await PowerCmd.Apply<Mlmllbnl>(
            choiceContext,
            Owner.Creature,
            1,
            Owner.Creature,
            this
        );
        
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        // The effect needs the owner's creature node for its spawn position, so it is skipped when
        // there is no combat room or no node.
        if (creatureNode != null)
        {
            var gaseousImpact = NGaseousImpactVfx.Create(
                creatureNode.VfxSpawnPosition,
                new Godot.Color("aa66ff")
            );
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gaseousImpact);
        }
    }
}

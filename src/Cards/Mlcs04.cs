/*
 * A zero-cost curse that drains the owner's Mlml power when played and punishes being held in hand
 * at turn end. It can be played only while the Mlml amount covers a base drain of 2, lowered by
 * one per Mlxhtz stack. OnPlay then applies that drain as a negative Mlml amount. When its
 * turn-end-in-hand effect fires, it plays sounds and a hurt animation, strips half the current
 * block rounded up, and adds 2 Mlyq. IsPlayable and OnPlay both call GetActualManaReduce, so the
 * playability check and the deduction use the same figure.
 */
using Godot;
using MegaCrit.Sts2.Core.AssetManagement;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Game;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;


namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcs04() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 0;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Status;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;
    /// <summary>
    /// This is the drain before the Mlxhtz offset, and it is also the value handed to MlxhVar for
    /// the card text.
    /// </summary>
    private const int BaseManaReduce = 2;
    /// <summary>
    /// These Mlyq stacks are added each time the turn-end effect runs, whatever the block was.
    /// </summary>
    private const int CurseIncrease = 2;

    // 随机音效数组
    private static readonly string[] RandomSounds = {
        "res://EVREVEL/sounds/yj1.wav",
        "res://EVREVEL/sounds/yj2.wav",
        "res://EVREVEL/sounds/yj3.wav",
        "res://EVREVEL/sounds/yj4.wav",
        "res://EVREVEL/sounds/yj5.wav",
        "res://EVREVEL/sounds/yj6.wav",
        "res://EVREVEL/sounds/yj7.wav"
    };

    /// <summary>
    /// The card has no upgrades, which is why OnUpgrade below is empty.
    /// </summary>
    public override int MaxUpgradeLevel => 0;

    /// <summary>
    /// Mlcf is a mod keyword listed alongside the built-in Exhaust and Retain.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, CardKeyword.Retain, MyKeywords.Mlcf];

    /// <summary>
    /// Turns on the OnTurnEndInHand hook below.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    /// <summary>
    /// MlxhVar is built from the unadjusted base, so it does not reflect Mlxhtz stacks.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new MlxhVar(BaseManaReduce)
    ];

    /// <summary>
    /// Paths for the card art and frame textures; the frame paths are the same ones the other curse
    /// cards use.
    /// </summary>
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcs04.png",
        null,
        "res://EVREVEL/ui/kakuang/cscfk.png",
        "res://EVREVEL/ui/kakuang/cscfkhf.png",
        null,
        null,
        null,
        "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    // 随机播放音效
    private void PlayRandomSound()
    {
        var random = new Random();
        // Next(7) yields 0 to 6, which covers every index of RandomSounds.
        var randomIndex = random.Next(RandomSounds.Length);
        PlaySound(RandomSounds[randomIndex]);
    }

    private void PlaySound(string soundPath)
    {
        AudioStream? audioStream = null;

        // The loader is chosen by file extension; a path ending in anything else leaves the stream
        // null, and nothing plays.
        if (soundPath.EndsWith(".mp3"))
        {
            audioStream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            audioStream = GD.Load<AudioStreamWav>(soundPath);
        }

        if (audioStream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;

            // The one-shot player frees itself once playback ends, so each call's node does not
            // linger.
            player.Finished += () => player.QueueFree();

            // The player is attached under the combat room only when a room instance exists.
            NCombatRoom.Instance?.AddChildSafely(player);

            player.Play();
        }
    }

    // 获取实际的法力削减量（受兰波精通影响）
    private int GetActualManaReduce()
    {
        var actualReduce = BaseManaReduce;

        // 如果有兰波精通（Mlxhtz），每层抵消1层减费效果
        var mlxhtzStacks = Owner.Creature.GetPowerAmount<Mlxhtz>();
        if (mlxhtzStacks > 0)
        {
            // Each Mlxhtz stack cancels one point, floored at 0: with 1 stack, 2 becomes 1; with 3
            // stacks, max(0, -1) gives 0.
            actualReduce = Math.Max(0, actualReduce - mlxhtzStacks);
        }

        return actualReduce;
    }

    // 重写是否可打出逻辑（受兰波精通影响）
    protected override bool IsPlayable
    {
        get
        {
            // Base restrictions are checked first; after that the Mlml amount must cover the
            // adjusted drain, so a drain of 0 is playable with no Mlml.
            if (!base.IsPlayable) return false;

            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            return currentMana >= GetActualManaReduce();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        PlaySound("res://EVREVEL/sounds/castyx.mp3");

        var actualReduce = GetActualManaReduce();

        if (actualReduce > 0)
        {
            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // The drain is clamped to the current Mlml; since IsPlayable already required current
            // >= actual, this normally equals actualReduce.
            var manaReduce = Math.Min(actualReduce, currentMana);

            if (manaReduce > 0)
            {
                // A negative amount through PowerCmd.Apply lowers Mlml, with this card as the
                // source.
                await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -manaReduce, Owner.Creature, this);
            }
        }
    }

    // 回合结束时根据当前盾值损失一半盾，并施加"回合结束减盾"
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // The sound calls return at once; the hurt animation is awaited before block or Mlyq
        // change.
        PlaySound("res://EVREVEL/sounds/cs04.mp3");
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");
        PlayRandomSound();

        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);

        // 获取当前盾值
        var currentBlock = Owner.Creature.Block;

        // 计算需要损失的盾值（向上取整）
        if (currentBlock > 0)
        {
            // Half the block, rounded up: 7 block loses ceil(3.5) = 4, and 1 block loses 1. A
            // block of 0 skips this, but Mlyq is still applied afterward.
            var blockToRemove = (int)Math.Ceiling(currentBlock / 2.0);
            await CreatureCmd.LoseBlock(Owner.Creature, blockToRemove);
        }

        // 施加"回合结束减盾"Power
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseIncrease, Owner.Creature, this);
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // Plays the same hurt animation when the card is queued to play.
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
    }
}

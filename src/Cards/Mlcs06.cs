/*
 * A zero-cost curse that costs 5 Mlml to play and adds 5 Mlyq each time its turn-end-in-hand
 * effect fires. GetActualManaCost lowers the 5 by one per Mlxhtz stack, floored at 0. IsPlayable
 * and OnPlay both use it, so the card is playable only when Mlml covers the cost, and the
 * deduction matches the check. At turn end it plays sounds, awaits a hurt animation and applies
 * Mlyq; if the resulting total exceeds 7, it puts a new Mlcsyq2 at the bottom of the discard pile.
 * Unlike Mlcs05, it has no turn-end Mlml drain.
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
public class Mlcs06() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 0;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Status;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;
    /// <summary>
    /// The play cost before the Mlxhtz offset, and also the value shown through MlxhVar.
    /// </summary>
    private const int BaseManaCost = 5;
    /// <summary>
    /// An amount of 5 on its own does not exceed the threshold of 7, so at least 3 earlier Mlyq
    /// stacks are needed for the extra card.
    /// </summary>
    private const int CurseIncrease = 5;
    private const int MlyqThreshold = 7;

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

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, CardKeyword.Retain, MyKeywords.Mlcf];

    public override bool HasTurnEndInHandEffect => true;

    /// <summary>
    /// The reward var is fixed at 0 and here only supplies a shared hover tooltip.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new DynamicVar("EVREVEL-MLCS06-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLCS06-EXTRA", "static_hover_tips"),
        new MlxhVar(BaseManaCost)
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcs06.png",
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
        // A uniform pick over the seven paths.
        var randomIndex = random.Next(RandomSounds.Length);
        PlaySound(RandomSounds[randomIndex]);
    }

    private void PlaySound(string soundPath)
    {
        AudioStream? audioStream = null;

        // Only .mp3 and .wav files are loaded; other paths fall through with a null stream.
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

            // The player cleans itself up on completion, so overlapping sounds do not leave nodes
            // behind.
            player.Finished += () => player.QueueFree();

            // Skipped when no combat room instance exists.
            NCombatRoom.Instance?.AddChildSafely(player);

            player.Play();
        }
    }

    // 获取实际的法力消耗值（受兰波精通影响）
    private int GetActualManaCost()
    {
        var actualCost = BaseManaCost;

        // 如果有兰波精通（Mlxhtz），每层抵消1层打出时的减费效果
        var mlxhtzStacks = Owner.Creature.GetPowerAmount<Mlxhtz>();
        if (mlxhtzStacks > 0)
        {
            // For example, 2 Mlxhtz stacks cut 5 to 3, and 6 stacks give max(0, -1) = 0.
            actualCost = Math.Max(0, actualCost - mlxhtzStacks);
        }

        return actualCost;
    }

    // 重写是否可打出逻辑（受兰波精通影响）
    protected override bool IsPlayable
    {
        get
        {
            // Base restrictions come first; after that current Mlml must be at least the adjusted
            // cost, so a cost of 3 needs 3 or more.
            if (!base.IsPlayable) return false;

            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            return currentMana >= GetActualManaCost();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        PlaySound("res://EVREVEL/sounds/castyx.mp3");

        var actualCost = GetActualManaCost();

        // 使用法力（实际消耗）
        if (actualCost > 0)
        {
            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // The cost is clamped to the current Mlml; once IsPlayable has passed, this normally
            // equals actualCost.
            var manaReduce = Math.Min(actualCost, currentMana);

            if (manaReduce > 0)
            {
                await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -manaReduce, Owner.Creature, this);
            }
        }
    }

    // 回合结束时触发：施加5层"回合结束减盾"
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");
        PlaySound("res://EVREVEL/sounds/cs0506.mp3");
        PlayRandomSound();
        // The sound calls return immediately; the animation is awaited before Mlyq changes.
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);

        // 回合结束时施加5层"回合结束减盾"（mlyq）
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseIncrease, Owner.Creature, this);

        // 检查回合结束减盾层数是否大于7
        var currentMlyq = Owner.Creature.GetPowerAmount<Mlyq>();
        // The comparison happens after this turn's 5 stacks are applied: 3 earlier stacks give 8
        // and add a card, while 2 give 7 and do not.
        if (currentMlyq > MlyqThreshold)
        {
            // 添加mlcsyq2卡牌到弃牌堆（使用DISCARD_PILE和BOTTOM位置）
            if (CombatState == null) return;
            // Returns early when there is no combat state; otherwise the new Mlcsyq2 is owned by
            // the same player and goes to the bottom of the discard pile.
            var card = CombatState.CreateCard<Mlcsyq2>(Owner);
            await CardPileCmd.Add(card, PileType.Discard, CardPilePosition.Bottom);
        }
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // The same hurt animation as the turn-end effect, played when the card is queued.
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
    }

    /// <summary>
    /// Empty, matching the MaxUpgradeLevel of 0.
    /// </summary>
    protected override void OnUpgrade()
    {
    }
}

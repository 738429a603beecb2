/*
 * A zero-cost curse that drains 3 Mlml when played. Each time its turn-end-in-hand effect fires,
 * it adds 3 Mlyq, drains up to 2 Mlml, and may put a Mlcs05ys into the discard pile. The play
 * drain is lowered by one per Mlxhtz stack and shared by IsPlayable and OnPlay through
 * GetActualManaReduceOnPlay; the turn-end drain ignores Mlxhtz. Mlyq is applied before its total
 * is read, so this turn's 3 stacks count toward the threshold of 7. Sound playback works as in
 * Mlcs04, with a loader chosen by extension and a player that frees itself when done.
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
public class Mlcs05() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 0;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Status;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;

    /// <summary>
    /// This is the base play drain before the Mlxhtz offset, and it is also the value fed to
    /// MlxhVar.
    /// </summary>
    private const int BaseManaReduceOnPlay = 3;
    /// <summary>
    /// A fixed turn-end drain; Mlxhtz does not reduce it.
    /// </summary>
    private const int ManaReduceOnEnd = 2;
    private const int CurseIncrease = 3;
    /// <summary>
    /// The Mlyq total must exceed this, so a total of exactly 7 does not trigger the extra card.
    /// </summary>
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
    /// The first var is fixed at 0 and carries a shared hover tooltip; nothing in this class reads
    /// or changes it.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new DynamicVar("EVREVEL-MLCS05-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLCS05-EXTRA", "static_hover_tips"),
        new MlxhVar(BaseManaReduceOnPlay)
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcs05.png",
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
        // An index from 0 to 6 covers all seven entries.
        var randomIndex = random.Next(RandomSounds.Length);
        PlaySound(RandomSounds[randomIndex]);
    }

    private void PlaySound(string soundPath)
    {
        AudioStream? audioStream = null;

        // Paths other than .mp3 or .wav leave the stream null and play nothing.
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

            // Each call creates its own player, which frees itself on completion.
            player.Finished += () => player.QueueFree();

            // The player is attached only when a combat room instance exists.
            NCombatRoom.Instance?.AddChildSafely(player);

            player.Play();
        }
    }

    // 获取实际的法力削减量（用于打出时，受兰波精通影响）
    private int GetActualManaReduceOnPlay()
    {
        var actualReduce = BaseManaReduceOnPlay;

        // 如果有兰波精通（Mlxhtz），每层抵消1层打出时的减费效果
        var mlxhtzStacks = Owner.Creature.GetPowerAmount<Mlxhtz>();
        if (mlxhtzStacks > 0)
        {
            // With a base of 3: 1 stack leaves 2, 3 stacks leave 0, and 5 stacks clamp to 0
            // instead of -2.
            actualReduce = Math.Max(0, actualReduce - mlxhtzStacks);
        }

        return actualReduce;
    }

    // 重写是否可打出逻辑（受兰波精通影响）
    protected override bool IsPlayable
    {
        get
        {
            // Base restrictions are checked first; after that Mlml must cover the adjusted drain,
            // so a fully offset drain needs no Mlml.
            if (!base.IsPlayable) return false;

            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            return currentMana >= GetActualManaReduceOnPlay();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        PlaySound("res://EVREVEL/sounds/castyx.mp3");

        // 使用实际减费量
        var actualReduce = GetActualManaReduceOnPlay();

        if (actualReduce > 0)
        {
            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // The drain is clamped to the current Mlml, so the applied amount is never larger than
            // what is there.
            var manaReduce = Math.Min(actualReduce, currentMana);

            if (manaReduce > 0)
            {
                await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -manaReduce, Owner.Creature, this);
            }
        }
    }

    // 回合结束时躺手牌：法力变化规则
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");
        PlaySound("res://EVREVEL/sounds/cs0506.mp3");
        PlayRandomSound();
        // The sounds start without waiting; the hurt animation is awaited before any stacks
        // change.
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);

        // "每回合结束去3盾"
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseIncrease, Owner.Creature, this);

        // 获取当前法力
        var currentMana = Owner.Creature.GetPowerAmount<Mlml>();

        // 损失至多2法力，不低于0
        var manaReduce = Math.Min(ManaReduceOnEnd, currentMana);
        // Worked cases: 1 Mlml loses 1, 5 Mlml loses 2, and 0 Mlml skips the apply entirely.
        if (manaReduce > 0)
        {
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -manaReduce, Owner.Creature, this);
        }

        // 检查回合结束减盾层数是否大于7
        var currentMlyq = Owner.Creature.GetPowerAmount<Mlyq>();
        // This is read after the Mlyq apply above, so its 3 stacks count: 5 earlier stacks plus 3
        // is 8, which is over 7; 4 earlier stacks give 7, and no card is added.
        if (currentMlyq > MlyqThreshold)
        {
            // 添加mlcs05ys卡牌到弃牌堆（使用DISCARD_PILE和BOTTOM位置）
            if (CombatState == null) return;
            // With no combat state the method returns before creating the card; otherwise a new
            // Mlcs05ys owned by the same player goes to the bottom of the discard pile.
            var card = CombatState.CreateCard<Mlcs05ys>(Owner);
            await CardPileCmd.Add(card, PileType.Discard, CardPilePosition.Bottom);
        }
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // Plays the hurt animation when the card is queued to play, as the turn-end effect does.
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
    }

    /// <summary>
    /// Empty, matching the MaxUpgradeLevel of 0.
    /// </summary>
    protected override void OnUpgrade()
    {
    }
}

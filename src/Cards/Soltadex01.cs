/*
 * A multiplayer-only skill card that spends 30 gold to heal a chosen ally or the owner by a share
 * of the target's max HP, rounded up. If that heal brings the target up to its max HP as measured
 * before healing, the target also gains max HP. When the target is someone other than the owner, a
 * roll on the run's combat RNG can add poison. The gold requirement is checked both in IsPlayable
 * and again in OnPlay. OnUpgrade raises the heal share and max HP gain and updates the displayed
 * percentage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using EVREVEL.Scripts.Keywords;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;


[RegisterCard(typeof(EvrevelCardPool))]
public class Soltadex01 : ModCardTemplate
{
    // === [1] 卡牌"身份证" ===
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyAlly;
    private const bool shouldShowInCardLibrary = true;

    // === [2] 卡牌"数值" ===
    private const int GoldCost = 30;
    private const int PoisonAmount = 7;
    private const int PoisonChancePercent = 25;

    /// <summary>
    /// Mutable because OnUpgrade rewrites it. It is stored as a fraction and shown as a whole
    /// percent, for example 0.25 shown as 25.
    /// </summary>
    private decimal _healPercentage = 0.25m;
    private int _maxHpGain = 3;

    // === [3] 卡牌"UI动画素材" ===
    public override CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.MultiplayerOnly;

    /// <summary>
    /// The array is rebuilt from the current field values on every read, so the Bsjs value follows
    /// _healPercentage.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new GoldVar(GoldCost),
        new BsjsVar((int)(_healPercentage * 100m))
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Yqtx };


    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            // The owner needs at least GoldCost gold, so 29 gold makes the card unplayable.
            return Owner.Gold >= GoldCost;
        }
    }

    /// <summary>
    /// The frame path comes from GetFramePathByType, which gives the same skill frame for every
    /// card type.
    /// </summary>
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/soltadex01.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Soltadex01() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    /// <summary>
    /// Loads the sound on each call and returns quietly if it is missing. The player frees itself
    /// once playback finishes.
    /// </summary>
    private void PlayHealSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
        if (stream == null) return;
        var player = new AudioStreamPlayer { Stream = stream };
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        var target = cardPlay.Target;

        // Computed up front so the poison roll below can be skipped when the owner targets
        // themself.
        bool isSelf = target == Owner.Creature;

        // Gold is re-checked at play time, and the method returns before any animation, gold loss
        // or heal if it falls short.
        if (Owner.Gold < GoldCost) return;

        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        // 手搓治疗动画
        var targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
        // The green burst is drawn only when the target has a node in the combat room.
        if (targetNode != null)
        {
            var fx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("44ff44"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fx);
        }

        PlayHealSound();
        // Gold is spent after the cast animation and effects but before the heal.
        await PlayerCmd.LoseGold(GoldCost, Owner, GoldLossType.Spent);

        // 计算治疗量
        var maxHp = target.MaxHp;
        // Rounds up. For example, max HP 50 at 25% gives 12.5, which becomes 13; at 35% it gives
        // 17.5, which becomes 18.
        var healAmount = Math.Ceiling(maxHp * _healPercentage);

        // 治疗
        await CreatureCmd.Heal(target, healAmount, true);

        // 检查是否满血：治疗后当前血量 >= 治疗前最大血量 = 满血
        var healedToFull = target.CurrentHp >= maxHp;

        // This compares against the max HP read before healing. For example, 40 of 50 healed by 13
        // reaches 50, so max HP rises by 3, or by 5 after upgrade.
        if (healedToFull)
        {
            await CreatureCmd.GainMaxHp(target, _maxHpGain);

            // 手搓增加最大生命视觉（绿色扩散）
            if (targetNode != null)
            {
                var fx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("44ff44"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fx);
            }
        }

        // 25% 概率施加中毒（只对队友生效，自己不触发）
        if (!isSelf)
        {
            // The roll uses the run state's CombatCardGeneration generator, not a local one.
            // Poison is applied only when the drawn value is below 25.
            var rng = Owner.RunState.Rng.CombatCardGeneration;
            var poisonRoll = rng.NextInt(100);
            var applyPoison = poisonRoll < PoisonChancePercent;

            if (applyPoison)
            {
                await MegaCrit.Sts2.Core.Commands.PowerCmd.Apply<MegaCrit.Sts2.Core.Models.Powers.PoisonPower>(
                    choiceContext, target, PoisonAmount, Owner.Creature, this);

                // 手搓中毒视觉（绿色毒怪特效）
                var poisonFx = MegaCrit.Sts2.Core.Nodes.Vfx.NPoisonImpactVfx.Create(target);
                // Create can return null, in which case only the power is applied, with no visual.
                if (poisonFx != null)
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(poisonFx);
            }
        }
    }

    protected override void OnUpgrade()
    {
        // CanonicalVars is not read here, so the Bsjs dynamic var is set by hand to keep the card
        // text in step with the new 35.
        _healPercentage = 0.35m; // 25% → 35%
        DynamicVars["EVREVEL-Bsjs"].BaseValue = (int)(_healPercentage * 100m);
        _maxHpGain = 5; // 3 → 5
    }
}

/*
 * Defines a zero-energy rare Exhaust skill that turns missing health into Mlml mana: each full ten
 * percent of health missing grants 1 mana, or 2 once upgraded. When the owner is at or below 30%
 * health, it also heals by that same amount. The TotalManaGain variable runs the same computation
 * for the card text, and OnPlay recomputes it at play time after the animation and sound.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Helpers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsmgt : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    // 10%对应的基础魔力
    private const int BaseManaPerTenPercent = 1; 
    private const int UpgradedManaPerTenPercent = 2;
    /// <summary>
    /// Compared with the health fraction before truncation, so 30/100 health qualifies and 31/100
    /// does not.
    /// </summary>
    private static readonly decimal HealThreshold = 0.3m;

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DynamicVar("EVREVEL-MLSMGT-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLSMGT-EXTRA", "static_hover_tips"),

        // 核心机制动态变量：存储单个10%的魔力值（可升级）
        new MlxhVar(BaseManaPerTenPercent),

        // 实时计算当前可获得的总魔力
        ModCardVars.Computed(
            "TotalManaGain",
            0,
            (card, _) =>
            {
                if (card == null) return 0;
                // Card text reads IsUpgraded, as OnPlay does, rather than the EVREVEL-Mlxh
                // variable that OnUpgrade sets.
                var manaPer10 = card.IsUpgraded ? UpgradedManaPerTenPercent : BaseManaPerTenPercent;
                // 实时计算当前损失百分比和总魔力
                var healthPercent = (decimal)card.Owner.Creature.CurrentHp / card.Owner.Creature.MaxHp;
                // The fraction is truncated to a whole percent before subtracting, so 20/30 health
                // gives 66, which means 34 missing and 3 tens.
                var lostPercent = 100 - (int)(healthPercent * 100);
                var lostPercentCount = lostPercent / 10;
                return lostPercentCount * manaPer10;
            })
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new CardKeyword[]
    {
        CardKeyword.Exhaust
    };

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlsmgt.png",
        null,
        GetFramePathByType(),
        null,null,null,null,null,null,null,null
    );
    private string GetFramePathByType()
    {
        var type = CardType.Skill; 
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
    public Mlsmgt()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }
    private void PlayCastSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            // 可选：自动释放已播完的播放器（防止内存泄漏，推荐加）
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation is awaited first, so the sound and mana gain follow it.
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        PlayCastSound();
        // ========== 核心逻辑：每10%血量 = 获得X魔力 ==========
        var manaPerTenPercent = IsUpgraded ? UpgradedManaPerTenPercent : BaseManaPerTenPercent;

        // 1. 计算当前损失的血量百分比
        var healthPercent = (decimal)Owner.Creature.CurrentHp / Owner.Creature.MaxHp;
        // E.g. 25/100 health gives 25, then 75 missing, 7 tens and 7 mana (14 when upgraded).
        var lostPercent = 100 - (int)(healthPercent * 100);
        // 2. 计算每10%的次数（比如损失47% → 4次）
        var lostPercentCount = lostPercent / 10;

        // 3. 计算总魔力 = 次数 × 每次的魔力值
        var totalManaGain = lostPercentCount * manaPerTenPercent;
        // At full health, or with less than ten percent missing, the play does nothing beyond the
        // animation and sound.
        if (totalManaGain > 0)
        {
            // 给予对应数值的魔力
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                totalManaGain,
                Owner.Creature,
                this,
                false
            );
         

            // The heal equals the mana gained, e.g. 7 at 25/100 health, and is decided by the
            // health fraction taken before the heal.
            if (healthPercent <= HealThreshold)
            {
                await CreatureCmd.Heal(
                    Owner.Creature,
                    totalManaGain,
                    true)
                    ;
            }
        }
    }

    // 升级效果：每10%获得的魔力值从1 → 2
    protected override void OnUpgrade()
    {
        // 升级机制
        DynamicVars["EVREVEL-Mlxh"].BaseValue = UpgradedManaPerTenPercent;
    }


}

/*
 * Attack card costing 2 that hits one chosen enemy for a base amount plus a bonus for each Mlyq
 * stack it spends, then removes those stacks from its owner. Without the Mlwqjp relic the stacks
 * spent are capped at 4, or 6 once upgraded; with the relic every held stack counts. The preview
 * in CanonicalVars and the real hit in OnPlay count stacks the same way but separately. OnPlay
 * takes its numbers from IsUpgraded, while the fields and OnUpgrade only feed the displayed vars.
 */
using System;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwqdj : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {
            // CalculationBase, ExtraDamage and ConsumeCount are read from the fields when these
            // vars are built, so they start at 12, 4 and 4 until OnUpgrade changes them; the
            // multiplier lambda decides how many stacks the shown damage counts.
            return new DynamicVar[]
            {
                new CalculationBaseVar(_baseDamage),
                new ExtraDamageVar(_extraPerCurse),
                new IntVar("ConsumeCount",_maxConsume),
                new CalculatedDamageVar(ValueProp.Move)
                    .WithMultiplier((card, target) =>
                    {
                        var owner = card.Owner?.Creature;
                        // With no owner creature the preview counts zero stacks. Example: 10
                        // stacks, unupgraded, without the relic gives min(10, 4) = 4; with the
                        // relic it gives 10.
                        if (owner == null) return 0m;

                        // 1. 获取当前卡牌的【诅咒上限】
                        int maxAllowedCurses = card.IsUpgraded ? 6 : 4;

                        // 2. 获取玩家【实际拥有的】诅咒数量
                        int actualOwnedCurses = owner.GetPowerAmount<Mlyq>();

                        // 3. 核心逻辑：取两者的较小值
                        // 如果有 10 个诅咒，但卡牌只记 4 个，就按 4 算伤害。
                        // 如果万一有 2 个诅咒，也只按 2 算伤害。
                        // With Mlwqjp every stack held counts, as in OnPlay.
                        int curseCountForCalc = card is Mlwqdj mlwqdjCard && mlwqdjCard.HasMlwqjpRelic()
                            ? actualOwnedCurses
                            : Math.Min(actualOwnedCurses, maxAllowedCurses);

                        // 4. 返回这个修正后的数值
                        return curseCountForCalc;
                    })
            };
        }
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords
    {
        get
        {
            return new[]
            {
                MyKeywords.Mlfl
            };
        }
    }
    
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlwqdj.png",
        BackgroundPaths: GetFramePathByType()
    );

    /// <summary>
    /// The type constant is Attack, so this always yields the attack frame; the other arms only
    /// matter if that constant changes.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    // --- 核心数值定义 ---
    private int _baseDamage = 12;      // 基础伤害
    private int _extraPerCurse = 4;    // 每层诅咒额外伤害
    private int _maxConsume = 4;
    public Mlwqdj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    private bool HasMlwqjpRelic()
    {
        // 通过 Owner.GetRelic<T>() 检查玩家是否拥有特定遗物
        return Owner.GetRelic<Mlwqjp>() != null;
    }
    
    /// <summary>
    /// Loads the hit sound and plays it on a new player node parented to the combat room; the
    /// Finished handler frees the node, so repeated plays don't pile up players.
    /// </summary>
    private void PlayAttackSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mldjlx.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            
            var combatRoom = NCombatRoom.Instance;
            combatRoom?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 解包目标
        System.ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
        var target = cardPlay.Target;
        // Stacks are read once here, before the attack and before any are removed; both the damage
        // and the removal use this count.
        var curseStacks = Owner.Creature.GetPowerAmount<Mlyq>();
        var hasRelic = HasMlwqjpRelic();

        // --- 核心计算逻辑 ---
        int consumeCount;
        int damagePerCurse;
        // With the relic the cap equals the held stacks, so the min below passes every stack
        // through; the per-stack bonus is 4, or 5 upgraded, in both branches. Example: upgraded
        // with 8 stacks and no relic spends 6 for 16 + 5×6 = 46 damage; with the relic it spends 8
        // for 16 + 5×8 = 56.
        if (hasRelic)
        {
            // 遗物：按实际层数算
            consumeCount = curseStacks; 
            // 遗物：每层数值4/5
            damagePerCurse = IsUpgraded ? 5 : 4; 
        }
        else
        {
            // 无遗物：卡牌升级前最大4、升级后最大6
            consumeCount = IsUpgraded ? 6 : 4;
            // 无遗物：数值按需求4/5固定不变
            damagePerCurse = IsUpgraded ? 5 : 4;
        }

        // 实际消耗 = min(实际层数, 卡牌上限)
        int actualConsume = Math.Min(curseStacks, consumeCount);
        // 本次最终伤害 = 基础伤害 + 单次数值 * 实际消耗层数
        int baseDamage = IsUpgraded ? 16 : 12;
        // 伤害 = 基础伤害 + 额外伤害
        int damage = baseDamage + ( damagePerCurse * actualConsume);
        
        // 干净的音效调用
        PlayAttackSound();

        // The coloured projectile is only visual; it is added to the VFX container only when
        // Create returns a node and a combat room exists.
        var shivProjectile = NShivThrowVfx.Create(
            Owner.Creature,  // 发射者
            target,           // 目标
            new Color("ffaa44") // 珊瑚橙
        );
        
        if (shivProjectile != null)
        {
            // 调整特效参数
            shivProjectile.Scale = new Vector2(1.2f,1.2f);
            
            // 添加到战斗VFX容器
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(shivProjectile);
            
        }

        // 发起攻击
        await DamageCmd.Attack(damage)
            .FromCard(this)
            .Targeting(target)
            .WithHitFx("vfx/vfx_attack_slash", "ffaa44", null) // 命中爆炸光效
            .Execute(choiceContext);

        // 消耗诅咒层数（负数参数表示消耗）
        if (actualConsume > 0)
        {
            // -actualConsume（消耗X层，负数表示减少）
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                -actualConsume, // 关键：必须是负数，10消耗10层，5消耗5层
                Owner.Creature,
                this,
                false
            );
        }

        // The attack animation plays after the hit and after the stack removal, which applies a
        // negative Mlyq amount only when at least one stack was used.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Attack", Owner.Character.CastAnimDelay);
    }
    /// <summary>
    /// Updates each field and its matching dynamic var together, so the card text shows 16 base, 5
    /// per stack and a cap of 6.
    /// </summary>
    protected override void OnUpgrade()
    {
        // 升级后的规则：
        // 1. 基础伤害 12 → 16，额外伤害 +1，消耗上限 4→6
        _baseDamage = 16;
        // 用base访问父类的DynamicVars属性，直接赋值
        base.DynamicVars.CalculationBase.BaseValue = _baseDamage;
        _extraPerCurse = 5;
        base.DynamicVars.ExtraDamage.BaseValue = _extraPerCurse;

        // 消耗诅咒上限 4 → 6
        _maxConsume = 6;
        // 同步更新描述中的ConsumeCount变量
        base.DynamicVars["ConsumeCount"].BaseValue = _maxConsume;
    }

}

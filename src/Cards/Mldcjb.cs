/*
 * Pays 2 energy plus soul (Mlml stacks), lowered by Mlxhtz stacks, to hit every hittable enemy and
 * stun those it leaves under a fraction of their max HP. IsPlayable and OnPlay both check the soul
 * against GetActualManaCost, and the ManaCost variable repeats that formula for display. OnPlay
 * deducts the soul first, plays animation, sound and two screen overlays, then attacks each enemy
 * one by one. After each hit it compares the survivor's HP ratio to the threshold. Damage and
 * threshold live in DynamicVars, which OnPlay reads at play time, so OnUpgrade only has to raise
 * those two values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Card: 名为《倒行逆施》，英文ID：Mldcjb/MLDCJB
///
/// 卡牌什么时候用？
/// 2费攻击卡，消耗灵魂后对所有敌人造成{Damage}点伤害，并眩晕剩余生命低于阈值的敌人。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]    // 把卡牌添加到我们自定义的卡牌池
//注册该卡牌需要解锁对应纪元
[RequireEpoch(typeof(EVREVELAct1Epoch))]       
public class Mldcjb : ModCardTemplate
{
    // === 卡牌核心属性配置 ===
    private const int energyCost = 2; // 2费卡
    /// <summary>
    /// Attack selects the attack frame in GetFramePathByType; AllEnemies matches OnPlay hitting
    /// every hittable enemy without a chosen target.
    /// </summary>
    private const CardType type = CardType.Attack;  // 攻击卡
    private const CardRarity rarity = CardRarity.Rare;  // 稀有
    private const TargetType targetType = TargetType.AllEnemies;  // 作用目标：所有敌人
    private const bool shouldShowInCardLibrary = true;  
    // 基础伤害15
    private const int BaseDamage = 15;
    /// <summary>
    /// Equals BaseDamage plus the 5 that OnUpgrade adds; the upgrade itself goes through the Damage
    /// variable.
    /// </summary>
    private const int UpgradedDamage = 20;
    
    // 基础灵魂消耗4点
    private const int BaseManaCost = 4;
    /// <summary>
    /// 标准动态变量（必选）
    /// CanonicalVars 是**卡牌的几乎所有数值类信息**
    /// 包括：伤害值、格挡值、抽牌数量、状态叠加层数、自定义数值等
    /// 作用：
    /// 1. 你的卡牌在游戏界面上看到的 = 所有数值显示（伤害、护盾、抽牌数、状态层数）
    /// 2. 点击游戏卡牌放大后里面 = 显示的卡牌描述文本
    /// 3. 查看游戏卡牌库/牌组界面里 = 卡牌合计信息 
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(BaseDamage, ValueProp.Move),          // 游戏原版伤害变量
        //基于动态计算的灵魂消耗变量（受等级影响）
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            // With no card or owner, as outside a fight, the shown price stays at the base 4.
            if (card == null) return BaseManaCost;
            int baseCost = BaseManaCost;
            var owner = card.Owner?.Creature;
            if (owner == null) return baseCost;
            int mlxhtzAmount = owner.GetPowerAmount<Mlxhtz>();
            // Each Mlxhtz stack lowers the price by one, down to zero: 1 stack gives 3, and 4 or
            // more give 0.
            return mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
        }),
        
        new BsjsVar(BaseStunThreshold)
    ];

    /// <summary>
    /// 标准关键词使用
    /// 作用：以关键词高亮显示的效果，比如我们自定义的消耗关键词：Mltx
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords =>       
        [MyKeywords.Mltx];        // 消耗(Mltx)关键词 

    /// <summary>
    /// 计算实际灵魂消耗（含减费状态）
    /// </summary>
    private int GetActualManaCost()
    {
        int baseCost = BaseManaCost;
        var owner = Owner.Creature;
        int mlxhtzAmount = owner.GetPowerAmount<Mlxhtz>();
        // Must match the ManaCost lambda above so the price shown on the card equals the one
        // charged.
        return mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
    }
    // 获取当前卡牌的核心数值（从 BaseValue 读取）
    private int GetActualDamage()
    {
        // Reads the Damage variable's base value, so it returns 20 after upgrade; the cast drops
        // any fraction.
        return (int)DynamicVars.Damage.BaseValue;
    }
    /// <summary>
    /// Returns the threshold as a fraction of max HP: 0.5 before upgrade and 0.75 after.
    /// </summary>
    private decimal GetStunThreshold()
    {
        // The key "EVREVEL-Bsjs" has to match the name the BsjsVar is registered under, or this
        // lookup and the upgrade will both miss.
        return DynamicVars["EVREVEL-Bsjs"].BaseValue;
    }
    // 眩晕阈值
    private const decimal BaseStunThreshold = 0.5m; // 基础50%
    /// <summary>
    /// Equals BaseStunThreshold plus the 0.25 that OnUpgrade adds through the Bsjs variable.
    /// </summary>
    private const decimal UpgradedStunThreshold = 0.75m; // 升级后75%
    /// <summary>
    /// 可用性判断（让你能C式碰牌）
    /// 这个属性影响在手上的时候是否可以打出，
    /// 比如费用不够、状态生命条件不够等的判断逻辑都可以写这边以函数的形式来运行，以及
    /// 牌库/弃牌堆之类的调用函数时候，卡牌可不可以被C牌出来且立马可用
    /// </summary>
    protected override bool IsPlayable
    {
        get
        {
            // Base checks such as the 2 energy run before the soul check.
            if (!base.IsPlayable)
                return false;
            // 1. 获取当前灵魂
            int currentLingli = Owner.Creature.GetPowerAmount<Mlml>();
            // 2. 获取实际灵魂消耗
            int actualCost = GetActualManaCost();
            // 3. 灵魂足够时可用
            return currentLingli >= actualCost;
        }
    }
    /// <summary>
    /// 卡牌资源样式（必选）
    /// 
    /// “CardAssetProfile” 中文叫卡牌资源样式，作用是：**配置卡牌的核心视觉资源，**
    /// **定义卡牌在游戏中的整体视觉表现（稀有度、类型、基础外观
    /// 图片路径、稀有度配色、类型分类等）** 
    /// 作用是：
    /// 1. 设置卡牌的图片/职业等，不用代码全加载，直接配置路径
    /// 2. 作用1详解：图片可以来自FmodEvent/Mod/任务路径里的图片 
    /// 3. 配置正确后，你的AI/提示词的视觉代码会变得简单易CV
    /// 他的属性：
    ///         1.PortraitPath：卡牌立绘路径
    ///         2.FramePath：卡牌背景框路径
    ///         3.PoolFramePath：分组背景框路径
    ///         4,EnergyIconPath：源能图标路径等···
    /// </summary>
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mldcjb.png",
        null,
        GetFramePathByType()
    );
    /// <summary>
    /// 根据卡牌类型自动获取背景框路径
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/capability.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    /// <summary>
    /// 构造函数（必选）
    /// 这里就是放着锁定的基础数据，其他可视化的数值就可以直接锁在上面改成另外定义的属性值就好
    /// 这里会与原本默认颜色的内容重叠！
    /// </summary>
    public Mldcjb() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }
    /// <summary>
    /// 播放卡牌施法音效
    /// </summary>
    private static void PlayCastSound()
    {
        // 加载施法音效
        var castSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
        if (castSound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = castSound;
            // 播放结束后自动释放
            player.Finished += () => player.QueueFree();
            // 添加到战斗房间（确保播放）
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    /// <summary>
    /// 卡牌打出效果（必选）
    /// 作用是：
    /// 表现+逻辑实现卡牌的核心逻辑（什么是打出效果？即使用一次卡牌后会产生的动效和数值变化）
    /// 示例：表现：例如卡牌打出时，角色播动画、贴图闪烁、音效等
    /// 示例：逻辑:例如伤害怪/加护盾/对玩家升级状态层数/叠加获得卡牌等
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 0. 消耗灵魂（前置条件：灵魂足够时才可打出）
        int actualCost = GetActualManaCost();
        int currentLingli = Owner.Creature.GetPowerAmount<Mlml>();
        // Checked again at play time: if the soul has fallen below the price, the card does
        // nothing, with no damage and no stun.
        if (currentLingli < actualCost)
            return;
        // The soul is paid before the animation and damage, so it is spent even if no enemy is hit
        // afterwards.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,      // 执行者：卡牌持有者（消耗自己的灵魂）
            -actualCost,         // 核心：传入负数，率化触发扣除逻辑
            Owner.Creature,      // 施加者：自己
            this                 // 来源：当前卡牌实例（同一逻辑）
        );
        //获取动态变量的值：伤害
        int actualDamage = GetActualDamage();

        // 播放施法动画
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        
        // 播放施法音效
        PlayCastSound();
        
        // One colour is shared by the line sweep and the vignette so the two overlays match.
        var colour = new Color("FFCC44");
        var vfx = NHorizontalLinesVfx.Create(colour, 1.2);
        // The sweep goes into the combat VFX container, while the vignette below goes onto the
        // run's global UI; each is skipped when its instance is null.
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        SfxCmd.Play("event:/sfx/characters/ironclad/ironclad_whirlwind");
        var vignetteVfx = NSmokyVignetteVfx.Create(colour, colour);
        NRun.Instance?.GlobalUi.AddChildSafely(vignetteVfx);

        // Read once before the loop, so every enemy is judged against the same threshold.
        var stunThreshold = GetStunThreshold();
        // Without a CombatState no enemy is hit, although the soul above has already been removed.
        if (CombatState != null)
        {
            // ToList copies the enemies first, so deaths during the awaited attacks don't change
            // the sequence being looped over.
            var enemies = CombatState.HittableEnemies.ToList();
            foreach (var enemy in enemies)
            {
                // Casting to decimal keeps the ratio fractional; integer division would turn 30/40
                // into 0.
                var maxHp = (decimal)enemy.MaxHp;
                var currentHp = (decimal)enemy.CurrentHp;
                // isLowHp records the state before this card's hit and is only consulted in the
                // non-stun branch.
                var isLowHp = (currentHp / maxHp) < stunThreshold;

                // Each enemy is attacked and awaited in turn, so the hits resolve one after
                // another rather than together.
                await DamageCmd.Attack(actualDamage)
                    .FromCard(this)
                    .Targeting(enemy)
                    .WithHitFx("vfx/vfx_hyperbeam_impact")
                    .Execute(choiceContext);

                // 安全校验：检查敌人是否存活
                if (!enemy.IsAlive)
                    continue;

                // Taken after the hit, so this card's own damage can push an enemy under the line:
                // 30 of 40 HP minus 15 leaves 15/40 = 0.375, below 0.5.
                var currentHpRatio = enemy.CurrentHp / maxHp;
                // Strict less-than: an enemy left at exactly half its max HP, such as 20/40, is
                // not stunned before upgrade.
                var shouldStun = currentHpRatio < stunThreshold;

                if (shouldStun)
                {
                    SfxCmd.Play("event:/sfx/characters/defect/defect_lightning_evoke");
                    var stunVfx = NSmokyVignetteVfx.Create(new Color("FFCC44"), new Color("FFCC44"));
                    // If the vignette is null, the overlay is skipped but the stun still goes
                    // ahead.
                    if (stunVfx != null)
                    {
                        NRun.Instance?.GlobalUi.AddChildSafely(stunVfx);
                    }
                    // Awaited so the stun resolves before the next enemy is attacked.
                    await CreatureCmd.Stun(enemy);
                }
                else
                {
                    // Enemies left at or above the threshold get the channel sound, whether or not
                    // they started low.
                    if (isLowHp)
                    {
                        SfxCmd.Play("event:/sfx/characters/defect/defect_lightning_channel");
                    }
                    else
                    {
                        SfxCmd.Play("event:/sfx/characters/defect/defect_lightning_channel");
                    }
                }
            }
        }
    }

    /// <summary>
    /// 升级逻辑（必选）
    /// 作用是：描述本卡牌在升级后的数值变化 
    ///  示例：升级后伤害值变化从：6→8 或 卡牌消耗从X→Y代价，卡牌抽牌数量从X张→Y张 
    /// </summary>
    protected override void OnUpgrade()
    {
        // 15 + 5 = 20 damage, which GetActualDamage reads on the next play.
        DynamicVars.Damage.UpgradeValueBy(5);
        // 0.5 + 0.25 = 0.75, so upgraded plays stun enemies left under three quarters of max HP;
        // the key must match the lookup in GetStunThreshold.
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(0.25m);
    }
}

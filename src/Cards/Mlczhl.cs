/*
 * Trades soul, kept as stacks of the Mlml power on the owner, for energy and card draws, at no
 * energy cost. The soul price starts at 6 and drops by the owner's Mlxhtz stacks. It is worked out
 * twice: once in the ManaCost variable for the card text, and once in GetActualManaCost for
 * IsPlayable and OnPlay, so the two formulas must stay in step. OnPlay checks the price again,
 * plays animation, sound and VFX, removes the soul, then grants energy and draws. OnUpgrade raises
 * both rewards from 2 to 3, updating both the fields OnPlay reads and the DynamicVars the text
 * shows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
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
/// Card: 名为《灭尽灵魂》，英文ID：Mlczhl/MLCZHL
///
/// 卡牌什么时候用？
/// 每回合，消耗灵魂，超出才能有资格用。
/// 卡牌作用描述（正确格式，不要换行）：使用消耗{ManaCost]点灵魂，获得{EnergyGain]点源能，并抽{CardsToDraw}张牌
/// 
/// 卡牌作用范围：自己
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlczhl : ModCardTemplate
{
    // === 卡牌核心属性配置 ===
    private const int energyCost = 0;   // 0费卡
    /// <summary>
    /// These constants go straight to the base constructor; type also fixes which frame
    /// GetFramePathByType returns.
    /// </summary>
    private const CardType type = CardType.Skill;  // 技能卡
    private const CardRarity rarity = CardRarity.Uncommon;  // 罕见
    private const TargetType targetType = TargetType.Self;  // 作用目标：自己
    private const bool shouldShowInCardLibrary = true;  // 显示在卡牌库中

    // === 数值配置 ===
    private const int BaseManaCost = 6; // 基础灵魂消耗6点
    /// <summary>
    /// Not const because OnUpgrade rewrites it; OnPlay reads this field, not the Energy DynamicVar,
    /// so both must change together.
    /// </summary>
    private int _energyGain = 2;  // 获得2点源能
    /// <summary>
    /// Same pattern as _energyGain: the count passed to CardPileCmd.Draw comes from this field.
    /// </summary>
    private int _drawCount = 2;   // 抽2张牌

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
        // 基于动态计算的灵魂消耗变量（受等级影响）
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            // With no card or no owner, as when the card is shown outside a fight, the displayed
            // cost falls back to the base 6.
            if (card == null) return BaseManaCost;
            int baseCost = BaseManaCost;
            var owner = card.Owner?.Creature;
            if (owner == null) return baseCost;
            int mlxhtzAmount = owner.GetPowerAmount<Mlxhtz>();
            // Each Mlxhtz stack takes one soul off the price, floored at zero: 2 stacks give 6 − 2
            // = 4, and 8 stacks give Math.Max(0, −2) = 0.
            return mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
        }),
        new EnergyVar(_energyGain),
        new CardsVar(_drawCount)
    ];

    /// <summary>
    /// 标准关键词使用
    /// 作用：以关键词高亮显示的效果，比如我们自定义的消耗关键词：Mltx
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => 
        [MyKeywords.Mltx];   // 消耗(Mltx)关键词 
    /// <summary>
    /// 计算实际灵魂消耗（含减费状态）
    /// </summary>
    private int GetActualManaCost()
    {
        // Same formula as the ManaCost variable but without its null guards, so it expects Owner
        // and its Creature to be set.
        int baseCost = BaseManaCost;
        var owner = Owner.Creature;
        int mlxhtzAmount = owner.GetPowerAmount<Mlxhtz>();
        return mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
    }

    // 是否可打出：实际灵魂足够时可用
    protected override bool IsPlayable
    {
        get
        {
            // Base rules such as energy are checked first; the soul requirement applies only after
            // they pass.
            if (!base.IsPlayable)
                return false;
            int actualCost = GetActualManaCost();
            var owner = Owner.Creature;
            int currentLingli = owner.GetPowerAmount<Mlml>();
            // Playable when the soul stacks at least match the reduced price: 5 Mlml with 1 Mlxhtz
            // meets a cost of 5, while 4 Mlml does not.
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
        "res://EVREVEL/ui/cards/mlczhl.png",
        null,
        GetFramePathByType()
    );
    /// <summary>
    /// 根据卡牌类型自动获取背景框路径
    /// </summary>
    private string GetFramePathByType()
    {
        // type is the constant Skill here, so this always yields the skill frame.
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
    public Mlczhl() : base(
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
        // If the clip doesn't load, the card just plays silently; the rest of OnPlay still runs.
        if (castSound != null)
        {
            // A new player for each play lets casts overlap, and the Finished handler frees each
            // one so nodes don't pile up.
            var player = new AudioStreamPlayer();
            player.Stream = castSound;
            // 播放结束后自动释放
            player.Finished += () => player.QueueFree();
            // 添加到战斗房间（确保播放）
            NCombatRoom.Instance?.AddChildSafely(player);
            // Play comes after AddChildSafely, so the player is already parented under the combat
            // room when it starts.
            player.Play();
        }
    }

    /// <summary>
    /// 卡牌打出效果逻辑（必选）
    /// 作用是：
    /// 表现+逻辑实现卡牌的核心逻辑（什么是打出效果？即使用一次卡牌后会产生的动效和数值变化）
    /// 示例：表现：例如卡牌打出时，角色播动画、贴图闪烁、音效等
    /// 示例：逻辑:例如伤害怪/加护盾/对玩家升级状态层数/叠加获得卡牌等
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 计算实际灵魂消耗
        int actualCost = GetActualManaCost();
        // 检查灵魂是否足够
        if (Owner.Creature.GetPowerAmount<Mlml>() < actualCost)
            return;
        
        // 1. 播放施法动画（Cast 是角色自带的施法动画）
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay); 
        // 2. 播放特效
        PlayCastSound();
        // The impact VFX call isn't awaited, so the soul is spent while it is still playing.
        VfxCmd.PlayOnCreatureCenter(Owner.Creature, "vfx/vfx_bloody_impact");
        // 4. 消耗灵魂
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            -actualCost,
            Owner.Creature,
            this
        );
        
        // 5. 获得源能
        await PlayerCmd.GainEnergy(_energyGain, Owner);
        // 6. 抽牌
        await CardPileCmd.Draw(choiceContext, _drawCount, Owner);
    }
    
    /// <summary>
    /// 升级逻辑（必选）
    /// 作用是：描述本卡牌在升级后的数值变化 
    ///  示例：升级后伤害值变化从：6→8 或 卡牌消耗从X→Y代价，卡牌抽牌数量从X张→Y张 
    /// </summary>
    protected override void OnUpgrade()
    {
        // Upgrade sets fixed values rather than adding to them, so the result is 3 energy and 3
        // cards regardless of the earlier values.
        _energyGain = 3;
        DynamicVars.Energy.BaseValue = _energyGain;  // 源能升级为3（原来2）
        _drawCount = 3;     // 升级后抽3张
        // Writing the DynamicVar keeps the card text matching the _drawCount that OnPlay actually
        // draws.
        DynamicVars.Cards.BaseValue = _drawCount;
    }
}

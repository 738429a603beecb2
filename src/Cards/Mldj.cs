/*
 * A basic 1-energy strike that deals its Damage variable to one chosen enemy. Along with its
 * Strike tag and Mlfl keyword, the card points its asset profile at its portrait and the attack
 * frame. OnPlay sends a single attack built from the Damage variable's base value with a slash hit
 * effect. Upgrading adds 3 to that variable, so an upgraded copy hits for 10 instead of 7.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Card: 名为《灭灵】，英文ID：Mldj/MLDJ
///
/// 卡牌什么时候用？
/// 这是开局牌组里的启动卡之一，1费7伤它会对目标造成7点伤害。
/// 卡牌作用描述（正确格式，不要换行）：对目标造成{Damage:diff()}{if energyCost == 0}{EnergyIcon}{/if}伤害
///</summary>
[RegisterCard(typeof(EvrevelCardPool))]//把卡牌添加到我们自定义的卡牌池
public class Mldj: ModCardTemplate
{
    // === 卡牌核心属性配置 ===
    private const int energyCost = 1; // 1费卡
    /// <summary>
    /// These fields go straight to the base constructor; AnyEnemy means the player picks one
    /// target, which OnPlay requires.
    /// </summary>
    private const CardType type = CardType.Attack;  // 攻击卡
    private const CardRarity rarity = CardRarity.Basic;  // 基础
    private const TargetType targetType = TargetType.AnyEnemy;  // 作用目标：敌人
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// 标准关键词使用
    /// 作用：以标签的效果，比如打击牌：Strike
    /// </summary>
    protected override HashSet<CardTag> CanonicalTags => new HashSet<CardTag> { CardTag.Strike }; //游戏原版标签
    /// <summary>
    /// 标准关键词使用
    /// 作用：以关键词高亮显示的效果，比如我们自定义的凡躯关键词：Mlfl
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => 
        [MyKeywords.Mlfl]; 
    /// <summary>
    /// The single Damage variable holds 7; OnPlay and OnUpgrade both work through it, so there is
    /// no separate field to keep in step.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [new DamageVar(7, ValueProp.Move)]; // 游戏原版伤害变量
        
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
        "res://EVREVEL/ui/cards/mldj.png",
        null,
        GetFramePathByType()
    );
    /// <summary>
    /// 根据卡牌类型自动获取背景框路径
    /// </summary>
    private string GetFramePathByType()
    {
        // type is the constant Attack, so the attack frame is always chosen.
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
    public Mldj() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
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
        // A null target throws before any damage is sent, rather than attacking nothing.
        ArgumentNullException.ThrowIfNull(cardPlay.Target);
        // 给目标造成伤害（伤害值取决于卡牌的基础数值）
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute(choiceContext);
    }
    
    /// <summary>
    /// 升级逻辑（必选）
    /// 作用是：描述本卡牌在升级后的数值变化 
    ///  示例：升级后伤害值变化从：6→8 或 卡牌消耗从X→Y代价，卡牌抽牌数量从X张→Y张 
    /// </summary>
    protected override void OnUpgrade()
    {
        // Raises the base value from 7 to 10; OnPlay reads BaseValue, so the next play deals 10.
        DynamicVars.Damage.UpgradeValueBy(3);
    }
}

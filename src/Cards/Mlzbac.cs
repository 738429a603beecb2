/*
 * Defines a self-targeting Skill card that raises the owner's Mlyq without letting it pass 6, then
 * applies Mlmmtz. OnPlay first plays the hurt animation and a pink gaseous effect. It then
 * computes the Mlyq increase against the cap and applies Mlmmtz using the _mlmmtzAmount field.
 * That field starts at 50, and OnUpgrade sets it to 30 while also updating the Bsjs var so the
 * card text matches.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlzbac :  ModCardTemplate
{
    #region 基础参数
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    
    private const int MlyqIncrease = 3;
    private const int MaxCurseAmount = 6;
    /// <summary>
    /// Instance field rather than a constant because upgrading changes it per card; OnPlay applies
    /// this value, not the var.
    /// </summary>
    private int _mlmmtzAmount = 50; 
    #endregion

    #region 变量
    /// <summary>
    /// The Bsjs var is seeded from _mlmmtzAmount, so it reads 50 on a fresh card.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new YqxhVar(MlyqIncrease),
        new BsjsVar(_mlmmtzAmount),
    };
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx,
    ];
    protected override bool IsPlayable =>  base.IsPlayable;
    #endregion

    #region 卡面资源
    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile(
            PortraitPath: "res://EVREVEL/ui/cards/mlzbac.png",
            FramePath: GetFramePathByType()
        );
    
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }
    /// <summary>
    /// Adds the Mlmmtz power tip to the card's hover, since playing the card applies that power.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmmtz>()
    ];
    #endregion 

    public Mlzbac() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    #region 卡牌逻辑
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation is awaited before any stacks change, so it plays before Mlyq and Mlmmtz
        // are applied.
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);

        // 创建视觉特效
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        if (creatureNode != null)
        {
            var gaseousVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FF69B4"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gaseousVfx);
        }
        // 1. 获取梦月玩家当前妖气值层数
        var yqxhzs = Owner.Creature.GetPowerAmount<Mlyq>();

        // 2. 调用时梦月玩家增加3层妖气值（MlyqIncrease）
        var calculatedIncrease = MlyqIncrease;

        // 3. 增加后妖气值层数最大不得超过6层（MaxCurseAmount）
        if (yqxhzs + calculatedIncrease > MaxCurseAmount)
        {
            // Clamp to the cap: Mlyq 4 plus 3 would be 7, so only 2 are added; at Mlyq 6 or above
            // the result is 0 or negative and no Mlyq is applied, so this never lowers existing
            // stacks.
            calculatedIncrease = MaxCurseAmount - yqxhzs;
        }

        // 4. 若增加层数有效则施加Mlyq
        if (calculatedIncrease > 0)
        {
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                calculatedIncrease,
                Owner.Creature,
                this // 使用当前卡牌实例
            );
        }

        // 5. 层数有效时施加Mlmmtz（卡牌默认50，升级后30）
        if (_mlmmtzAmount > 0)
        {
            // Mlmmtz is applied even when the Mlyq increase was capped to nothing.
            await PowerCmd.Apply<Mlmmtz>(
                choiceContext,              // 使用正确的 PlayerChoiceContext
                Owner.Creature,             // 目标玩家
                _mlmmtzAmount,              // 施加层数（正数表示增加）
                Owner.Creature,             // 施加者
                this                        // 来源卡牌
            );
        }
    }
    #endregion
    #region 升级
    protected override void OnUpgrade()
    {
        // OnPlay reads this field, so changing only the var would alter the text but not the
        // amount applied.
        _mlmmtzAmount = 30;
        // ⚠️ 重要：同时更新 DynamicVars，让描述显示正确数值
        DynamicVars["EVREVEL-Bsjs"].BaseValue = _mlmmtzAmount;
    }
    #endregion
}

/*
 * Defines a self-targeting Skill card that spends Mlml stacks to lower the owner's Mlnl1. The Mlml
 * spend starts at 8 and drops by the owner's Mlxhtz stacks, down to 0. The same formula feeds both
 * the card-text var and GetActualManaCost. IsPlayable allows play only when no card with the Mlcf
 * keyword is in hand and Mlml covers the spend. OnPlay checks the spend again before removing
 * stacks, lowering Mlnl1 and playing sound, effect and animation. Upgrading lowers the energy cost
 * by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Skill card that spends Mlml stacks to lower Mlnl1 by up to the EVREVEL-Bsjs value, never taking
/// Mlnl1 below 1.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlyzcs :  ModCardTemplate
{
    #region 基础参数
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Shared by the ManaCost computed var and the real spend, so the card text and the spend
    /// agree.
    /// </summary>
    private const int BaseManaCost = 8; // 原费用8
    // Mlnl1减少自身费用
    private const int BaseMlnl1Reduce = 1; 
    private const int MinMlnl1 = 1; 
    #endregion

    #region 变量
    /// <summary>
    /// Computed var for the card text: with Mlxhtz 3 it shows 5, and with Mlxhtz 10 it shows 0
    /// rather than -2; BsjsVar(1m) supplies the default reduce amount of 1.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, _) =>
        {
            // With no card or no owning creature, the text falls back to the base 8.
            if (card == null) return BaseManaCost;

            var creature =  card.Owner?.Creature;
            if (creature == null) return BaseManaCost;
            var mlxhtzAmount = creature.GetPowerAmount<Mlxhtz>();
            return mlxhtzAmount > 0 
                ? Math.Max(0, BaseManaCost - mlxhtzAmount) 
                : BaseManaCost;
        }),
        new BsjsVar(1m)
    };
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Mltx,
            MyKeywords.Mljx,
        ];
    #endregion

    #region 咔牌消耗逻辑
    /// <summary>
    /// Same formula as the ManaCost var, but it dereferences Owner.Creature without null checks, so
    /// it relies on an owner creature existing; keep both in step when changing the cost rule.
    /// </summary>
    private int GetActualManaCost()
    {
        var mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();

        return mlxhtzAmount > 0 
            ? Math.Max(0, BaseManaCost - mlxhtzAmount) 
            : BaseManaCost;
    }

    private int GetMlnl1Reduce()
    {
        // Casting the decimal BaseValue to int truncates any fraction, so a value of 1.5 reduces
        // by 1.
        return (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;

            // Any card in hand whose CanonicalKeywords include Mlcf blocks this card; cards with a
            // null keyword list are skipped rather than throwing.
            var mlcfCardCount = PileType.Hand
                .GetPile(Owner)
                .Cards
                .Count(card =>
                    card.CanonicalKeywords != null &&
                    card.CanonicalKeywords.Contains(MyKeywords.Mlcf)
                );

            if(mlcfCardCount > 0) return false;

            // Play needs Mlml of at least the current spend: with Mlxhtz 2 the spend is 6, so 6
            // Mlml is enough and 5 is not.
            var mlmlAmount = Owner.Creature.GetPowerAmount<Mlml>();
            var requiredCost = GetActualManaCost();
            return mlmlAmount >= requiredCost;
        }
    }
    #endregion
    
    #region 卡面资源
    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile(
            PortraitPath: "res://EVREVEL/ui/cards/mlyzcs.png",
            FramePath: GetFramePathByType()
        );
    
    /// <summary>
    /// type is the constant Skill, so this always yields the skill frame; the other arms only
    /// matter if that constant changes.
    /// </summary>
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
    #endregion 

    public Mlyzcs() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    #region 卡牌逻辑
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
       // The stack test from IsPlayable is repeated here; when it fails, the play does nothing at
       // all, with no sound, effect or animation.
       var actualCost = GetActualManaCost();
       var mlmlAmount = Owner.Creature.GetPowerAmount<Mlml>();

        // 足够费用才执行
        if (mlmlAmount >= actualCost)
        {
            // 扣除梦魇层数
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                -actualCost,
                Owner.Creature,
                this
            );

            // 1. 基础layer_down 1
            var mlnl1Amount = Owner.Creature.GetPowerAmount<Mlnl1>();
            // Headroom above the floor of 1: Mlnl1 4 gives 3, Mlnl1 1 gives 0 and Mlnl1 0 gives
            // -1, and any non-positive headroom skips the reduction, so Mlnl1 is never pushed
            // below 1 by this card.
            var calculatedLayerDown = mlnl1Amount - 1;

            // 2. 若layer_down>0 → 读变量
            if (calculatedLayerDown > 0)
            {
                // Capping by headroom lands exactly on 1: a reduce value of 5 with Mlnl1 3 gives
                // min(5, 2) = 2, leaving Mlnl1 at 1; the default 1 with Mlnl1 4 leaves 3.
                int reduceCount = GetMlnl1Reduce(); 
                
                // 叠加上限：mlnl1_down = min(变量值, 原始层数)
                int finalMlnl1Reduce = Math.Min(reduceCount, calculatedLayerDown);

                // 3. 施加mlnl1_down
                if (finalMlnl1Reduce > 0)
                {
                    await PowerCmd.Apply<Mlnl1>(
                        choiceContext,           // 使用正确的 PlayerChoiceContext
                        Owner.Creature,          // 目标玩家
                        -finalMlnl1Reduce,       // 负数表示减少
                        Owner.Creature,          // 施加者
                        this                     // 来源卡牌
                    );
                }
            }

            SfxCmd.Play("event:/sfx/enemy/enemy_attacks/obscura/obscura_buff", 1.0f);
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
            // The effect is only spawned when the combat room and this creature's node exist; the
            // sound above and the animation below run either way.
            if (creatureNode != null)
            {
                var gaseousVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("4444ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gaseousVfx);
            }
            
            await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        }
    }
    #endregion
    #region 升级
    protected override void OnUpgrade()
    {
        // Only the energy cost changes on upgrade, from 3 to 2; the Mlml spend and the reduce
        // amount stay the same.
        EnergyCost.UpgradeBy(-1);
    }
    #endregion
}

/*
 * Defines a rare 3-energy attack that deals a share of the target's current HP as unblockable,
 * unpowered damage and then tops up its Mllxnl stacks. The hit is ceil(current HP × 25%), or 35%
 * after upgrade. The stack goal is the smallest n whose triangular sum covers the HP left after
 * the hit, less any stacks the target already has. The BleedCount variable repeats that math for
 * the card text. OnPlay computes every number before the hit, plays red effects, deals the damage,
 * and applies stacks only if the target survived and the amount is positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Audio;
using MegaCrit.Sts2.Core.Helpers;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Cards.DynamicVars;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct2Epoch))]
public class Mljdnz : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    // 基础伤害百分比 25%
    private const decimal BaseDamagePercent = 0.25m;

    // 升级后伤害百分比 35%
    private const decimal UpgradedDamagePercent = 0.35m;

    // 动态保存当前伤害百分比(非静态，便于升级时修改)
    private decimal _currentDamagePercent = BaseDamagePercent;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        // 基础最低伤害（卡面DamageVar显示的是玩家实际命中伤害）
        new DamageVar(0m, DamageProps.card),
        // 动态计算流血数量：属性显示为目标实际获得数量（伤害-目标力量）
        ModCardVars.Computed("BleedCount", 0m, (card, target) =>
        {
            // 目标为空时返回0
            if (target == null)
                return 0;
            
            // 默认使用基础百分比
            var damagePercent = BaseDamagePercent; // 0.25m
            
            // 如果卡牌是Mljdnz类型，使用动态百分比
            if (card is Mljdnz mljdnzCard && mljdnzCard._currentDamagePercent != BaseDamagePercent)
            {
                // Unupgraded copies, and any card that is not an Mljdnz, keep the 25% default.
                damagePercent = mljdnzCard._currentDamagePercent;
            }
            
            // 计算目标当前剩余HP
            var targetCurrentHp = (decimal)target.CurrentHp;
            // 计算玩家实际命中伤害
            var targetDamage = (int)Math.Ceiling(targetCurrentHp * damagePercent);
            // 计算目标血残余HP
            var remainingHp = targetCurrentHp - targetDamage;
            // 计算需要的流血数量（刚好在下一次命中致死）
            var requiredBleedAmount = GetBleedAmountForDamage((int)Math.Ceiling(remainingHp));
            // 获取目标已有流血数量
            var targetExistingBleed = target.GetPowerAmount<EVREVEL.Scripts.Powers.Mllxnl>();
            // 施加层数=需要的数量减去目标已有的数量
            var actualBleedAmount = Math.Max(0, requiredBleedAmount - targetExistingBleed);
            
            // Example at 25%: a 40 HP target takes 10, leaving 30. The goal is 8 stacks, since
            // 8·9/2 = 36 covers 30 and 7 gives only 28. With 3 existing stacks, this shows 5.
            return actualBleedAmount;
        })
    ];

    // 显示流血悬浮提示（让玩家看到具体数量）
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<EVREVEL.Scripts.Powers.Mllxnl>()
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl];

    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/mljdnz.png",
            framePath: GetFramePathByType());

    private string GetFramePathByType()
    {
        const CardType type = CardType.Attack;
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Mljdnz()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    // 出牌时播放攻击动画
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // The attack animation waits on the character's cast delay.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Attack", Owner.Character.CastAnimDelay);
    }

    // 复用流血力量数量计算（保持一致性）
    private static int GetBleedAmountForDamage(int remainingHp)
    {
        // This also covers very low HP: at 1 HP the hit is ceil(0.25) = 1, which leaves 0, so no
        // stacks are needed.
        if (remainingHp <= 0) return 0;
        // This gives the smallest n whose triangular sum 1+2+…+n reaches remainingHp. For
        // example, 10 gives 4, because 4·5/2 = 10.
        return (int)Math.Ceiling((Math.Sqrt(1 + 8 * remainingHp) - 1) / 2);
    }

    // 获取当前实际伤害百分比(支持升级后的修改版本)
    public decimal GetCurrentDamagePercent()
    {
        // Returns 0.25 until OnUpgrade switches it to 0.35. Both the preview and OnPlay read this
        // field rather than a dynamic variable.
        return _currentDamagePercent;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 计算实际伤害
        ArgumentNullException.ThrowIfNull(cardPlay.Target);
        // HP and existing stacks are read before the damage lands, so the stack amount comes from
        // the pre-hit state, matching the preview.
        var targetCurrentHp = (decimal)cardPlay.Target.CurrentHp;
        var damagePercent = GetCurrentDamagePercent();
        // Rounding up keeps the hit above zero while the target has HP: at 35%, 40 HP gives 14,
        // and 3 HP gives ceil(1.05) = 2.
        var targetDamage = (int)Math.Ceiling(targetCurrentHp * damagePercent);

        // 计算目标血残余HP（当前残余血量）
        var remainingHp = targetCurrentHp - targetDamage;
        // 计算需要的流血数量（刚好在下一次命中致死）
        var requiredBleedAmount = GetBleedAmountForDamage((int)Math.Ceiling(remainingHp));
        // 获取目标已有流血数量
        var targetExistingBleed = cardPlay.Target.GetPowerAmount<EVREVEL.Scripts.Powers.Mllxnl>();
        // 施加层数=需要的数量减去目标已有的数量
        var actualBleedAmount = Math.Max(0, requiredBleedAmount - targetExistingBleed);

        // 演出：苦无 VFX + 屏幕暗角效果
        var hitVfx = NShivThrowVfx.Create(
            Owner.Creature,
            cardPlay.Target!,
            new Color("#ff4444"));
        
        if (hitVfx != null)
        {
            // The shiv effect is scaled to three times its size before it is added to the combat
            // container.
            hitVfx.Scale = new Vector2(3f, 3f);
        }
        
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(hitVfx); // 要放进容器才能播放

        var blurVfx = NSmokyVignetteVfx.Create(new Color("#ff4444"), new Color("#ff4444"));
        if (blurVfx != null)
        {
            // The vignette goes on the global UI layer rather than into the combat effect
            // container.
            NRun.Instance?.GlobalUi.AddChildSafely(blurVfx);
        }

        // When no creature node is found, the impact and splash effects are skipped, but damage
        // and stacks still apply.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(cardPlay.Target);
        if (creatureNode != null)
        {
            var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("#ff4444"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
            vfx = null;
        }
        
        // 【核心伤害】按目标当前HP的百分比造成伤害
        await CreatureCmd.Damage(
            choiceContext,
            cardPlay.Target,
            targetDamage,
            ValueProp.Unblockable | ValueProp.Unpowered,
            this);
        
        // The splash runs after the awaited damage. Stacks follow only if the target is still
        // alive, so a lethal hit applies none.
        if (creatureNode != null)
        {
            var splash = NSplashVfx.Create(creatureNode.VfxSpawnPosition, new Color("#ff4444"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(splash);
            splash = null;
        }
        
        // 【Buff施加】施加计算出的流血数量
        if (cardPlay.Target.IsAlive && actualBleedAmount > 0)
        {
            // 施加流血
            await PowerCmd.Apply<EVREVEL.Scripts.Powers.Mllxnl>(
                choiceContext,
                cardPlay.Target,
                actualBleedAmount,
                Owner.Creature,
                this);
        }

    }

    /// <summary>
    /// Changes the percentage used by both OnPlay and the BleedCount preview, and lowers the energy
    /// cost from 3 to 2.
    /// </summary>
    protected override void OnUpgrade()
    {
        // 升级提高伤害百分比
        _currentDamagePercent = UpgradedDamagePercent;
        
        // 升级减费
        EnergyCost.UpgradeBy(-1);
    }
}

/*
 * Builds an attack card that hits every enemy once, then spends stacks of the Mlml power it holds
 * to add more hits, up to a cap that rises on upgrade. Each Mlxhtz stack lowers the Mlml cost per
 * hit. The computed HitCount variable repeats OnPlay's counting loop so the card text can show the
 * hit total before play. IsPlayable requires enough Mlml for the first hit. OnPlay spends the
 * Mlml, shows the visual effects, lands each hit, then gives every hittable enemy Weak and
 * Vulnerable equal to the hit count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.Settings;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mllzsj : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Mana here is Mlml stacks, not energy; each Mlxhtz stack lowers this cost by one, with zero
    /// as the floor.
    /// </summary>
    private const int BaseManaCost = 3;
    /// <summary>
    /// The caps on extra hits, not total hits. With the one base hit that makes 5 before upgrade
    /// and 7 after, matching MaxHitCount.
    /// </summary>
    private const int BaseMaxExtraHits = 4;
    private const int UpgradedMaxExtraHits = 6;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(8, ValueProp.Move),

        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            if (card == null) return BaseManaCost;
            
            var baseCost = BaseManaCost;
            var caster = card.Owner?.Creature;
            if (caster == null) return baseCost;
            
            var reduceStacks = caster.GetPowerAmount<Mlxhtz>();
            return reduceStacks > 0 ? Math.Max(0, baseCost - reduceStacks) : baseCost;
        }),

        new IntVar("MaxHitCount", 5),

        ModCardVars.Computed("HitCount", 1, card =>
        {
            if (card == null) return 1;
            var player = card.Owner;
            if (player == null) return 1;

            var maxExtraHits = card.IsUpgraded ? UpgradedMaxExtraHits : BaseMaxExtraHits;

            var caster = player.Creature;
            var amount = caster.GetPowerAmount<Mlml>();

            // 检查是否有合轴心法
            var reduceStacks = caster.GetPowerAmount<Mlxhtz>();
            var actualManaCost = reduceStacks > 0 ? Math.Max(0, BaseManaCost - reduceStacks) : BaseManaCost;

            // Without enough mana for the first hit the card still reports one hit, although
            // IsPlayable blocks it.
            if (amount < actualManaCost) return 1;

            var remaining = amount - actualManaCost;
            var extraHits = 0;
            // If Mlxhtz brings the cost to 0, remaining never drops, so only the cap ends the loop
            // and the card gets the maximum number of hits.
            while (remaining >= actualManaCost && extraHits < maxExtraHits)
            {
                extraHits++;
                remaining -= actualManaCost;
            }

            return 1 + extraHits; // 1 primary + extra
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx, MyKeywords.Mlfl];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<WeakPower>(),
        HoverTipFactory.FromPower<VulnerablePower>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mllzsj.png",
        FramePortraitPath: GetFramePathByType());

    private string GetFramePathByType()
    {
        // The local constant always selects the attack frame.
        const CardType type = CardType.Attack;
        return type switch
        {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                _ => "res://EVREVEL/ui/kakuang/cscard.png"
        };
    }

    public Mllzsj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    // 辅助方法：计算实际费用
    private int GetActualManaCost()
    {
        var caster = Owner.Creature;
        var reduceStacks = caster.GetPowerAmount<Mlxhtz>();
        return reduceStacks > 0 ? Math.Max(0, BaseManaCost - reduceStacks) : BaseManaCost;
    }

    /// <summary>
    /// The energy check comes from the base class. This override adds only the Mlml check, so the
    /// card cannot be played with less Mlml than the reduced cost.
    /// </summary>
    protected override bool IsPlayable
    {
        get
        {
            // 原有检查：cost + parentKeywords
            if (!base.IsPlayable) return false;

            // 只检查是否有足够法力值，最大次数由HitCount动态变量控制
            var caster = Owner.Creature;
            var amount = caster.GetPowerAmount<Mlml>();
            var actualCost = GetActualManaCost();
            return amount >= actualCost;
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (CombatState == null) return;

        var caster = Owner.Creature;
        var amount = caster.GetPowerAmount<Mlml>();
        var actualManaCost = GetActualManaCost();

        // Repeats the playability check because Mlml may have changed between enqueue and play. On
        // failure the card does nothing.
        if (amount < actualManaCost) return;

        // 消耗法力值
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            -actualManaCost,
            Owner.Creature,
            this
        );

        // HitCount=1 基础次数 + 法力值额外次数 (依合轴心法修正)
        var remaining = amount - actualManaCost;
        var maxExtraHits = IsUpgraded ? UpgradedMaxExtraHits : BaseMaxExtraHits;
        var extraHits = 0;
        var extraManaCost = 0;

        while (remaining >= actualManaCost && extraHits < maxExtraHits)
        {
            extraHits++;
            extraManaCost += actualManaCost;
            remaining -= actualManaCost;
        }

        // 批量消耗额外命中所需的法力值
        if (extraManaCost > 0)
        {
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                -extraManaCost,
                Owner.Creature,
                this
            );
        }

        var actualHitCount = 1 + extraHits;
        // Every hit uses the card's base damage value. Upgrading raises it from 8 to 11.
        var damage = (int)DynamicVars.Damage.BaseValue;

        // 战斗演出
        if (actualHitCount > 0)
        {
            var hitColor = new Color("44AAFF80");
            var fastMode = SaveManager.Instance.PrefsSave.FastMode == FastModeType.Fast;
            double timePerRing = fastMode ? 0.2 : 0.3;
            // Example: 5 hits at normal speed give 0.8 + 5 × 0.3 = 2.3 seconds. Hits past 8 do not
            // lengthen the effect.
            var totalDelay = 0.8 + Math.Min(8, actualHitCount) * timePerRing;

            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(
                NHorizontalLinesVfx.Create(hitColor, totalDelay));

            SfxCmd.Play("event:/sfx/characters/ironclad/ironclad_whirlwind");
            NRun.Instance?.GlobalUi.AddChildSafely(NSmokyVignetteVfx.Create(hitColor, hitColor));
        }

        // 多段攻击
        for (var i = 0; i < actualHitCount; i++)
        {
            await DamageCmd
                .Attack(damage)
                .FromCard(this)
                .TargetingAllOpponents(CombatState)
                .WithHitFx("vfx/vfx_giant_horizontal_slash")
                .Execute(choiceContext);
        }

        // Apply debuffs to all hittable enemies (post-hit)
        var hittables = CombatState.HittableEnemies.ToList();
        foreach (var creature in hittables)
        {
            if (creature == null) continue;
            // Weak and Vulnerable stacks equal the number of hits, for example 5 of each after a
            // 5-hit play.
            await PowerCmd.Apply<WeakPower>(
                choiceContext,
                creature,
                actualHitCount,
                Owner.Creature,
                this
            );
            await PowerCmd.Apply<VulnerablePower>(
                choiceContext,
                creature,
                actualHitCount,
                Owner.Creature,
                this
            );
        }

        await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
        // 基础伤害提升至 11
        DynamicVars.Damage.UpgradeValueBy(3); // 8 → 11

        // 最大次数从 5 提升至 7
        var maxHitCountVar = DynamicVars["MaxHitCount"];
        // 7 equals one base hit plus UpgradedMaxExtraHits.
        maxHitCountVar.BaseValue = 7;
    }
}

/*
 * Defines a rare two-energy attack card that also spends stacks of the Mlml power on its owner,
 * then strikes one enemy once, plus once more for each Mltx-keyword card in the draw pile. Those
 * Mltx cards are exhausted before the hits land. The cost and hit formulas exist twice: in the
 * computed card variables used for display, and in the private helper and OnPlay used for actual
 * play. A change to one copy must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;  // 需要这个用于 NShivThrowVfx
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using Godot;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Vector2 = System.Numerics.Vector2;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmlfd : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    private const int UpgradedDamage = 10;
    /// <summary>
    /// Seeds the DamageVar in CanonicalVars; OnUpgrade writes both this field and the variable's
    /// base value.
    /// </summary>
    private int _baseDamage = 7;  
    private const int BaseManaCost = 2;

    /// <summary>
    /// Builds a new array on each read; both computed vars fall back to their defaults when the
    /// card or its owner is missing.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(_baseDamage, DamageProps.card),
        ModCardVars.Computed("ManaCost", BaseManaCost,
            (card, target) =>
            {
                if (card is null) return BaseManaCost;
                int baseCost = BaseManaCost;
                var owner = card.Owner?.Creature;
                if (owner is null) return baseCost;
                int reduction = owner.GetPowerAmount<Mlxhtz>();
                // The cost is cut by the owner's Mlxhtz stacks and floored at zero: with 1 stack
                // it is 1, and with 3 stacks max(0, -1) gives 0.
                return reduction > 0 ? Math.Max(0, baseCost - reduction) : baseCost;
            }),
        ModCardVars.Computed("HitCount", 1m,
            (card, target) =>
            {
                if (card is null) return 1m;
                if (card.Owner is null) return 1m;
                CardPile pile = PileType.Draw.GetPile(card.Owner);
                // Only cards whose canonical keywords include Mltx are counted, and a null keyword
                // list counts as no match. For example, three such cards in the draw pile give 1 +
                // 3 = 4 hits.
                var mltxCount = pile.Cards.Count(c => c.CanonicalKeywords?.Contains(MyKeywords.Mltx) == true);
                return 1 + mltxCount;
            })
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords
    {
        get
        {
            return new CardKeyword[]
            {
                MyKeywords.Mltx
            };
        }
    }

    public override CardAssetProfile AssetProfile
    {
        get
        {
            return new CardAssetProfile(
                "res://EVREVEL/ui/cards/mlmlfd.png",
                null,
                this.GetFramePathByType(),
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null
            );
        }
    }

    private string GetFramePathByType()
    {
        // The type is fixed here, so this always yields the attack frame path.
        var cardType = CardType.Attack;
        return cardType switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => null
        };
    }
    
    public Mlmlfd() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Uses the same formula as the ManaCost computed var, but reads Owner.Creature directly, so it
    /// expects an owner with a creature.
    /// </summary>
    private int GetActualManaCost()
    {
        int baseCost = BaseManaCost;
        int reduction = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return reduction > 0 ? Math.Max(0, baseCost - reduction) : baseCost;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            int actualCost = GetActualManaCost();
            // Beyond the base checks, the card can be played only while the owner's Mlml stacks
            // cover the reduced cost. For example, 2 stacks with 1 Mlxhtz stack cover a cost of 1.
            return currentMana >= actualCost;
        }
    }

    // ==================== 获取实际伤害值 ====================
    private int GetBaseDamage()
    {
        // Reads the damage variable's base value, which OnUpgrade updates, truncated to int.
        return (int)DynamicVars.Damage.BaseValue;
    }

    // ==================== 核心逻辑 ====================
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        
        int actualManaCost = GetActualManaCost();
        var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        // Repeats the playability check at resolution time; if the Mlml stacks no longer cover the
        // cost, the play ends with nothing spent and no damage dealt.
        if (currentMana < actualManaCost) return;
        
        // Spending is done by applying a negative amount of the Mlml power to the owner.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            -actualManaCost,
            Owner.Creature,
            this
        );

        var pile = PileType.Draw.GetPile(Owner);
        var mltxCards = pile.Cards.Where(c => c.CanonicalKeywords?.Contains(MyKeywords.Mltx) == true).ToList();
        int mltxCount = mltxCards.Count;
        // The hit count is fixed from the draw pile before the loop below exhausts those cards, so
        // exhausting them does not lower the number of hits.
        int hitCount = 1 + mltxCount;
        int baseDamage = GetBaseDamage();
        
        Creature target = cardPlay.Target;

        // 先耗绝所有 MLTX
        foreach (var card in mltxCards)
        {
            // Iterates the snapshot taken by ToList rather than pile.Cards itself.
            await CardCmd.Exhaust(choiceContext, card);
        }
        
        // 生成飞刀特效
        var vfx = NShivThrowVfx.Create(Owner.Creature, target, new Godot.Color("4444ff"));
        if (vfx != null)
        {
            // Enlarges the throw effect to one and a half times its default size.
            vfx.Scale = new Godot.Vector2(1.5f, 1.5f);
        }
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        
        // The cast animation is awaited with the character's cast delay before any damage is
        // dealt.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        
        // 打击循环
        for (int i = 0; i < hitCount; i++)
        {
            // Each hit is a separate attack of the same base damage against the one chosen target,
            // so 4 hits at 7 deal 7 four times.
            await DamageCmd
                .Attack(baseDamage)
                .FromCard(this)
                .Targeting(target)
                .WithHitFx("vfx/vfx_starry_impact", "4444ff")
                .Execute(choiceContext);
        }
    }
    
    // ==================== 升级逻辑 ====================
    protected override void OnUpgrade()
    {
        // Raises damage from 7 to 10; the field and the live damage variable are both set so that
        // later reads of either agree.
        _baseDamage = UpgradedDamage;
        DynamicVars.Damage.BaseValue = _baseDamage;
    }
}

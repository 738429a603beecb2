/*
 * Defines a basic attack card that spends stacks of the Mlml power as a resource and strikes
 * random enemies several times. The card can be played only when the owner has enough Mlml to pay
 * a cost of 3, lowered by the owner's Mlxhtz amount but never below zero. OnPlay pays that cost
 * once, then keeps paying it for each extra hit while enough stacks remain, up to 4 extra hits or
 * 6 when upgraded. The computed HitCount var repeats the same arithmetic, so the count shown on
 * the card matches what a play would do.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Localization;
using Godot;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Registers the card in EvrevelCardPool and links Mllzsj to it as its Archaic Tooth transcendence.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RegisterArchaicToothTranscendence(typeof(Mllzsj))]
public class Mllz : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.RandomEnemy;
    
    private const bool shouldShowInCardLibrary = true;
    private const int BaseManaCost = 3;
    private const int BaseMaxExtraHits = 4;
    private const int UpgradedMaxExtraHits = 6;

    /// <summary>
    /// The computed vars read the owner's current powers each time they are evaluated, and fall
    /// back to their base values when there is no card or owner.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(8m, DamageProps.card),

        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, target) =>
            {
                if (card == null)
                    return BaseManaCost;
                var creature = card.Owner?.Creature;
                if (creature == null)
                    return BaseManaCost;
                // Example: 1 Mlxhtz gives a cost of 2, and 5 Mlxhtz gives 0 because of Math.Max.
                var reduction = creature.GetPowerAmount<Mlxhtz>();
                return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
            }),

        new IntVar("MaxHitCount", 5),

        ModCardVars.Computed(
            "HitCount",
            1,
            card =>
            {
                if (card == null)
                    return 1;
                var player = card.Owner;
                if (player == null)
                    return 1;
                int maxHits = card.IsUpgraded ? UpgradedMaxExtraHits : BaseMaxExtraHits;
                int mana = player.Creature.GetPowerAmount<Mlml>();
                int reduction = player.Creature.GetPowerAmount<Mlxhtz>();
                int manaCostThreshold = reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
                if (mana < manaCostThreshold) 
                    return 1;
                // Trace: with 10 Mlml, a cost of 3 and no upgrade, 7 stacks remain after the first
                // hit, which pays for two extra hits and leaves 1, so HitCount is 3.
                int remaining = mana - manaCostThreshold;
                int extraHits = 0;
                while (remaining >= manaCostThreshold && extraHits < maxHits)
                {
                    extraHits++;
                    remaining -= manaCostThreshold;
                }
                return 1 + extraHits;
            })
    };
    

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx,MyKeywords.Mlfl];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mllz.png",
        FramePath: GetFramePathByType());
    
    private string GetFramePathByType()
    {
        // type is the constant Attack, so this always resolves to the attack frame.
        return type switch  
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }

    public Mllz() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }
    /// <summary>
    /// Uses the same formula as the ManaCost var, so the shown cost, the playability check and the
    /// amount paid all agree.
    /// </summary>
    private int GetActualManaCost()
    {
        int reduction = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) 
                return false;
            int mana = Owner.Creature.GetPowerAmount<Mlml>();
            return mana >= GetActualManaCost();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        int manaCost = GetActualManaCost();
        // If the stacks fall short, the card does nothing: it spends no stacks and attacks no one.
        if (currentMana < manaCost) return;

        // The cost is spent by applying a negative amount of the Mlml power.
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -manaCost, Owner.Creature, this);

        int maxHits = IsUpgraded ? UpgradedMaxExtraHits : BaseMaxExtraHits;
        int remaining = currentMana - manaCost;
        int extraHits = 0;
        int extraManaCost = 0;

        // When the cost is 0, remaining never drops, so the loop runs until it reaches the
        // extra-hit cap.
        while (remaining >= manaCost && extraHits < maxHits)
        {
            extraHits++;
            extraManaCost += manaCost;
            remaining -= manaCost;
        }
        if (extraManaCost > 0)
        {
            // The cost of all extra hits is removed in a single application rather than one per
            // hit.
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -extraManaCost, Owner.Creature, this);
        }

        int hitCount = 1 + extraHits;
        // This uses the var's base value, so the +3 upgrade applies here.
        int damage = (int)DynamicVars.Damage.BaseValue;

        var rng = Owner.RunState.Rng.CombatTargets;
        if (CombatState == null) return;

        for (int i = 0; i < hitCount; i++)
        {
            // The enemy list is read again before every hit, so earlier hits are taken into
            // account, and the loop stops once no hittable enemy is left.
            var enemies = CombatState.HittableEnemies.ToList();
            if (enemies.Count == 0) break;

            var target = rng.NextItem(enemies);
            if (target == null) continue;

            // The projectile effect is tinted and scaled by 1.5. It is only added when a combat
            // room exists, and the damage goes ahead either way.
            var starShiv = NShivThrowVfx.Create(Owner.Creature, target, new Godot.Color("88aaff"));
            if (starShiv != null)
            {
                starShiv.Scale = new Godot.Vector2(1.5f, 1.5f);
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(starShiv);
            }

            await DamageCmd.Attack(damage)
                .FromCard(this)
                .Targeting(target)
                .WithHitFx("vfx/vfx_starry_impact", "4444ff")
                .Execute(choiceContext);
        }

        // The attack animation plays once, after all the hits.
        await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
        // Upgrading raises damage from 8 to 11. The larger extra-hit cap comes from checking
        // IsUpgraded, not from this method.
        base.DynamicVars.Damage.UpgradeValueBy(3m);
        base.DynamicVars["MaxHitCount"].BaseValue = 7;
    }
}

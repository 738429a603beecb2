/*
 * Defines an uncommon one-energy attack that also spends the owner's Mlml power as mana, with the
 * mana price lowered by the owner's Mlxhtz power. IsPlayable and OnPlay both price the play
 * through GetActualManaCost, and OnPlay deducts the mana by applying a negative Mlml amount before
 * dealing damage. Against an unblocked target the hit is multiplied by 1.5. Against a blocked
 * target the block is removed first, the hit lands at base value, and the same block is given back
 * if the target survives. The dynamic variables mirror these numbers for the card text.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Data;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Godot.Nodes;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Models;
using STS2RitsuLib.Assets;
using EVREVEL.Scripts.Relics;
using Godot;



namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsj : ModCardTemplate
{
	private const int energyCost = 1;

	private const CardType type = CardType.Attack;

	private const CardRarity rarity = CardRarity.Uncommon;

	private const TargetType targetType = TargetType.AnyEnemy;

	private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Damage before the 1.5 multiplier. OnPlay picks between these two constants by IsUpgraded,
    /// while OnUpgrade moves the CalculationBase variable from 12 to 16 for the displayed text.
    /// </summary>
    private const int BaseDamage = 12;
    private const int UpgradedDamage = 16;
    /// <summary>
    /// Mana price before the Mlxhtz reduction.
    /// </summary>
    private const int BaseManaCost = 2;

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DynamicVar("EVREVEL-MLSJ-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLSJ-EXTRA", "static_hover_tips"),
        new CalculationBaseVar(BaseDamage),
        new ExtraDamageVar(1m),
        new CalculatedDamageVar(ValueProp.Unblockable | ValueProp.Move).WithMultiplier(
            (card, target) =>
            {
                // The multiplier is half the base damage when the target has no block, e.g. 6 for
                // a base of 12, matching the extra half that OnPlay adds. Any block, or no chosen
                // target, makes it 0.
                if (target == null) return 0m;
                var baseDamage = (int)card.DynamicVars.CalculationBase.BaseValue;
                return target.Block <= 0 ? baseDamage * 0.5m : 0m;
            }),
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, _) =>
            {
                // Card-text version of GetActualManaCost. It falls back to the base price of 2
                // whenever the card, owner or creature is missing.
                if (card == null) return BaseManaCost;
                var manaCost = BaseManaCost;
                var owner = card.Owner;
                var creature = owner?.Creature;
                if (creature == null) return manaCost;
                var reduceAmount = creature.GetPowerAmount<Mlxhtz>();
                // The reduction is clamped at zero: with 3 Mlxhtz the price is max(0, 2 - 3) = 0
                // rather than -1.
                return reduceAmount > 0 ? Math.Max(0, manaCost - reduceAmount) : manaCost;
            })
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new CardKeyword[]
    {
        MyKeywords.Mltx
    };

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlsj.png",
        null,
        GetFramePathByType(),
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null
    );

    private string GetFramePathByType()
    {
        var type = CardType.Attack; 
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }
    public Mlsj()
		: base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
	{
	}


    /// <summary>
    /// Used by IsPlayable and OnPlay. It assumes an owner creature exists, unlike the null-guarded
    /// ManaCost variable.
    /// </summary>
    private int GetActualManaCost()
    {
        var creature = Owner.Creature;
        var reduceAmount = creature.GetPowerAmount<Mlxhtz>();
        return reduceAmount > 0 ? Math.Max(0, BaseManaCost - reduceAmount) : BaseManaCost;
    }
    protected override bool IsPlayable
    {
        get
        {
            // Playable only when the base conditions hold and the current Mlml amount covers the
            // reduced price, e.g. 1 Mlml against a price of 2 blocks the play.
            if (!base.IsPlayable) return false;
            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            var actualCost = GetActualManaCost(); 
            return currentMana >= actualCost; 
        }
    }


    private void PlayShivVfx(Creature target)
    {
        var vfx = NShivThrowVfx.Create(Owner.Creature, target, new Color("88aaff"));
        if(vfx != null) vfx.Scale = new Vector2(0.75f, 0.75f);
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
    }
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The attack needs a chosen enemy. Mana is checked again at resolution, and if it falls
        // short the play ends here with no payment, damage or effects.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        var actualCost = GetActualManaCost();
        var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        if (currentMana < actualCost) return;
        // Paying mana is a negative Mlml application on the owner, sourced from this card.
        await PowerCmd.Apply<Mlml>(
            choiceContext, 
            Owner.Creature, 
            -actualCost,     
            Owner.Creature, 
            this, 
            false
        );
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        var target = cardPlay.Target;
        // Block is sampled before any damage, so the branch taken and the amount restored later
        // both use the pre-hit value.
        var hadBlock = target.Block > 0;
        var blockAmount = target.Block;
        PlayShivVfx(target);
        // Only an unblocked target gets the extra gaseous effect at the caster's spawn position.
        if (!hadBlock)
        {
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
            if (creatureNode != null)
            {
                var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("88aaff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
            }
        }
        var baseDamage = IsUpgraded ? UpgradedDamage : BaseDamage;
        // The cast to int truncates: 12 becomes 18 and 16 becomes 24. With block, the hit stays at
        // 12 or 16.
        var finalDamage = hadBlock 
            ? baseDamage 
            : (int)(baseDamage * 1.5m);
        if (hadBlock && blockAmount > 0)
        {
            // Stripping the block first lets the hit go to health in full, in line with the
            // Unblockable flag in the preview.
            await CreatureCmd.LoseBlock(target, blockAmount);
        }
        await DamageCmd.Attack(finalDamage)
            .FromCard(this)
            .Targeting(target)
            .WithHitFx("vfx/vfx_starry_impact", "88aaff")
            .Execute(choiceContext);
        // Only if the target survives is the exact removed amount restored, as Unpowered block.
        if (hadBlock && target.IsAlive)
        {
            await CreatureCmd.GainBlock(target, blockAmount, ValueProp.Unpowered, cardPlay);
        }
        
    }

    /// <summary>
    /// Raises the displayed base from 12 to 16, the same step as between BaseDamage and
    /// UpgradedDamage.
    /// </summary>
    protected override void OnUpgrade()
    {
        base.DynamicVars.CalculationBase.UpgradeValueBy(4m);
    }



}

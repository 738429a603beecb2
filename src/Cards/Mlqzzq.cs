/*
 * An attack card that deals damage equal to the owner's Mlyq stacks times 3, or times 4 when
 * upgraded. The damage doubles if the owner has Mlmllbnl. If the hit kills a target whose death
 * counts as fatal, the owner gains max HP equal to 10% of that target's max HP, rounded down. That
 * gain also doubles with Mlmllbnl. The DamagePreview and HpGain variables do the same math as
 * OnPlay, so the card text matches the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Models.Powers;
using static EVREVEL.Scripts.Keywords.MyKeywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Rooms;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;


namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlqzzq() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
     
    private const int BaseMultiplier = 3;
    private const int UpgradedMultiplier = 4;
    private const float HpGainPercent = 0.1f; 

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLQZZQ-MANA-REWARD", 0)
            .WithSharedTooltip("EVREVEL-MLQZZQ-EXTRA", "static_hover_tips"),
        
        ModCardVars.Computed("DamagePreview", 0, (card, target) =>
        {
            if (card == null) return 0;
            var owner = card.Owner?.Creature;
            if (owner == null) return 0;
            int mlyqAmount = owner.GetPowerAmount<Mlyq>();
            int mult = card.IsUpgraded ? UpgradedMultiplier : BaseMultiplier;
            // For example, 5 Mlyq on an upgraded card gives 5 * 4 = 20, and Mlmllbnl raises that
            // to 40.
            int total = mlyqAmount * mult;
            if (owner.HasPower<Mlmllbnl>())
            {
                total *= 2;
            }
            return total;
        }),
        ModCardVars.Computed("HpGain", 0, (card, target) =>
        {
            if (card == null) return 0;
            var owner = card.Owner?.Creature;
            if (owner == null) return 0;
            // There is no enemy to measure before one is targeted, so the preview shows 0.
            if (target == null) return 0;
            // The cast truncates the value: a target with 45 max HP gives 4.5, which becomes 4, or
            // 8 with Mlmllbnl.
            int gain = (int)(target.MaxHp * HpGainPercent);
            if (owner.HasPower<Mlmllbnl>())
            {
                gain *= 2;
            }
            return gain;
        })
        
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords => [Yqtx];
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.Static(StaticHoverTip.NextTurnEnergy),
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];
    
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlzq.png",
        null,
        GetFramePathByType()
    );
    
    private string GetFramePathByType()
    {
        return (type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Status => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Curse => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        });
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets any enemy, so a play without a target throws instead of going on.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
        var target = cardPlay.Target;
        int mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        bool hasMlmllbnl = Owner.Creature.HasPower<Mlmllbnl>();
        int multiplier = IsUpgraded ? UpgradedMultiplier : BaseMultiplier;
        int totalDamage = mlyqAmount * multiplier;
        if (hasMlmllbnl)
        {
            totalDamage *= 2;
        }  
        // This uses the target's max HP read before the damage.
        int hpGainAmount = (int)(target.MaxHp * HpGainPercent);
        if (hasMlmllbnl)
        {
            hpGainAmount *= 2;
        }

        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        var shivVfx = NShivThrowVfx.Create(Owner.Creature, target, Godot.Color.FromHtml("ff69b4"));
        // The throw effect is optional, and it is shown only when it was created and a combat room
        // exists.
        if (shivVfx != null)
        {
            shivVfx.Scale = new Godot.Vector2(1.5f, 1.5f);
            if (NCombatRoom.Instance is {} combatRoom)
            {
                combatRoom.CombatVfxContainer.AddChildSafely(shivVfx);
            }
        }

        // This is checked before the damage, because every power must agree the death is fatal,
        // and a target with no powers counts as fatal.
        bool creatureWillDie = target.Powers.All(p => p.ShouldOwnerDeathTriggerFatal());
        
        await CreatureCmd.Damage(choiceContext, target, totalDamage, DamageProps.card, null, this);
        
        // Max HP is gained only if the hit killed the target, its death was fatal and the gain is
        // above zero. Targets under 10 max HP give 0.
        if (creatureWillDie && target.IsDead && hpGainAmount > 0)
        {
            var manaHealVfx = NSmokyVignetteVfx.Create(
                Godot.Color.FromHtml("ff69b4"), 
                Godot.Color.FromHtml("ff69b4")
            );
            if (manaHealVfx != null && NRun.Instance is {} run)
            {
                run.GlobalUi.AddChildSafely(manaHealVfx); 
            }
            await CreatureCmd.GainMaxHp(Owner.Creature, hpGainAmount);
        }
    }
    
    protected override void OnUpgrade()
    {
        // Lowers the energy cost from 2 to 1, while IsUpgraded raises the multiplier from 3 to 4.
        EnergyCost.UpgradeBy(-1);
    }
}

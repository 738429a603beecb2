/*
 * This relic holds a saved attack bonus that other code raises through AddAttackBonus, and adds it
 * to the damage of powered attacks from the owner's Attack cards. Each call updates the
 * ExtraDamage dynamic var, the relic counter and the Active status.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlsgsj : ModRelicTemplate
{
    [SavedProperty]
    public int EVREVEL_AttackBonus { get; set; }

    public override RelicRarity Rarity => RelicRarity.Ancient;
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlsgsj.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlsgsj.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlsgsj.png");

    public override bool ShowCounter => true;
    public override int DisplayAmount => EVREVEL_AttackBonus;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("ExtraDamage", 0m)
    ];

    public void AddAttackBonus(int amount)
    {
        // The amount is added as given, and nothing here clamps the total.
        EVREVEL_AttackBonus += amount;
        // The saved total is copied into ExtraDamage so that anything reading that var shows the
        // current bonus.
        DynamicVars["ExtraDamage"].BaseValue = EVREVEL_AttackBonus;
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        // The status becomes Active once the bonus is above 0, for example after
        // AddAttackBonus(2).
        Status = EVREVEL_AttackBonus > 0 ? RelicStatus.Active : RelicStatus.Normal;
        InvokeDisplayAmountChanged();
    }

    public Mlsgsj()
    {
        EVREVEL_AttackBonus = 0;
    }
    
    public override decimal ModifyDamageAdditive(
        Creature? target,
        decimal amount,
        ValueProp props,
        Creature? dealer,
        CardModel? cardSource)
    {
        // Returning 0 adds nothing, so non-card damage and non-Attack cards are left unchanged.
        if (cardSource == null || cardSource.Type != CardType.Attack)
            return 0m;

        if (!props.IsPoweredAttack())
            return 0m;
        
        // Damage is skipped only when both the dealer is not the owner's creature and the card
        // belongs to someone else. For example, with a bonus of 4, a powered hit from the owner's
        // Attack card gains 4.
        if (dealer != Owner.Creature && cardSource.Owner != Owner)
            return 0m;
    
        return EVREVEL_AttackBonus;
    }
}

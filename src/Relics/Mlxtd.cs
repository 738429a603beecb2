/*
 * Adds flat bonus damage to powered attacks from cards carrying the Mlfl keyword, when the owner
 * deals the damage or owns the card. The relic is common and is gated behind the Act 1 epoch. The
 * bonus comes from the Damage dynamic var.
 */
using System.Linq;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mlxtd : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Common;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        new[]
        {
            new DamageVar(6, ValueProp.Move),
        };

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlxtd.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlxtd.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlxtd.png"
    );

    /// <summary>
    /// The return value is the extra amount added to the damage. Every rejected case returns zero,
    /// which leaves the damage unchanged.
    /// </summary>
    public override decimal ModifyDamageAdditive(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        // The comparison with true also rejects a null card source or null keywords. Damage that
        // does not come from a card never gets the bonus.
        if (cardSource?.CanonicalKeywords?.Contains(MyKeywords.Mlfl) != true)
            return decimal.Zero;

        if (!props.IsPoweredAttack())
            return decimal.Zero;


        // The check passes if either the dealer is the owner's creature or the card belongs to the
        // owner. It rejects only when both differ.
        if (dealer != Owner.Creature && cardSource?.Owner != Owner)
            return decimal.Zero;

        // This is the 6 from CanonicalVars, so an Mlfl attack that passes every check deals 6
        // more.
        return DynamicVars.Damage.BaseValue;
    }
}

/*
 * Common relic in the Evrevel pool that defines only its rarity and icons; it overrides no hooks
 * here, so it adds no effect of its own beyond what ModRelicTemplate provides.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlzssj : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Common;


    /// <summary>
    /// All three icon slots use the same image file.
    /// </summary>
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlzssj.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlzssj.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlzssj.png"
    );
}

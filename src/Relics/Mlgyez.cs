using System.Collections.Generic;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

/// <summary>
/// Uncommon relic with no vars and no hooks. It appears only after EVREVELCardEpoch is unlocked.
/// </summary>
[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlgyez : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
    ];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlgyez.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlgyez.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlgyez.png");
}

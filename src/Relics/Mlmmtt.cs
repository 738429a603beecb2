/*
 * Before each combat starts, this relic flashes and tries to give the owner an Mlppsl potion. The
 * potion's hover tip is shown next to the relic.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Runs;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Potions;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlmmtt : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
    ];
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPotion<Mlppsl>()
    ];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlmmtt.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlmmtt.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlmmtt.png");

    /// <summary>
    /// The flash happens whether or not the potion is obtained, because the outcome of TryToProcure
    /// is not checked.
    /// </summary>
    public override async Task BeforeCombatStartLate()
    {
        Flash();
        await PotionCmd.TryToProcure<Mlppsl>(Owner);
    }
}

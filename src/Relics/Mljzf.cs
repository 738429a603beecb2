/*
 * On entering any combat room, this relic applies 5 Mlgcjz to the owner, and other room types are
 * skipped. The room hook passes no choice context, so one is created here for the power command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mljzf : ModRelicTemplate
{
    /// <summary>
    /// This amount is a constant rather than a dynamic var, so it does not appear in CanonicalVars.
    /// </summary>
    private const int MlgcjzIncrease = 5;

    public override RelicRarity Rarity => RelicRarity.Common;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
    ];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mljzf.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mljzf.png",
        BigIconPath: "res://EVREVEL/ui/relics/mljzf.png");

    // ===== 核心钩子 =====

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        if (room is not CombatRoom) return;
        
        Flash();
        
        var choiceContext = new ThrowingPlayerChoiceContext();
        
        await PowerCmd.Apply<Mlgcjz>(
            choiceContext,
            Owner.Creature,
            MlgcjzIncrease,
            Owner.Creature,
            null
        );
    }
}

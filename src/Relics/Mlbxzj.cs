/*
 * Whenever the owner plays a card of type Mlcsyq2, this relic flashes and applies a negative
 * amount of Mlyq to the owner. Other players' cards and other card types do nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Grid;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Events.Behavior;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlbxzj : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;

    /// <summary>
    /// There are no dynamic vars, so the amount used is the literal in AfterCardPlayed.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlbxzj.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlbxzj.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlbxzj.png");

    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner) return;
        
        // This is a type pattern, so subclasses of Mlcsyq2 also match.
        if (cardPlay.Card is Mlcsyq2)
        {
            Flash();
            
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                -1,       // 扣除 1 层
                Owner.Creature,
                null
            );
        }
    }
}

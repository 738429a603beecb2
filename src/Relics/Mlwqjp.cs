/*
 * Once per combat, at the owner's first turn start, this relic puts an upgraded Mlwqdj card into
 * the owner's hand. The card is given Retain and made free for that combat. AfterRoomEntered arms
 * a saved counter on combat rooms, and AfterPlayerTurnStart spends it, so later turns in the same
 * combat add nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Cards;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mlwqjp : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Uncommon;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [ ];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlwqjp.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlwqjp.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlwqjp.png");
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromCard<Mlwqdj>()
    ];

    /// <summary>
    /// A value of 1 means the card is still owed this combat, and 0 means it has been given or the
    /// counter is not armed. Because the field is saved, this value is kept with the run.
    /// </summary>
    [SavedProperty]
    private int EVREVEL_triggerCounter = 0;

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        if (room is CombatRoom)
        {
            // The counter is set to 1 rather than incremented, so entering a combat always arms
            // exactly one grant.
            EVREVEL_triggerCounter = 1;
        }
        await Task.CompletedTask;
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner || EVREVEL_triggerCounter < 1) return;
        
        // The counter is decremented before the awaited add, so a later turn-start call in the
        // same combat finds it at 0.
        EVREVEL_triggerCounter--;
        Flash();
        
        var card = new Mlwqdj();
        CardCmd.Upgrade(card, CardPreviewStyle.HorizontalLayout);
        // Retain is added to this instance only, so the card can stay in hand across turns without
        // changing other copies of Mlwqdj.
        card.AddKeyword(CardKeyword.Retain);
        card.SetToFreeThisCombat();

        // The card goes straight to the hand rather than the draw pile, and the add result is
        // passed to PreviewCardPileAdd.
        var addResult = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, Owner);
        CardCmd.PreviewCardPileAdd(addResult);
    }
}

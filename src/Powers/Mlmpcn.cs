using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Cards;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Buff counter gained once per play of Mlmp: at each of the owner's turn starts it adds one Mlmpfs
/// to the owner's hand per stack.
/// </summary>
[RegisterPower]
public class Mlmpcn : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile("res://EVREVEL/ui/powers/mlmpcn.png", "res://EVREVEL/ui/powers/mlmpcn.png");

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Turn-start fires for every player, so only the owner's own turn adds cards.
        if (player != Owner.Player)
            return;

        // One fresh Mlmpfs per stack: 2 stacks add 2 cards.
        for (var i = 0; i < Amount; i++)
        {
            var card = CombatState.CreateCard<Mlmpfs>(player);
            await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Hand, player);
        }
    }
}

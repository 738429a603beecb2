/*
 * Rare relic, gated behind the Act 3 epoch, with two effects. It blocks the owner from playing
 * their own cards that carry the Mltx or Mlfl keyword. At each owner turn start, every hittable
 * enemy receives Mlmd equal to the owner's current Mlyq amount. Cards owned by other players are
 * never blocked.
 */
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct3Epoch))]
public class Mlxxhy : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Rare;


    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlxxhy.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlxxhy.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlxxhy.png"
    );


    /// <summary>
    /// Returning false vetoes the play. The decision ignores autoPlayType, so it does not depend on
    /// how the play was started.
    /// </summary>
    public override bool ShouldPlay(CardModel card, AutoPlayType autoPlayType)
    {
        if (card.Owner != Owner)
        {
            return true;
        }

        // A null keyword list counts as not having either keyword, so such cards stay playable.
        bool isMltxCard = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mltx);
        bool isMlflCard = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlfl);

        if (isMltxCard || isMlflCard)
        {
            return false;
        }

        return true;
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        if (player != Owner)
            return;

        // Mlyq is only read, never consumed. For example, with 3 Mlyq, each enemy gets 3 Mlmd
        // every turn.
        int mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();

        if (mlyqAmount > 0)
        {
            if (Owner.Creature.CombatState == null)
                return;

            // The enemy list is copied up front, so the loop does not walk a live collection while
            // powers are being applied.
            var enemies = Owner.Creature.CombatState.HittableEnemies.ToList();

            foreach (var enemy in enemies)
            {
                await PowerCmd.Apply<Mlmd>(choiceContext, enemy, mlyqAmount, Owner.Creature, null!);
            }
        }
    }
}

/*
 * Whenever the owner plays a card of type Mljy or Mlcs05ys, this relic heals the owner 3 and then
 * applies 3 Mlml.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlmlmp : ModRelicTemplate
{
    /// <summary>
    /// Both amounts are constants used directly in AfterCardPlayed, and CanonicalVars is empty, so
    /// no dynamic var exposes them.
    /// </summary>
    private const int HealAmount = 3;
    private const int ManaIncrease = 3;
    
    public override RelicRarity Rarity => RelicRarity.Uncommon;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        
    ];
    
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlmlmp.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlmlmp.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlmlmp.png");
    
    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner) return;

        // Either type matches, including subclasses, and any other card is ignored.
        if (cardPlay.Card is Mljy or Mlcs05ys)
        {
            Flash();
            
            await CreatureCmd.Heal(Owner.Creature, HealAmount, true);
            
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                ManaIncrease,
                Owner.Creature,
                null
            );
        }
    }
}

/*
 * At the start of each of its owner's turns, this relic applies the Mlml and Mlxhtz powers to the
 * owner, taking the amounts from its dynamic vars. It then grants block equal to the owner's
 * resulting Mlml amount. That amount is read after both powers are applied, so it includes the
 * Mlml just added plus any left from earlier turns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mfsnfzsj : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Event;

    /// <summary>
    /// AfterPlayerTurnStart reads these vars by power type name, so changing 3 or 1 here changes
    /// the amount applied each turn.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new PowerVar<Mlml>(3),
        new PowerVar<Mlxhtz>(1)
    ];
    
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mfsnfzsj.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mfsnfzsj.png",
        BigIconPath: "res://EVREVEL/ui/relics/mfsnfzsj.png");

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // Turn-start hooks fire for every player, and this check stops other players' turns from
        // triggering the relic.
        if (player != Owner) return;

        Flash();

        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            DynamicVars[nameof(Mlml)].BaseValue,
            Owner.Creature,
            null
        );

        await PowerCmd.Apply<Mlxhtz>(
            choiceContext,
            Owner.Creature,
            DynamicVars[nameof(Mlxhtz)].BaseValue,
            Owner.Creature,
            null
        );
        
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
    
        // Example: the owner has 2 Mlml, and applying 3 brings it to 5, so 5 block is gained. If
        // the total is 0 or lower, no block is granted.
        if (currentMana > 0)
        {
            var blockVar = new BlockVar(currentMana, MegaCrit.Sts2.Core.ValueProps.ValueProp.Unpowered);
            
            await CreatureCmd.GainBlock(
                Owner.Creature,
                blockVar,
                cardPlay: null,
                fast: false
            );
        }
        
    }
}

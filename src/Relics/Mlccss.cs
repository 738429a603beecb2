/*
 * This relic counts exhausted cards that carry keyword Mlcf, up to 50. While the count is below
 * 50, it lowers the owner's max energy by one. Every such exhaust also heals 3, grants 3 block and
 * applies 3 Mlml to the owner, even after the count reaches the cap. The count is a saved
 * property, so it is kept with the run, and it is shown as the relic counter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELAct3Epoch))]
public class Mlccss : ModRelicTemplate
{
    /// <summary>
    /// After 50 qualifying exhausts the counter stops and the energy penalty in ModifyMaxEnergy
    /// ends.
    /// </summary>
    private const int MaxStacks = 50;

    [SavedProperty]
    public int EVREVEL_Stacks { get; set; } = 0;

    public override RelicRarity Rarity => RelicRarity.Rare;

    public override bool ShowCounter => true;
    public override int DisplayAmount => EVREVEL_Stacks;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new HealVar(3),
        new BlockVar(3, MegaCrit.Sts2.Core.ValueProps.ValueProp.Move),
        new PowerVar<Mlml>(3),
        new EnergyVar(-1)
    ];

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlccss.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlccss.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlccss.png");
    
    /// <summary>
    /// For other players the incoming amount is returned unchanged. For the owner below the cap,
    /// EnergyVar (-1) is added, so a max energy of 3 becomes 2.
    /// </summary>
    public override decimal ModifyMaxEnergy(Player player, decimal amount)
    {
        if (player != Owner) return amount;
        if (EVREVEL_Stacks >= MaxStacks) return amount;
        return amount + DynamicVars.Energy.IntValue;
    }

    public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool _)
    {
        if (card.Owner != Owner) return;
        // A null keyword list counts as no match.
        if (card.CanonicalKeywords == null || !card.CanonicalKeywords.Contains(MyKeywords.Mlcf)) return;

        // Once the cap is reached, the counter and display stop changing, but the heal, block and
        // Mlml below still run.
        if (EVREVEL_Stacks < MaxStacks)
        {
            EVREVEL_Stacks++;
            InvokeDisplayAmountChanged();
        }

        Flash();

        await CreatureCmd.Heal(Owner.Creature, DynamicVars.Heal.BaseValue, true);
        await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, null, false);

        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            DynamicVars[nameof(Mlml)].BaseValue,
            Owner.Creature,
            null
        );
    }
}

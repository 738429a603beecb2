/*
 * Defines a blessing card in which gold comes with a cost. OnChosen first draws a stack count from
 * 3 to 6 and a gold amount from 40 to 60, both from the run's shuffle RNG. It then plays a hurt
 * animation, applies that many Mlyq stacks to the owner's own creature, plays a gold sound outside
 * test mode, and grants the gold. Both values are fixed before any effect runs.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Context;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.TestSupport;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 潜水水母的陷阱：获得40-60金币，并对自身施加3-6层Mlyq能力。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwb03 : ModCardTemplate, KnowledgeDemon.IChoosable
{
    /// <summary>
    /// The upgrade cap of 0 and the Status type keep this card purely a pick-screen option.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    protected override IEnumerable<DynamicVar> CanonicalVars => [];
    public override CardAssetProfile AssetProfile => new CardAssetProfile("res://EVREVEL/ui/cards/mlwb03.png", null, "res://EVREVEL/ui/kakuang/wbk.png");
    public Mlwb03() : base(
        canonicalEnergyCost: -1,
        type: CardType.Status,
        rarity: CardRarity.Status,
        targetType: TargetType.None,
        shouldShowInCardLibrary:false)
    {
    }

    public async Task OnChosen()
    {
        Rng rng = base.Owner.RunState.Rng.Shuffle;
        // The stack count is drawn before the gold, so for a given RNG state, swapping these two
        // lines would change both results.
        int curseAmount = rng.NextInt(3, 7);
        // The bounds 40 and 61 give at most 60 gold, matching the summary. Example: a roll of 52
        // grants 52 gold.
        int goldAmount = rng.NextInt(40, 61);
        await CreatureCmd.TriggerAnim(base.Owner.Creature, "hurt", base.Owner.Character.CastAnimDelay);

        // OnChosen takes no choice context, so a fresh context is built here just to satisfy
        // PowerCmd.Apply.
        ThrowingPlayerChoiceContext choiceContext = new ThrowingPlayerChoiceContext();
        // The owner's creature is both the target and the source of the Mlyq stacks.
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature,curseAmount,Owner.Creature,null);

        // Only the sound is skipped in test mode; the gold below is granted either way.
        if (TestMode.IsOff)
        {
            SfxCmd.Play("event:/sfx/ui/gold_gain");
        }

        await PlayerCmd.GainGold(goldAmount, base.Owner);
    }
}

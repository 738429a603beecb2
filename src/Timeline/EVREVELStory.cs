/*
 * Registers a story keyed "evrevel" and attaches to it, as its first entry, a character unlock
 * epoch for EvrevelCharacter. The epoch has a fixed id, a timeline image, and a list of eight
 * further epoch types that it expands into.
 */
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Unlocks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Timeline.Scaffolding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using STS2RitsuLib.Content;

namespace EVREVEL.Scripts.Timeline;

[RegisterStory]
public class EVREVELStory : ModStoryTemplate
{
    protected override string StoryKey => "evrevel";
}

/// <summary>
/// The epoch is placed before the Victory era column and requires every card in EvrevelCardPool to be
/// present.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 0)]
[AutoTimelineSlotBeforeColumn(EpochEra.Victory)]
[RequireAllCardsInPool(typeof(EVREVEL.Scripts.Pools.EvrevelCardPool))]
public class EVREVELCharacterEpoch : CharacterUnlockEpochTemplate<EvrevelCharacter>
{
    /// <summary>
    /// A fixed string id that does not depend on the class name.
    /// </summary>
    public override string Id => "EVREVEL_CHARACTER_EPOCH";

    public override EpochAssetProfile AssetProfile => new("res://EVREVEL/ui/timeline/001.png",
        "res://EVREVEL/ui/timeline/001.png");

    /// <summary>
    /// The eight epoch types are listed in this order, and a new array is built each time the
    /// property is read.
    /// </summary>
    protected override IEnumerable<Type> ExpansionEpochTypes => new[]
    {
        typeof(EVREVELCardEpoch),
        typeof(EVREVELAct1Epoch),
        typeof(EVREVELAct2Epoch),
        typeof(EVREVELAct3Epoch),
        typeof(EVREVELVictoryEpoch),
        typeof(EVREVELEliteEpoch),
        typeof(EVREVELBossEpoch),
        typeof(EVREVELAscensionOneEpoch),
    };
}

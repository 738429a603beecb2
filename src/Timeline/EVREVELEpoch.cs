/*
 * Declares eight card-unlock epochs for the EVREVELStory timeline, each made of attributes plus an
 * Id and an art profile, with the PackDeclaredCardUnlockEpochTemplate base supplying the
 * behaviour. The attributes place each epoch in the story by Order, choose its timeline slot
 * through AutoTimelineSlot and name the cards it unlocks. The slot era and the story Order are set
 * separately, so an epoch's position in one does not follow from its position in the other. The
 * artwork numbers run from 002 to 009 in step with Order 1 to 8.
 */
using MegaCrit.Sts2.Core.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Timeline.Scaffolding;
using EVREVEL.Scripts.Cards;

namespace EVREVEL.Scripts.Timeline;

/// <summary>
/// Each epoch below registers into EVREVELStory with a distinct Order; the orders run 1 through 8,
/// and each epoch grants exactly the three card types listed in its RegisterEpochCards attribute.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 1)]
[AutoTimelineSlot(EpochEra.PreBreak)]
[RegisterEpochCards(
	typeof(Mlyjgy),
	typeof(Mlkjck),
	typeof(Mlwb00)
)]
public class EVREVELCardEpoch : PackDeclaredCardUnlockEpochTemplate
{
    /// <summary>
    /// Each of the eight epochs returns its own constant Id string, and no two are the same.
    /// </summary>
    public override string Id => "EVREVEL_CARD_EPOCH";

	/// <summary>
	/// Both profile paths point at the same image, and although the return type is nullable, every
	/// epoch here returns a non-null profile.
	/// </summary>
	public override EpochAssetProfile? AssetProfile => new(
		"res://EVREVEL/ui/timeline/002.png",
		"res://EVREVEL/ui/timeline/002.png"
	);
}

/// <summary>
/// Unlike the first epoch, this one and all later ones are sealed; its slot is an offset from the
/// named Act1 era.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 2)]
[AutoTimelineSlot(EpochEra.Act1 + 2)]
[RegisterEpochCards(
	typeof(Mldcjb),
	typeof(Mlcj),
	typeof(Mlmp)
)]
public sealed class EVREVELAct1Epoch : PackDeclaredCardUnlockEpochTemplate
{
	public override string Id => "EVREVEL_CHARACTER_EVREVEL_CHARACTER2_EPOCH";

	public override EpochAssetProfile? AssetProfile => new(
		"res://EVREVEL/ui/timeline/003.png",
		"res://EVREVEL/ui/timeline/003.png"
	);
}

/// <summary>
/// Its timeline slot is an integer cast to EpochEra rather than a named era member.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 3)]
[AutoTimelineSlot((EpochEra)3000)]
[RegisterEpochCards(
	typeof(Mlqzzs),
	typeof(Mljw),
	typeof(Mljdnz)
)]
public sealed class EVREVELAct2Epoch : PackDeclaredCardUnlockEpochTemplate
{
	public override string Id => "EVREVEL_CHARACTER_EVREVEL_CHARACTER3_EPOCH";

	public override EpochAssetProfile? AssetProfile => new(
		"res://EVREVEL/ui/timeline/004.png",
		"res://EVREVEL/ui/timeline/004.png"
	);
}

/// <summary>
/// Like the Order 3 epoch, this slot is an integer cast to EpochEra, so it sits at a different era
/// from Order 3 even though the two are adjacent in the story.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 4)]
[AutoTimelineSlot((EpochEra)2)]
[RegisterEpochCards(
	typeof(Cscslz),
	typeof(Csqmtl),
	typeof(Cssysz)
)]
public sealed class EVREVELAct3Epoch : PackDeclaredCardUnlockEpochTemplate
{
	public override string Id => "EVREVEL_CHARACTER_EVREVEL_CHARACTER4_EPOCH";

	public override EpochAssetProfile? AssetProfile => new(
		"res://EVREVEL/ui/timeline/005.png",
		"res://EVREVEL/ui/timeline/005.png"
	);
}

/// <summary>
/// Act1 + 3 places this slot one step past the Order 2 epoch's Act1 + 2.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 5)]
[AutoTimelineSlot(EpochEra.Act1 + 3)]
[RegisterEpochCards(
	typeof(Cscspy),
	typeof(Mlywbf),
	typeof(Mlyqzb)
)]
public sealed class EVREVELVictoryEpoch : PackDeclaredCardUnlockEpochTemplate
{
	public override string Id => "EVREVEL_VICTORY_EPOCH";

	public override EpochAssetProfile? AssetProfile => new(
		"res://EVREVEL/ui/timeline/006.png",
		"res://EVREVEL/ui/timeline/006.png"
	);
}

/// <summary>
/// Uses the named Eliteless era directly, with no offset.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 6)]
[AutoTimelineSlot(EpochEra.Eliteless)]
[RegisterEpochCards(
	typeof(Mlsjtz),
	typeof(Mlqygr),
	typeof(Mlhylz)
)]
public sealed class EVREVELEliteEpoch : PackDeclaredCardUnlockEpochTemplate
{
	public override string Id => "EVREVEL_ELITE_MILESTONE_EPOCH";

	public override EpochAssetProfile? AssetProfile => new(
		"res://EVREVEL/ui/timeline/007.png",
		"res://EVREVEL/ui/timeline/007.png"
	);
}

/// <summary>
/// Uses the named Bossless era directly, in the same way as the Order 6 epoch.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 7)]
[AutoTimelineSlot(EpochEra.Bossless)]
[RegisterEpochCards(
	typeof(Mljk),
	typeof(Mlyszd),
	typeof(Mlyd)
)]
public sealed class EVREVELBossEpoch : PackDeclaredCardUnlockEpochTemplate
{
	public override string Id => "EVREVEL_BOSS_MILESTONE_EPOCH";

	public override EpochAssetProfile? AssetProfile => new(
		"res://EVREVEL/ui/timeline/008.png",
		"res://EVREVEL/ui/timeline/008.png"
	);
}

/// <summary>
/// Ascension + 1 is an offset from the named Ascension member; this is the last epoch by Order,
/// using image 009.
/// </summary>
[RegisterEpoch]
[RegisterStoryEpoch(typeof(EVREVELStory), Order = 8)]
[AutoTimelineSlot(EpochEra.Ascension + 1)]
[RegisterEpochCards(
	typeof(Cscsyj), 
	typeof(Cscsmc), 
	typeof(Csjyzg)
)]
public sealed class EVREVELAscensionOneEpoch : PackDeclaredCardUnlockEpochTemplate
{
    public override string Id => "EVREVEL_ASCENSION_ONE_EPOCH";
    
    public override EpochAssetProfile? AssetProfile => new(
	    "res://EVREVEL/ui/timeline/009.png",
	    "res://EVREVEL/ui/timeline/009.png"
    );
}

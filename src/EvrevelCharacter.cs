/*
 * Declares the mod's playable character on top of the template that binds its card, relic and
 * potion pools. The class attributes register the character and chain its epochs: the character
 * needs EVREVELCharacterEpoch, and further epochs follow a run, a win, elite and boss victory
 * counts, and an Ascension 1 win. The overrides supply colors, stats, scene and UI paths, the
 * starting deck and relics, and attack effects. The template reads these members, and
 * TryCreateCreatureVisuals builds its node from the merged asset profile.
 */
using System.Collections;
using Godot;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Nodes.Combat;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Characters;
using STS2RitsuLib.Scaffolding.Characters.Visuals.Definition;
using STS2RitsuLib.Scaffolding.Economy;
using STS2RitsuLib.Scaffolding.Godot;
using STS2RitsuLib.Scaffolding.Visuals.Definition;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.UI;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Models.Characters;

namespace EVREVEL.Scripts;

/// <summary>
/// She stays locked until EVREVELCharacterEpoch; the other epochs open after a run, a win, 15 elite
/// wins, 15 boss wins and an Ascension 1 win. Ascension is shown only after EVREVELVictoryEpoch.
/// </summary>
[RegisterCharacter]
[RequireEpoch(typeof(EVREVELCharacterEpoch))]
[UnlockEpochAfterRunAs(typeof(EVREVELCardEpoch))]
[UnlockEpochAfterWinAs(typeof(EVREVELVictoryEpoch))]
[UnlockEpochAfterEliteVictories(typeof(EVREVELEliteEpoch), 15)]
[UnlockEpochAfterBossVictories(typeof(EVREVELBossEpoch), 15)]
[UnlockEpochAfterAscensionOneWin(typeof(EVREVELAscensionOneEpoch))]
[RevealAscensionAfterEpoch(typeof(EVREVELVictoryEpoch))]
public class EvrevelCharacter : ModCharacterTemplate < EvrevelCardPool , EvrevelRelicPool , EvrevelPotionPool >
{
	/// <summary>
	/// This must name the same character as the UnlockEpochAfterRunAs&lt;Ironclad, ...&gt; call in
	/// Entry.Init.
	/// </summary>
	protected override Type UnlocksAfterRunAsType => typeof(Ironclad);
	public override Color NameColor => new("#ff6fbe");
	public override Color EnergyLabelOutlineColor => new("#ff6fbe");
	public override Color MapDrawingColor => new("#ff6fbe");
	public override CharacterGender Gender => CharacterGender.Feminine;
	/// <summary>
	/// She starts with 70 HP and no gold.
	/// </summary>
	public override int StartingHp => 70;
	public override int StartingGold => 0;

	/// <summary>
	/// The Ironclad defaults are merged with the mod's own scenes, UI icons and multiplayer hand
	/// images. This property is expression-bodied, so each read builds and merges a new profile.
	/// </summary>
	public override CharacterAssetProfile AssetProfile => CharacterAssetProfiles.Merge(
		CharacterAssetProfiles.Ironclad(),
		new CharacterAssetProfile(
			new CharacterSceneAssetSet
			{
				VisualsPath = "res://EVREVEL/scenes/mfmljs.tscn",
				EnergyCounterPath = "res://EVREVEL/scenes/mfmlnltb.tscn",
				RestSiteAnimPath = "res://EVREVEL/scenes/mfmlsr.tscn",
				MerchantAnimPath = "res://EVREVEL/scenes/mfmlgh.tscn"
			},
			new CharacterUiAssetSet
			{
				IconPath = "res://EVREVEL/ui/mltx.svg",
				IconOutlineTexturePath = null,
				CharacterSelectButtonScenePath = "res://EVREVEL/scenes/mfmlicon.tscn",
				CharacterSelectBackgroundPath = "res://EVREVEL/scenes/mfmlbj.tscn",
				CharacterSelectIconTexturePath = "res://EVREVEL/ui/mfmlxz_icon.png",
				CharacterSelectLockedIconTexturePath = "res://EVREVEL/ui/evrevel_icon.png",
				MapMarkerPath = null,
				TopBarIconPath = "res://EVREVEL/ui/mltx.svg"
			},
			new CharacterVfxAssetSet(null, null),
			null,
			new CharacterAudioAssetSet(null, null, null, null, null),
			new CharacterMultiplayerAssetSet(
				"res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_point.png",
				"res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_rock.png",
				"res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_paper.png",
				"res://EVREVEL/ui/multiplayer/multiplayer_hand_EVREVEL_scissors.png"),
			null,
			null,
			null,
			null,
			null)
	);
	/// <summary>
	/// Zero delays play attack and cast animations without a wait before the effect.
	/// </summary>
	public override float AttackAnimDelay => 0.0f;
	public override float CastAnimDelay => 0.0f;

	/// <summary>
	/// This is true to match the RequireEpoch attribute, so the character stays gated by the
	/// timeline.
	/// </summary>
	public override bool RequiresEpochAndTimeline => true;

	/// <summary>
	/// This reads VisualsPath from the merged profile, so it loads the mod's "mfmljs.tscn" scene.
	/// </summary>
	protected override NCreatureVisuals? TryCreateCreatureVisuals() =>
		RitsuGodotNodeFactories.CreateFromScenePath<NCreatureVisuals>(AssetProfile.Scenes.VisualsPath);

	/// <summary>
	/// The starting deck holds 4 + 4 + 1 + 1 = 10 cards.
	/// </summary>
	[Obsolete]
	protected override IEnumerable<StartingDeckEntry> StartingDeckEntries =>
	[
		new(typeof(Mldj) , 4),
		new(typeof(Mlfy) , 4),
		new(typeof(Mllz) , 1),
		new(typeof(Mlmlbf) , 1)
	];

	/// <summary>
	/// She starts with two relics. Mfsnfz is the one that grants Mlml stacks and block each turn.
	/// </summary>
	[Obsolete]
	protected override IEnumerable<Type> StartingRelicTypes =>
	[
		typeof(Relics.Mfsnfz),
		typeof(Relics.Mlyw)
	];

	/// <summary>
	/// A new list of five effect paths is returned on each call.
	/// </summary>
	public override List<string> GetArchitectAttackVfx()
	{
		return
		[
			"vfx/vfx_attack_blunt",
			"vfx/vfx_heavy_blunt",
			"vfx/vfx_attack_slash",
			"vfx/vfx_bloody_impact",
			"vfx/vfx_rock_shatter"
		];
	}
}

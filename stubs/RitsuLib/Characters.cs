// Replacement for STS2RitsuLib, written from EVREVEL's calls: the character template with its asset
// sets, and the timeline templates (story, card epochs, character epoch).
using Godot;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Unlocks;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace STS2RitsuLib.Scaffolding.Characters
{
    public readonly record struct StartingDeckEntry(Type CardType, int Count);

    public sealed class CharacterSceneAssetSet
    {
        public string? VisualsPath { get; init; }
        public string? EnergyCounterPath { get; init; }
        public string? RestSiteAnimPath { get; init; }
        public string? MerchantAnimPath { get; init; }
    }

    public sealed class CharacterUiAssetSet
    {
        public string? IconPath { get; init; }
        public string? IconOutlineTexturePath { get; init; }
        public string? CharacterSelectButtonScenePath { get; init; }
        public string? CharacterSelectBackgroundPath { get; init; }
        public string? CharacterSelectIconTexturePath { get; init; }
        public string? CharacterSelectLockedIconTexturePath { get; init; }
        public string? MapMarkerPath { get; init; }
        public string? TopBarIconPath { get; init; }
    }

    public sealed record CharacterVfxAssetSet(string? AttackVfxPath, string? CastVfxPath);
    public sealed record CharacterAudioAssetSet(string? AttackSfx, string? CastSfx, string? HurtSfx, string? DeathSfx, string? SelectSfx);
    public sealed record CharacterMultiplayerAssetSet(string? PointPath, string? RockPath, string? PaperPath, string? ScissorsPath);

    public sealed record CharacterAssetProfile(
        CharacterSceneAssetSet? Scenes, CharacterUiAssetSet? Ui, CharacterVfxAssetSet? Vfx, object? Spine,
        CharacterAudioAssetSet? Audio, CharacterMultiplayerAssetSet? Multiplayer, object? RestSite, object? Merchant,
        object? Map, object? Timeline, object? Extra)
    {
        public CharacterSceneAssetSet Scenes { get; init; } = Scenes ?? new CharacterSceneAssetSet();
    }

    public static class CharacterAssetProfiles
    {
        /// <summary>The game's Ironclad set; no game art ships here, so its slots are empty.</summary>
        public static CharacterAssetProfile Ironclad() => new(null, null, null, null, null, null, null, null, null, null, null);

        /// <summary>The base profile with each slot the overlay sets put over it.</summary>
        public static CharacterAssetProfile Merge(CharacterAssetProfile baseProfile, CharacterAssetProfile overlay) => new(
            new CharacterSceneAssetSet
            {
                VisualsPath = overlay.Scenes.VisualsPath ?? baseProfile.Scenes.VisualsPath,
                EnergyCounterPath = overlay.Scenes.EnergyCounterPath ?? baseProfile.Scenes.EnergyCounterPath,
                RestSiteAnimPath = overlay.Scenes.RestSiteAnimPath ?? baseProfile.Scenes.RestSiteAnimPath,
                MerchantAnimPath = overlay.Scenes.MerchantAnimPath ?? baseProfile.Scenes.MerchantAnimPath
            },
            overlay.Ui ?? baseProfile.Ui, overlay.Vfx ?? baseProfile.Vfx, overlay.Spine ?? baseProfile.Spine,
            overlay.Audio ?? baseProfile.Audio, overlay.Multiplayer ?? baseProfile.Multiplayer,
            overlay.RestSite ?? baseProfile.RestSite, overlay.Merchant ?? baseProfile.Merchant, overlay.Map ?? baseProfile.Map,
            overlay.Timeline ?? baseProfile.Timeline, overlay.Extra ?? baseProfile.Extra);
    }

    /// <summary>A character from its pools, starting deck and relics; locked behind its RequireEpoch epoch.</summary>
    public abstract class ModCharacterTemplate<TCardPool, TRelicPool, TPotionPool> : CharacterModel
        where TCardPool : CardPoolModel where TRelicPool : RelicPoolModel where TPotionPool : PotionPoolModel
    {
        public override string Id => ModContentRegistry.CharacterIds.GetValueOrDefault(GetType()) ?? base.Id;
        public override CardPoolModel CardPool => ModelDb.Get<TCardPool>();
        public override RelicPoolModel RelicPool => ModelDb.Get<TRelicPool>();
        public override PotionPoolModel PotionPool => ModelDb.Get<TPotionPool>();
        public virtual CharacterAssetProfile AssetProfile => CharacterAssetProfiles.Ironclad();
        public virtual bool RequiresEpochAndTimeline => false;
        [Obsolete("The starting deck and relics are read through StartingDeck and StartingRelics.")]
        protected virtual IEnumerable<StartingDeckEntry> StartingDeckEntries => [];
        [Obsolete("The starting deck and relics are read through StartingDeck and StartingRelics.")]
        protected virtual IEnumerable<Type> StartingRelicTypes => [];
        protected virtual Type? UnlocksAfterRunAsType => null;
        protected virtual NCreatureVisuals? TryCreateCreatureVisuals() => null;

#pragma warning disable CS0618
        public override IEnumerable<CardModel> StartingDeck =>
            StartingDeckEntries.SelectMany(entry => Enumerable.Repeat((CardModel)ModelDb.Get(entry.CardType), entry.Count));

        public override IReadOnlyList<RelicModel> StartingRelics => StartingRelicTypes.Select(type => (RelicModel)ModelDb.Get(type)).ToList();

#pragma warning restore CS0618

        protected override CharacterModel? UnlocksAfterRunAs =>
            UnlocksAfterRunAsType is { } type ? (CharacterModel)ModelDb.Get(type) : null;

        public override bool IsUnlocked(UnlockState unlockState) =>
            !RequiresEpochAndTimeline || ModContentRegistry.IsUnlocked(GetType(), unlockState);

        public override bool IsAscensionRevealed(UnlockState unlockState) =>
            GetType().GetCustomAttributes(typeof(RevealAscensionAfterEpochAttribute), true) is not [RevealAscensionAfterEpochAttribute reveal]
            || unlockState.IsEpochObtained(((EpochModel)ModelDb.Get(reveal.EpochType)).Id);
    }
}

namespace STS2RitsuLib.Scaffolding.Godot
{
    public static class RitsuGodotNodeFactories
    {
        /// <summary>Loads the scene and instantiates it as T; null when the path is null or nothing loads.</summary>
        public static T? CreateFromScenePath<T>(string? scenePath) where T : Node =>
            scenePath == null ? null : GD.Load<PackedScene>(scenePath)?.Instantiate<T>();
    }
}

namespace STS2RitsuLib.Timeline.Scaffolding
{
    using STS2RitsuLib.Interop;

    /// <summary>A story holding the epochs registered into it, in their order.</summary>
    public abstract class ModStoryTemplate : StoryModel
    {
        protected abstract string StoryKey { get; }
        public override string Id => StoryKey;

        public override EpochModel[] Epochs => ModContentRegistry.EpochSlots
            .Where(e => e.Value.StoryType == GetType()).OrderBy(e => e.Value.Order)
            .Select(e => (EpochModel)ModelDb.Get(e.Key)).ToArray();
    }

    /// <summary>An epoch placed on the timeline by its slot attributes.</summary>
    public abstract class ModEpochTemplate : EpochModel
    {
        private EpochSlot Slot => ModContentRegistry.SlotOf(GetType());

        public virtual EpochAssetProfile? AssetProfile => null;
        public override EpochEra Era => Slot.Era;
        public override int EraPosition => Slot.Position;
        public override string StoryId => Slot.StoryType is { } story ? ((StoryModel)ModelDb.Get(story)).Id : "";

        /// <summary>The cards this epoch declares.</summary>
        public IReadOnlyList<CardModel> Cards => Slot.CardTypes.Select(t => (CardModel)ModelDb.Get(t)).ToList();
    }

    /// <summary>An epoch that unlocks the cards of its RegisterEpochCards attribute (they wait for it through RequireEpoch).</summary>
    public abstract class PackDeclaredCardUnlockEpochTemplate : ModEpochTemplate;

    /// <summary>The epoch that unlocks TCharacter and reveals the epochs that follow it.</summary>
    public abstract class CharacterUnlockEpochTemplate<TCharacter> : ModEpochTemplate where TCharacter : CharacterModel
    {
        protected virtual IEnumerable<Type> ExpansionEpochTypes => [];
        public override EpochModel[] GetTimelineExpansion() => ExpansionEpochTypes.Select(t => (EpochModel)ModelDb.Get(t)).ToArray();
    }
}

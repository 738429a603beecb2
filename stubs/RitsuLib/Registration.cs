// Replacement for STS2RitsuLib, written from EVREVEL's calls: the framework entry points, the
// attribute-driven registration of a mod assembly (with its characters' ids), owned keywords, unlock
// rules and hand outlines.
using System.Reflection;
using System.Text.RegularExpressions;
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Relics;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Unlocks;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;

namespace STS2RitsuLib
{
    public static class RitsuLibFramework
    {
        public static Logger CreateLogger(string modId) => new(modId);

        /// <summary>
        /// Checks that each <c>[ScriptPath]</c> class of the assembly is a node the engine can bind
        /// to a scene, and logs the ones that are not. (No engine runs here to hand them to.)
        /// </summary>
        public static void EnsureGodotScriptsRegistered(Assembly assembly, Logger logger)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<ScriptPathAttribute>() != null))
                if (!typeof(Node).IsAssignableFrom(type) || type.IsAbstract)
                    logger.Error($"{type.FullName} has a script path but is not a concrete node.");
        }
    }
}

namespace STS2RitsuLib.Interop
{
    public static class ModTypeDiscoveryHub
    {
        /// <summary>
        /// Finds every registration attribute in the assembly and registers what it declares:
        /// keywords first, then powers, cards, relics, potions, characters, stories and epochs.
        /// </summary>
        public static void RegisterModAssembly(string modId, Assembly assembly)
        {
            var types = assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false }).ToList();
            foreach (var type in types)
                foreach (var keyword in type.GetCustomAttributes<RegisterOwnedCardKeywordAttribute>())
                    ModContentRegistry.RegisterKeyword(modId, keyword.Id);

            foreach (var type in types)
            {
                if (type.GetCustomAttribute<RequireEpochAttribute>() is { } gate) ModContentRegistry.EpochGates[type] = gate.EpochType;
                if (type.GetCustomAttribute<RegisterPowerAttribute>() != null) Register(type);
                if (type.GetCustomAttribute<RegisterInPoolAttribute>() is { } pooled) ModelDb.AddToPool(pooled.PoolType, Register(type));
                if (type.GetCustomAttribute<RegisterCharacterAttribute>() != null)
                {
                    Register(type);
                    ModContentRegistry.CharacterIds[type] =
                        $"{modId}_CHARACTER_{Regex.Replace(type.Name, "(?<=[a-z0-9])(?=[A-Z])", "_")}".ToUpperInvariant();
                    foreach (var rule in type.GetCustomAttributes<CharacterEpochRuleAttribute>(true))
                        ModContentRegistry.AddUnlockRule(type, rule.IsMet, rule.EpochType);
                }
                if (type.GetCustomAttribute<RegisterStoryAttribute>() != null) Register(type);
                if (type.GetCustomAttribute<RegisterTouchOfOrobasRefinementAttribute>() is { } refinement)
                    TouchOfOrobas.RefinementUpgrades[type] = refinement.RefinedRelicType;
                if (type.GetCustomAttribute<RegisterArchaicToothTranscendenceAttribute>() is { } transcendence)
                    ArchaicTooth.TranscendenceUpgrades[type] = transcendence.TranscendenceCardType;
            }

            foreach (var type in types.Where(t => t.GetCustomAttribute<RegisterEpochAttribute>() != null))
            {
                var slot = new EpochSlot();
                if (type.GetCustomAttribute<AutoTimelineSlotAttribute>() is { } column) slot.Era = column.Era;
                if (type.GetCustomAttribute<AutoTimelineSlotBeforeColumnAttribute>() is { } before) slot.Era = before.Era - 1;
                slot.Position = ModContentRegistry.EpochSlots.Values.Count(s => s.Era == slot.Era);
                if (type.GetCustomAttribute<RegisterStoryEpochAttribute>() is { } story)
                {
                    slot.StoryType = story.StoryType;
                    slot.Order = story.Order;
                }
                slot.CardTypes = type.GetCustomAttribute<RegisterEpochCardsAttribute>()?.CardTypes ?? [];
                ModContentRegistry.EpochSlots[type] = slot;
                Register(type);
            }

            foreach (var model in ModelDb.All.ToList())
            {
                (model as CardPoolModel)?.InvalidateCards();
                (model as RelicPoolModel)?.InvalidateRelics();
                (model as PotionPoolModel)?.InvalidatePotions();
            }
            ModContentRegistry.ListenForRunEnds();
        }

        private static AbstractModel Register(Type type)
        {
            var model = (AbstractModel)Activator.CreateInstance(type, true)!;
            ModelDb.Register(model);
            return model;
        }
    }

    /// <summary>Where an epoch sits on the timeline and what it declares.</summary>
    public sealed class EpochSlot
    {
        public EpochEra Era { get; set; }
        public int Position { get; set; }
        public Type? StoryType { get; set; }
        public int Order { get; set; }
        public Type[] CardTypes { get; set; } = [];
    }
}

namespace STS2RitsuLib.Content
{
    using STS2RitsuLib.Interop;

    /// <summary>What the mods registered: keywords, epoch gates, timeline slots and unlock rules.</summary>
    public static class ModContentRegistry
    {
        private static readonly Dictionary<string, CardKeyword> _keywords = new();
        private static bool _listening;

        internal static readonly Dictionary<Type, Type> EpochGates = new();
        internal static readonly Dictionary<Type, EpochSlot> EpochSlots = new();

        /// <summary>Each mod character's id, owned by its mod: MODID_CHARACTER_SNAKE_CASE_NAME.</summary>
        internal static readonly Dictionary<Type, string> CharacterIds = new();
        private static readonly List<(Type Character, Func<RunSummary, bool> IsMet, Type Epoch)> UnlockRules = [];

        public static string GetQualifiedKeywordId(string modId, string keywordId) => $"{modId}_KEYWORD_{keywordId}".ToUpperInvariant();

        internal static void RegisterKeyword(string modId, string keywordId)
        {
            var id = GetQualifiedKeywordId(modId, keywordId);
            if (!_keywords.ContainsKey(id)) _keywords[id] = (CardKeyword)(Enum.GetValues<CardKeyword>().Max(k => (int)k) + 1 + _keywords.Count);
        }

        internal static CardKeyword Keyword(string qualifiedId) =>
            _keywords.TryGetValue(qualifiedId, out var keyword) ? keyword : throw new KeyNotFoundException($"Keyword {qualifiedId} is not registered.");

        /// <summary>The epoch a card, relic or character waits for, or null when it has none.</summary>
        public static EpochModel? RequiredEpoch(Type type) =>
            EpochGates.TryGetValue(type, out var epoch) ? (EpochModel)ModelDb.Get(epoch) : null;

        public static bool IsUnlocked(Type type, UnlockState unlockState) =>
            RequiredEpoch(type) is not { } epoch || unlockState.IsEpochObtained(epoch.Id);

        internal static EpochSlot SlotOf(Type epochType) =>
            EpochSlots.TryGetValue(epochType, out var slot) ? slot : new EpochSlot();

        internal static void AddUnlockRule(Type character, Func<RunSummary, bool> isMet, Type epoch) => UnlockRules.Add((character, isMet, epoch));

        internal static void ListenForRunEnds()
        {
            if (_listening) return;
            _listening = true;
            RunManager.RunEnded += run =>
            {
                foreach (var rule in UnlockRules.Where(r => r.Character == run.Character.GetType() && r.IsMet(run)))
                    UnlockState.Current.ObtainEpoch(((EpochModel)ModelDb.Get(rule.Epoch)).Id);
            };
        }
    }
}

namespace STS2RitsuLib.Keywords
{
    public static class ModKeywordExtensions
    {
        public static CardKeyword GetModKeywordCardKeyword(this string qualifiedKeywordId) => ModContentRegistry.Keyword(qualifiedKeywordId);
    }
}

namespace STS2RitsuLib.Unlocks
{
    public sealed class ModUnlockRegistry
    {
        private ModUnlockRegistry(string modId) => ModId = modId;

        public string ModId { get; }

        public static ModUnlockRegistry For(string modId) => new(modId);

        /// <summary>Grants TEpoch when any run as TCharacter ends.</summary>
        public ModUnlockRegistry UnlockEpochAfterRunAs<TCharacter, TEpoch>() where TCharacter : CharacterModel where TEpoch : EpochModel
        {
            ModContentRegistry.AddUnlockRule(typeof(TCharacter), _ => true, typeof(TEpoch));
            ModContentRegistry.ListenForRunEnds();
            return this;
        }
    }
}

namespace STS2RitsuLib.Scaffolding.Cards.HandOutline
{
    /// <summary>A hand card is outlined in <paramref name="color"/> while the condition holds.</summary>
    public sealed class ModCardHandOutlineRule(Func<CardModel, bool> condition, Color color)
    {
        public Func<CardModel, bool> Condition { get; } = condition;
        public Color Color { get; } = color;
    }

    public static class ModCardHandOutlineRegistry
    {
        /// <summary>Adds the rule for cards of type TCard to the rules the game's hand asks.</summary>
        public static void Register<TCard>(ModCardHandOutlineRule rule) where TCard : CardModel =>
            CardModel.HandOutlineRules.Add(card => card is TCard && rule.Condition(card) ? rule.Color : null);
    }
}

// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: player choices,
// hover tips, localisation keys, logging, mod loading, saves and settings, factories and the
// timeline's model bases. Text and tips are plain data here; choices are asked of a chooser that the
// caller sets (example/ asks on standard input, tests queue answers).
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Settings;

namespace MegaCrit.Sts2.Core.GameActions.Multiplayer
{
    /// <summary>The context a player's choice is made in.</summary>
    public abstract class PlayerChoiceContext;

    /// <summary>A context for code that runs with no player to ask.</summary>
    public class ThrowingPlayerChoiceContext : PlayerChoiceContext;
}

namespace MegaCrit.Sts2.Core.CardSelection
{
    public readonly struct CardSelectorPrefs
    {
        public CardSelectorPrefs(LocString prompt, int selectCount) : this(prompt, selectCount, selectCount) { }

        public CardSelectorPrefs(LocString prompt, int minSelect, int maxSelect)
        {
            Prompt = prompt;
            MinSelect = minSelect;
            MaxSelect = maxSelect;
        }

        public LocString Prompt { get; }
        public int MinSelect { get; }
        public int MaxSelect { get; }

        public static LocString DiscardSelectionPrompt => new("card_selection", "DISCARD_PROMPT");
        public static LocString EnchantSelectionPrompt => new("card_selection", "ENCHANT_PROMPT");
    }

    /// <summary>One question to the player: pick between min and max of the options.</summary>
    public record CardSelectionRequest(Player Player, IReadOnlyList<CardModel> Options, int MinSelect, int MaxSelect, string Prompt);
}

namespace MegaCrit.Sts2.Core.Commands
{
    using MegaCrit.Sts2.Core.CardSelection;

    public static class CardSelectCmd
    {
        /// <summary>Answers the player's choices. Unset, the first <c>MinSelect</c> options are taken.</summary>
        public static Func<CardSelectionRequest, IEnumerable<CardModel>>? Chooser { get; set; }

        private static List<CardModel> Ask(Player player, IReadOnlyList<CardModel> options, int min, int max, string prompt)
        {
            if (options.Count == 0) return [];
            max = Math.Min(max, options.Count);
            min = Math.Min(min, max);
            var request = new CardSelectionRequest(player, options, min, max, prompt);
            var picked = (Chooser?.Invoke(request) ?? options.Take(min)).Where(options.Contains).Distinct().Take(max).ToList();
            return picked.Count < min ? options.Take(min).ToList() : picked;
        }

        public static Task<CardModel?> FromChooseACardScreen(PlayerChoiceContext context, IReadOnlyList<CardModel> cards, Player player, bool canSkip = false) =>
            Task.FromResult(Ask(player, cards, canSkip ? 0 : 1, 1, "Choose a card").FirstOrDefault());

        public static Task<IEnumerable<CardModel>> FromHand(PlayerChoiceContext context, Player player, CardSelectorPrefs prefs, Func<CardModel, bool>? filter, AbstractModel source)
        {
            var options = PileType.Hand.GetPile(player).Cards.Where(c => filter?.Invoke(c) ?? true).ToList();
            return Task.FromResult<IEnumerable<CardModel>>(Ask(player, options, prefs.MinSelect, prefs.MaxSelect, prefs.Prompt.ToString()));
        }

        public static Task<IEnumerable<CardModel>> FromHandForDiscard(PlayerChoiceContext context, Player player, CardSelectorPrefs prefs, Func<CardModel, bool>? filter, AbstractModel source) =>
            FromHand(context, player, prefs, filter, source);

        public static Task<IEnumerable<CardModel>> FromSimpleGrid(PlayerChoiceContext context, IReadOnlyList<CardModel> cardsIn, Player player, CardSelectorPrefs prefs) =>
            Task.FromResult<IEnumerable<CardModel>>(Ask(player, cardsIn, prefs.MinSelect, prefs.MaxSelect, prefs.Prompt.ToString()));
    }
}

namespace MegaCrit.Sts2.Core.HoverTips
{
    public interface IHoverTip
    {
        string Key { get; }
    }

    public record HoverTip(string Key) : IHoverTip;

    public static class HoverTipFactory
    {
        public static IHoverTip FromPower<T>(int? amount = null) where T : PowerModel => new HoverTip(typeof(T).Name);
        public static IHoverTip FromCard<T>(bool upgrade = false) where T : CardModel => new HoverTip(typeof(T).Name);
        public static IHoverTip FromPotion<T>() where T : PotionModel => new HoverTip(typeof(T).Name);
        public static IHoverTip ForEnergy(AbstractModel model) => new HoverTip("ENERGY");
        public static IHoverTip Static(StaticHoverTip tip, params DynamicVar[] vars) => new HoverTip(tip.ToString());
    }
}

namespace MegaCrit.Sts2.Core.Localization
{
    /// <summary>A key into a localisation table; no tables ship here, so it shows as its key.</summary>
    public class LocString(string table, string key) : IComparable<LocString>
    {
        public string Table { get; } = table;
        public string Key { get; } = key;
        public int CompareTo(LocString? other) => string.CompareOrdinal(ToString(), other?.ToString());
        public override string ToString() => $"{Table}/{Key}";
    }
}

namespace MegaCrit.Sts2.Core.Logging
{
    public class Logger(string? context, LogType logType = LogType.Generic)
    {
        public string? Context { get; } = context;
        public LogType LogType { get; } = logType;
        public void Error(string message) => Console.Error.WriteLine($"[{Context}] error: {message}");
    }
}

namespace MegaCrit.Sts2.Core.Modding
{
    /// <summary>Marks the class whose named static method the game calls when it loads the mod.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModInitializerAttribute(string initializerMethod) : Attribute
    {
        public string InitializerMethod { get; } = initializerMethod;
    }

    public static class ModManager
    {
        /// <summary>Loads a mod assembly and calls its initializer, as the game does at start.</summary>
        public static System.Reflection.Assembly Load(string path)
        {
            var assembly = System.Reflection.Assembly.LoadFrom(path);
            foreach (var type in assembly.GetTypes())
            {
                var attribute = (ModInitializerAttribute?)Attribute.GetCustomAttribute(type, typeof(ModInitializerAttribute));
                if (attribute == null) continue;
                var method = type.GetMethod(attribute.InitializerMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    ?? throw new MissingMethodException(type.FullName, attribute.InitializerMethod);
                method.Invoke(null, null);
            }
            return assembly;
        }
    }
}

namespace MegaCrit.Sts2.Core.Saves
{
    public class PrefsSave
    {
        public FastModeType FastMode { get; set; } = FastModeType.None;
    }

    public class SaveManager
    {
        public static SaveManager Instance { get; } = new();
        public PrefsSave PrefsSave { get; } = new();
    }
}

namespace MegaCrit.Sts2.Core.Saves.Runs
{
    /// <summary>Marks state that a run's save keeps.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SavedPropertyAttribute : Attribute;
}

namespace MegaCrit.Sts2.Core.TestSupport
{
    public static class TestMode
    {
        /// <summary>The stand-in always runs as the game's test mode: no sounds or effects.</summary>
        public static bool IsOff => false;
    }
}

namespace MegaCrit.Sts2.Core.Helpers
{
    public static class TaskHelper
    {
        public static Task RunSafely(Task task) => task;
    }
}

namespace MegaCrit.Sts2.Core.Factories
{
    public static class CardFactory
    {
        /// <summary>New owned copies of random picks from the cards (repeats allowed).</summary>
        public static IEnumerable<CardModel> GetForCombat(Player player, IEnumerable<CardModel> cards, int count, Rng rng)
        {
            var options = cards.Where(c => c.CanBeGeneratedInCombat).ToList();
            var result = new List<CardModel>();
            for (var i = 0; i < count && options.Count > 0; i++) result.Add(Own(options[rng.NextInt(options.Count)], player));
            return result;
        }

        /// <summary>New owned copies of distinct random picks from the cards.</summary>
        public static IEnumerable<CardModel> GetDistinctForCombat(Player player, IEnumerable<CardModel> cards, int count, Rng rng)
        {
            var options = cards.Where(c => c.CanBeGeneratedInCombat).Distinct().ToList();
            var result = new List<CardModel>();
            for (var i = 0; i < count && options.Count > 0; i++)
            {
                var pick = options[rng.NextInt(options.Count)];
                options.Remove(pick);
                result.Add(Own(pick, player));
            }
            return result;
        }

        private static CardModel Own(CardModel card, Player player) => player.Creature.CombatState!.CreateCard(card, player);
    }

    public static class PotionFactory
    {
        public static PotionModel CreateRandomPotionInCombat(Player player, Rng rng, IEnumerable<PotionModel>? blacklist = null)
        {
            var options = player.Character.PotionPool.AllPotions.Where(p => blacklist?.All(b => b.GetType() != p.GetType()) ?? true).ToList();
            return rng.NextItem(options)!.ToMutable();
        }
    }
}

namespace MegaCrit.Sts2.Core.Timeline
{
    public abstract class EpochModel : AbstractModel
    {
        public abstract override string Id { get; }
        public abstract EpochEra Era { get; }
        public abstract int EraPosition { get; }
        public abstract string StoryId { get; }
        public virtual EpochModel[] GetTimelineExpansion() => [];

        public override string ToString() => Id;
    }

    public abstract class StoryModel : AbstractModel
    {
        public abstract override string Id { get; }
        public abstract EpochModel[] Epochs { get; }
    }
}

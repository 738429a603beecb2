// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: runs (players,
// seeded random streams, rooms), the run's end as reported to progress (each boss won completes an
// act, and earns the character that act's epoch), and the progress itself (obtained epochs and
// per-character win counts, in memory for this process).
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Unlocks;

namespace MegaCrit.Sts2.Core.Random
{
    /// <summary>A seeded random stream; the same seed and name give the same numbers.</summary>
    public class Rng
    {
        private readonly System.Random _random;

        public Rng(int seed, string name)
        {
            var hash = seed;
            foreach (var c in name) hash = unchecked(hash * 31 + c);
            _random = new System.Random(hash);
        }

        public int NextInt(int maxExclusive = int.MaxValue) => _random.Next(maxExclusive);
        public int NextInt(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
        public double NextDouble() => _random.NextDouble();
        public float NextFloat(float max = 1f) => (float)_random.NextDouble() * max;

        public T? NextItem<T>(IEnumerable<T> items)
        {
            var list = items as IList<T> ?? items.ToList();
            return list.Count == 0 ? default : list[NextInt(list.Count)];
        }
    }
}

namespace MegaCrit.Sts2.Core.Extensions
{
    public static class ListExtensions
    {
        /// <summary>Shuffles the list in place with the given stream and returns it.</summary>
        public static List<T> StableShuffle<T>(this List<T> list, Rng rng)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = rng.NextInt(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
            return list;
        }
    }
}

namespace MegaCrit.Sts2.Core.Rooms
{
    public enum RoomType { Monster, Elite, Boss, Event, Shop, RestSite }

    public abstract class AbstractRoom
    {
        public abstract RoomType RoomType { get; }
    }

    public class CombatRoom(RoomType roomType) : AbstractRoom
    {
        public override RoomType RoomType { get; } = roomType;
    }
}

namespace MegaCrit.Sts2.Core.Runs
{
    public class RunRngSet(int seed)
    {
        public Rng CombatCardGeneration { get; } = new(seed, nameof(CombatCardGeneration));
        public Rng CombatPotionGeneration { get; } = new(seed, nameof(CombatPotionGeneration));
        public Rng CombatTargets { get; } = new(seed, nameof(CombatTargets));
        public Rng Shuffle { get; } = new(seed, nameof(Shuffle));
    }

    public interface IRunState
    {
        IReadOnlyList<Player> Players { get; }
        RunRngSet Rng { get; }
        int AscensionLevel { get; }
        CardMultiplayerConstraint CardMultiplayerConstraint { get; }
    }

    public class RunState : IRunState
    {
        internal readonly List<Player> _players = [];

        public RunState(int seed, int ascensionLevel)
        {
            Rng = new RunRngSet(seed);
            AscensionLevel = ascensionLevel;
        }

        public IReadOnlyList<Player> Players => _players;
        public RunRngSet Rng { get; }
        public int AscensionLevel { get; }
        public CardMultiplayerConstraint CardMultiplayerConstraint =>
            _players.Count > 1 ? CardMultiplayerConstraint.MultiplayerOnly : CardMultiplayerConstraint.SingleplayerOnly;
        public AbstractRoom? CurrentRoom { get; internal set; }
        public int EliteWins { get; private set; }
        public int BossWins { get; private set; }

        internal void RecordCombatWon(CombatRoom room)
        {
            if (room.RoomType == RoomType.Elite) EliteWins++;
            if (room.RoomType == RoomType.Boss) BossWins++;
        }
    }

    /// <summary>What the game reports when a run ends.</summary>
    public record RunSummary(CharacterModel Character, bool Won, int AscensionLevel, int EliteWins, int BossWins);

    /// <summary>Starts and ends runs and enters their combats.</summary>
    public static class RunManager
    {
        public static RunState? Current { get; private set; }

        /// <summary>Told of every run's end: the progress rules listen here.</summary>
        public static event Action<RunSummary>? RunEnded;

        /// <summary>Starts a run with one player per character, each with its starting deck, relics and gold.</summary>
        public static async Task<RunState> StartRun(int seed, int ascensionLevel, params CharacterModel[] characters)
        {
            var run = new RunState(seed, ascensionLevel);
            Current = run;
            foreach (var character in characters)
            {
                var player = new Player(character, run, UnlockState.Current);
                run._players.Add(player);
                foreach (var card in character.StartingDeck)
                {
                    var owned = card.IsMutable ? card : card.ToMutable();
                    owned.Owner = player;
                    player.Deck.Insert(owned, CardPilePosition.Bottom, null);
                }
            }
            foreach (var player in run._players)
                foreach (var relic in player.Character.StartingRelics)
                    await Commands.RelicCmd.Obtain(relic.IsMutable ? relic : relic.ToMutable(), player);
            return run;
        }

        /// <summary>Enters a combat room against the given monsters.</summary>
        public static Task<CombatManager> EnterCombat(RoomType roomType, params MonsterModel[] monsters)
        {
            var run = Current ?? throw new InvalidOperationException("No run has started.");
            var enemies = monsters.Select(m => m.CreateCreature());
            return CombatManager.Start(run, new CombatRoom(roomType), enemies);
        }

        /// <summary>Ends the current run (and its combat, if one is going) and reports it.</summary>
        public static void EndRun(bool won)
        {
            var run = Current ?? throw new InvalidOperationException("No run has started.");
            Current = null;
            CombatManager.Instance = null;
            foreach (var player in run.Players)
            {
                // Each boss won completes an act; the character gets the act epochs of the acts completed.
                for (var act = 1; act <= Math.Min(run.BossWins, 3); act++)
                    UnlockState.Current.ObtainEpoch($"{player.Character.Id}{act + 1}_EPOCH");
                var stats = UnlockState.Current.StatsFor(player.Character);
                stats.EliteWins += run.EliteWins;
                stats.BossWins += run.BossWins;
                RunEnded?.Invoke(new RunSummary(player.Character, won, run.AscensionLevel, stats.EliteWins, stats.BossWins));
            }
        }
    }
}

namespace MegaCrit.Sts2.Core.Unlocks
{
    /// <summary>A character's totals across runs.</summary>
    public class CharacterStats
    {
        public int EliteWins { get; set; }
        public int BossWins { get; set; }
    }

    /// <summary>The player's progress: the epochs obtained, as a save holds them.</summary>
    public class UnlockState
    {
        private readonly List<string> _epochs = [];
        private readonly Dictionary<string, CharacterStats> _stats = [];

        public static UnlockState Current { get; set; } = new();

        /// <summary>The obtained epochs' ids, in the order they were obtained.</summary>
        public IReadOnlyList<string> ObtainedEpochs => _epochs;

        public bool IsEpochObtained(string epochId) => _epochs.Contains(epochId);

        public bool ObtainEpoch(string epochId)
        {
            if (_epochs.Contains(epochId)) return false;
            _epochs.Add(epochId);
            return true;
        }

        public CharacterStats StatsFor(CharacterModel character)
        {
            if (!_stats.TryGetValue(character.Id, out var stats)) _stats[character.Id] = stats = new CharacterStats();
            return stats;
        }
    }
}

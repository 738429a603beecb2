// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: creatures,
// players, card piles, card plays and energy costs. The state here is real and changed by the
// commands in Commands.cs.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Extensions;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;

namespace MegaCrit.Sts2.Core.Entities.Cards
{
    public class CardPile
    {
        private readonly List<CardModel> _cards = [];

        public CardPile(PileType type) => Type = type;

        public PileType Type { get; }
        public IReadOnlyList<CardModel> Cards => _cards;

        internal void Insert(CardModel card, CardPilePosition position, Random.Rng? rng)
        {
            card.Pile?.Remove(card);
            switch (position)
            {
                case CardPilePosition.Top: _cards.Insert(0, card); break;
                case CardPilePosition.Random: _cards.Insert(rng?.NextInt(_cards.Count + 1) ?? _cards.Count, card); break;
                default: _cards.Add(card); break;
            }
            card.Pile = this;
        }

        internal void InsertAt(CardModel card, int index)
        {
            card.Pile?.Remove(card);
            _cards.Insert(Math.Clamp(index, 0, _cards.Count), card);
            card.Pile = this;
        }

        internal void Remove(CardModel card)
        {
            _cards.Remove(card);
            if (card.Pile == this) card.Pile = null;
        }

        internal void Shuffle(Random.Rng rng) => _cards.StableShuffle(rng);

        public override string ToString() => string.Join(", ", _cards);
    }

    public static class PileTypeExtensions
    {
        public static CardPile GetPile(this PileType pileType, Player player) => player.GetPile(pileType);
    }

    public class CardPlay
    {
        public required CardModel Card { get; init; }
        public required Creature? Target { get; init; }
        public AutoPlayType AutoPlayType { get; init; }
        public int Round { get; init; }
    }

    /// <summary>Where a card landed when added to a pile.</summary>
    public readonly struct CardPileAddResult
    {
        public CardPileAddResult(CardModel card, PileType pileType)
        {
            Card = card;
            PileType = pileType;
        }

        public CardModel Card { get; }
        public PileType PileType { get; }

        public static implicit operator CardModel(CardPileAddResult result) => result.Card;
    }

    /// <summary>A card's energy cost with its upgrade and its this-combat and this-turn changes.</summary>
    public sealed class CardEnergyCost
    {
        private readonly CardModel _card;
        private int? _combatCost, _turnCost;
        private int _combatAdd, _turnAdd;
        private bool _turnUntilPlayed;

        internal CardEnergyCost(CardModel card, int canonical)
        {
            _card = card;
            Canonical = canonical;
        }

        public int Canonical { get; private set; }

        /// <summary>The cost before hooks: canonical, then this combat's change, then this turn's.</summary>
        public int Current
        {
            get
            {
                var cost = (_combatCost ?? Canonical) + _combatAdd;
                cost = (_turnCost ?? cost) + _turnAdd;
                return Math.Max(0, cost);
            }
        }

        /// <summary>The cost paid in combat, after every listener's cost change.</summary>
        public int GetWithModifiers() => _card.CombatState == null ? Current : Hook.ModifyEnergyCost(_card, Current);

        public void UpgradeBy(int addend) => Canonical += addend;
        public void SetThisCombat(int cost) => _combatCost = cost;
        public void SetThisTurn(int cost, bool reduceOnly = false) => _turnCost = reduceOnly ? Math.Min(Current, cost) : cost;

        public void SetThisTurnOrUntilPlayed(int cost, bool reduceOnly = false)
        {
            SetThisTurn(cost, reduceOnly);
            _turnUntilPlayed = true;
        }

        public void AddThisTurn(int amount, bool reduceOnly = false)
        {
            if (!reduceOnly || amount < 0) _turnAdd += amount;
        }

        public void AddThisCombat(int amount, bool reduceOnly = false)
        {
            if (!reduceOnly || amount < 0) _combatAdd += amount;
        }

        internal void EndTurn()
        {
            _turnCost = null;
            _turnAdd = 0;
            _turnUntilPlayed = false;
        }

        internal void Played()
        {
            if (!_turnUntilPlayed) return;
            _turnCost = null;
            _turnUntilPlayed = false;
        }

        internal CardEnergyCost CopyFor(CardModel card) => new(card, Canonical)
        {
            _combatCost = _combatCost, _turnCost = _turnCost, _combatAdd = _combatAdd, _turnAdd = _turnAdd,
            _turnUntilPlayed = _turnUntilPlayed
        };
    }
}

namespace MegaCrit.Sts2.Core.Entities.Creatures
{
    using MegaCrit.Sts2.Core.Entities.Cards;

    public class Creature
    {
        internal readonly List<PowerModel> _powers = [];

        public Creature(string name, int maxHp, CombatSide side)
        {
            Name = name;
            MaxHp = maxHp;
            CurrentHp = maxHp;
            Side = side;
        }

        public string Name { get; }
        public int CurrentHp { get; internal set; }
        public int MaxHp { get; internal set; }
        public int Block { get; internal set; }
        public CombatSide Side { get; internal set; }
        public Player? Player { get; internal set; }
        public MonsterModel? Monster { get; internal set; }
        public ICombatState? CombatState { get; internal set; }
        public bool HasEscaped { get; internal set; }
        public bool IsStunned { get; internal set; }
        public IReadOnlyList<PowerModel> Powers => _powers;
        public IReadOnlyList<Creature> Pets => [];
        public bool IsAlive => CurrentHp > 0 && !HasEscaped;
        public bool IsDead => !IsAlive;

        public T? GetPower<T>() where T : PowerModel => _powers.OfType<T>().FirstOrDefault();
        public bool HasPower<T>() where T : PowerModel => GetPower<T>() != null;
        public int GetPowerAmount<T>() where T : PowerModel => GetPower<T>()?.Amount ?? 0;
        public PowerModel? GetPower(Type type) => _powers.FirstOrDefault(p => p.GetType() == type);

        public override string ToString() => Name;
    }

    public class DamageResult
    {
        public required Creature Target { get; init; }
        public int BlockedDamage { get; init; }
        public int UnblockedDamage { get; init; }
        public bool WasKilled { get; init; }
    }
}

namespace MegaCrit.Sts2.Core.Entities.Players
{
    using MegaCrit.Sts2.Core.Entities.Cards;
    using MegaCrit.Sts2.Core.Entities.Creatures;

    public class Player
    {
        internal readonly List<RelicModel> _relics = [];
        internal readonly List<PotionModel> _potions = [];

        public Player(CharacterModel character, IRunState runState, UnlockState unlockState)
        {
            Character = character;
            RunState = runState;
            UnlockState = unlockState;
            Creature = new Creature(character.GetType().Name, character.StartingHp, CombatSide.Player) { Player = this };
            Gold = character.StartingGold;
        }

        public CharacterModel Character { get; }
        public Creature Creature { get; }
        public IRunState RunState { get; }
        public UnlockState UnlockState { get; }
        public PlayerCombatState? PlayerCombatState { get; internal set; }
        public CardPile Deck { get; } = new(PileType.Deck);
        public IReadOnlyList<RelicModel> Relics => _relics;
        public IReadOnlyList<PotionModel> Potions => _potions;
        public int MaxPotionCount { get; internal set; } = 3;
        public int Gold { get; internal set; }
        public int BaseMaxEnergy { get; internal set; } = 3;

        public T? GetRelic<T>() where T : RelicModel => _relics.OfType<T>().FirstOrDefault();

        public CardPile GetPile(PileType pileType) => pileType == PileType.Deck
            ? Deck
            : PlayerCombatState?.GetPile(pileType) ?? new CardPile(pileType);

        public override string ToString() => Character.ToString();
    }

    public class PlayerCombatState
    {
        public CardPile Draw { get; } = new(PileType.Draw);
        public CardPile Hand { get; } = new(PileType.Hand);
        public CardPile Discard { get; } = new(PileType.Discard);
        public CardPile Exhaust { get; } = new(PileType.Exhaust);
        public CardPile Play { get; } = new(PileType.Play);
        public int Energy { get; internal set; }
        public int MaxEnergy { get; internal set; }

        public IEnumerable<CardPile> Piles => [Hand, Draw, Discard, Exhaust, Play];
        public IEnumerable<CardModel> AllCards => Piles.SelectMany(p => p.Cards);

        public CardPile GetPile(PileType type) => type switch
        {
            PileType.Draw => Draw,
            PileType.Hand => Hand,
            PileType.Discard => Discard,
            PileType.Exhaust => Exhaust,
            _ => Play
        };
    }
}

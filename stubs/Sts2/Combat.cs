// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the combat state
// and the turn flow that drives it (player turn start, plays, turn end, enemy turn, extra turns, end
// of combat), with the history of finished card plays.
using MegaCrit.Sts2.Core.Combat.History;
using MegaCrit.Sts2.Core.Combat.History.Entries;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Combat
{
    public interface ICombatState
    {
        CombatSide CurrentSide { get; }
        int Round { get; }
        IReadOnlyList<Player> Players { get; }
        IReadOnlyList<Creature> Creatures { get; }
        IReadOnlyList<Creature> Enemies { get; }
        IReadOnlyList<Creature> HittableEnemies { get; }
        T CreateCard<T>(Player owner) where T : CardModel;
        CardModel CreateCard(CardModel canonicalCard, Player owner);
    }

    public class CombatState : ICombatState
    {
        internal readonly List<Player> _players;
        internal readonly List<Creature> _enemies;

        public CombatState(IEnumerable<Player> players, IEnumerable<Creature> enemies)
        {
            _players = players.ToList();
            _enemies = enemies.ToList();
            foreach (var creature in Creatures) creature.CombatState = this;
        }

        public CombatSide CurrentSide { get; internal set; } = CombatSide.Player;
        public int Round { get; internal set; }
        public IReadOnlyList<Player> Players => _players;
        public IReadOnlyList<Creature> Enemies => _enemies;
        public IReadOnlyList<Creature> Creatures => _players.Select(p => p.Creature).Concat(_enemies).ToList();
        public IReadOnlyList<Creature> HittableEnemies => _enemies.Where(e => e.IsAlive).ToList();

        public T CreateCard<T>(Player owner) where T : CardModel => (T)CreateCard(ModelDb.Card<T>(), owner);

        public CardModel CreateCard(CardModel canonicalCard, Player owner)
        {
            var card = canonicalCard.ToMutable();
            card.Owner = owner;
            return card;
        }
    }

    /// <summary>Runs one combat: turn flow for both sides, card plays and the end of the combat.</summary>
    public class CombatManager
    {
        private static readonly PlayerChoiceContext Context = new ThrowingPlayerChoiceContext();

        public static CombatManager? Instance { get; internal set; }

        public CombatManager(CombatState state, CombatRoom room)
        {
            State = state;
            Room = room;
        }

        public CombatState State { get; }
        public CombatRoom Room { get; }
        public CombatHistory History { get; } = new();
        public bool IsOver { get; private set; }
        public bool IsOverOrEnding => IsOver;
        public bool IsWon => IsOver && State.HittableEnemies.Count == 0;

        /// <summary>Sets up each player's piles from the run deck, enters the room and starts turn 1.</summary>
        public static async Task<CombatManager> Start(RunState run, CombatRoom room, IEnumerable<Creature> enemies)
        {
            var state = new CombatState(run.Players, enemies);
            var manager = new CombatManager(state, room);
            Instance = manager;
            run.CurrentRoom = room;
            foreach (var player in run.Players)
            {
                player.Creature.Block = 0;
                player.PlayerCombatState = new PlayerCombatState();
                foreach (var deckCard in player.Deck.Cards)
                {
                    var card = deckCard.CreateClone();
                    player.PlayerCombatState.Draw.Insert(card, CardPilePosition.Bottom, null);
                }
                player.PlayerCombatState.Draw.Shuffle(run.Rng.Shuffle);
                var innate = player.PlayerCombatState.Draw.Cards.Where(c => c.Keywords.Contains(CardKeyword.Innate)).ToList();
                foreach (var card in innate) player.PlayerCombatState.Draw.Insert(card, CardPilePosition.Top, null);
            }
            await Hook.AfterRoomEntered(room);
            await Hook.BeforeCombatStartLate();
            await manager.StartPlayerTurn();
            return manager;
        }

        private IEnumerable<Creature> PlayerCreatures => State.Players.Select(p => p.Creature);

        public async Task StartPlayerTurn()
        {
            State.Round++;
            State.CurrentSide = CombatSide.Player;
            foreach (var player in State.Players) player.Creature.Block = 0;
            await Hook.AfterSideTurnStart(CombatSide.Player, PlayerCreatures.ToList(), State);
            foreach (var player in State.Players)
            {
                var combat = player.PlayerCombatState!;
                combat.MaxEnergy = Hook.ModifyMaxEnergy(player, player.BaseMaxEnergy);
                combat.Energy = combat.MaxEnergy;
                await CardPileCmd.Draw(Context, 5, player, true);
            }
            foreach (var player in State.Players) await Hook.AfterPlayerTurnStart(Context, player);
            await CheckEnd();
        }

        /// <summary>Why a card can't be played now, or null when it can.</summary>
        public string? WhyUnplayable(CardModel card, Creature? target)
        {
            if (IsOver) return "the combat is over";
            if (State.CurrentSide != CombatSide.Player) return "it is not your turn";
            if (card.Pile?.Type != PileType.Hand) return "the card is not in hand";
            if (card.Keywords.Contains(CardKeyword.Unplayable)) return "the card is Unplayable";
            if (!card.MeetsPlayCondition) return "the card's condition is not met";
            if (!Hook.ShouldPlay(card, AutoPlayType.None)) return "something stops the play";
            if (!card.IsEnergyCostX && card.EnergyCost.GetWithModifiers() > card.Owner.PlayerCombatState!.Energy) return "not enough energy";
            if (card.TargetType is TargetType.AnyEnemy && (target == null || target.Side != CombatSide.Enemy || !target.IsAlive)) return "it needs a living enemy target";
            if (card.TargetType is TargetType.AnyAlly && (target == null || target.Side != CombatSide.Player || !target.IsAlive)) return "it needs an ally target";
            return null;
        }

        /// <summary>Plays a hand card as the player does: checks it, pays its energy and resolves it.</summary>
        public async Task<bool> PlayCard(CardModel card, Creature? target)
        {
            if (WhyUnplayable(card, target) != null) return false;
            var combat = card.Owner.PlayerCombatState!;
            if (card.IsEnergyCostX)
            {
                card.EnergyXValue = combat.Energy;
                combat.Energy = 0;
            }
            else
            {
                combat.Energy -= card.EnergyCost.GetWithModifiers();
            }
            await Resolve(card, target, AutoPlayType.None);
            return true;
        }

        internal async Task Resolve(CardModel card, Creature? target, AutoPlayType type)
        {
            var combat = card.Owner.PlayerCombatState!;
            combat.Play.Insert(card, CardPilePosition.Bottom, null);
            var play = new CardPlay { Card = card, Target = target, AutoPlayType = type, Round = State.Round };
            card.DynamicVars.Update(card, target);
            await card.OnEnqueuePlayVfx(target);
            await Hook.BeforeCardPlayed(play);
            await card.InvokeOnPlay(Context, play);
            card.EnergyCost.Played();
            if (card.Pile == combat.Play)
            {
                if (card.Keywords.Contains(CardKeyword.Exhaust)) await CardCmd.Exhaust(Context, card);
                else if (card.Type == CardType.Power) combat.Play.Remove(card);
                else combat.Discard.Insert(card, CardPilePosition.Bottom, null);
            }
            History.Add(new CardPlayFinishedEntry(play, State.Round));
            await Hook.AfterCardPlayed(Context, play);
            await CheckEnd();
        }

        /// <summary>Ends the player turn, then runs the enemy turn (or an extra turn) and starts the next.</summary>
        public async Task EndTurn()
        {
            if (IsOver) return;
            var players = PlayerCreatures.ToList();
            await Hook.BeforeSideTurnEnd(Context, CombatSide.Player, players);
            foreach (var player in State.Players)
            {
                var combat = player.PlayerCombatState!;
                foreach (var card in combat.Hand.Cards.ToList())
                    if (card.HasTurnEndInHandEffect && card.Pile == combat.Hand) await card.InvokeOnTurnEndInHand(Context);
                foreach (var card in combat.Hand.Cards.ToList())
                {
                    if (card.Keywords.Contains(CardKeyword.Ethereal)) await CardCmd.Exhaust(Context, card, causedByEthereal: true);
                    else if (!card.Keywords.Contains(CardKeyword.Retain)) combat.Discard.Insert(card, CardPilePosition.Bottom, null);
                }
                foreach (var card in combat.AllCards) card.EnergyCost.EndTurn();
            }
            await Hook.AfterSideTurnEnd(Context, CombatSide.Player, players);
            if (await CheckEnd()) return;

            var extraTurn = State.Players.FirstOrDefault(Hook.ShouldTakeExtraTurn);
            if (extraTurn != null)
            {
                await Hook.AfterTakingExtraTurn(extraTurn);
                await StartPlayerTurn();
                return;
            }

            await EnemyTurn();
            if (!IsOver) await StartPlayerTurn();
        }

        private async Task EnemyTurn()
        {
            State.CurrentSide = CombatSide.Enemy;
            var enemies = State.HittableEnemies;
            foreach (var enemy in enemies) enemy.Block = 0;
            await Hook.AfterSideTurnStart(CombatSide.Enemy, enemies, State);
            foreach (var enemy in enemies)
            {
                if (IsOver || !enemy.IsAlive) continue;
                if (enemy.IsStunned)
                {
                    enemy.IsStunned = false;
                    continue;
                }
                foreach (var intent in enemy.Monster?.NextMove?.Intents ?? [])
                {
                    // Only attack intents act in this stub: each hit goes to the first living
                    // player, and the rest of the monster's move, such as block, buffs or debuffs,
                    // is skipped, unlike the game, where the monster carries out its whole move.
                    if (intent is not AttackIntent attack) continue;
                    for (var hit = 0; hit < attack.Hits && !IsOver; hit++)
                    {
                        var target = State.Players.Select(p => p.Creature).FirstOrDefault(c => c.IsAlive);
                        if (target == null) break;
                        await CreatureCmd.Damage(Context, target, attack.Damage, ValueProp.Move, enemy, null);
                        await CheckEnd();
                    }
                }
            }
            if (IsOver) return;
            await Hook.BeforeSideTurnEnd(Context, CombatSide.Enemy, enemies);
            await Hook.AfterSideTurnEnd(Context, CombatSide.Enemy, enemies);
            await CheckEnd();
        }

        /// <summary>Ends the combat once no hittable enemy is left, or every player is dead.</summary>
        public async Task<bool> CheckEnd()
        {
            if (IsOver) return true;
            var won = State.HittableEnemies.Count == 0;
            var lost = State.Players.All(p => p.Creature.IsDead);
            if (!won && !lost) return false;
            IsOver = true;
            if (won)
            {
                RunManager.Current?.RecordCombatWon(Room);
                await Hook.AfterCombatEnd(Room);
            }
            foreach (var player in State.Players)
            {
                player.Creature._powers.Clear();
                player.Creature.Block = 0;
            }
            return true;
        }
    }
}

namespace MegaCrit.Sts2.Core.Combat.History
{
    public abstract class CombatHistoryEntry(int round)
    {
        public int Round { get; } = round;
        public bool HappenedThisTurn(ICombatState? state) => state != null && state.Round == Round;
    }

    public class CombatHistory
    {
        private readonly List<CombatHistoryEntry> _entries = [];

        public IReadOnlyList<CombatHistoryEntry> Entries => _entries;
        public IEnumerable<CardPlayFinishedEntry> CardPlaysFinished => _entries.OfType<CardPlayFinishedEntry>();
        internal void Add(CombatHistoryEntry entry) => _entries.Add(entry);
    }
}

namespace MegaCrit.Sts2.Core.Combat.History.Entries
{
    public class CardPlayFinishedEntry(CardPlay cardPlay, int round) : CombatHistoryEntry(round)
    {
        public CardPlay CardPlay { get; } = cardPlay;
    }
}

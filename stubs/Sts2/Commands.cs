// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the commands
// that change the game's state, each calling the hooks that follow it. Visual and audio commands do
// nothing. Where the mod calls a command in more than one form, each form is taken.
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Commands
{
    public static class Cmd
    {
        public static Task Wait(float seconds, bool ignoreCombatEnd = false) => Task.CompletedTask;
    }

    public static class SfxCmd
    {
        public static void Play(string sfx, float volume = 1f) { }
    }

    public static class VfxCmd
    {
        public static void PlayFullScreenInCombat(string path, Creature? spawner) { }
        public static void PlayOnCreatureCenter(Creature target, string path) { }
    }

    public static class PowerCmd
    {
        /// <summary>
        /// Adds <paramref name="amount"/> of T to <paramref name="creature"/>; the fourth argument is
        /// the creature that applies it. A Counter power at 0 is removed (Strength may go negative).
        /// </summary>
        public static async Task<T?> Apply<T>(PlayerChoiceContext choiceContext, Creature creature, decimal amount, Creature? target, CardModel? cardSource, bool silent = false)
            where T : PowerModel =>
            (T?)await Apply(choiceContext, ModelDb.Power<T>(), creature, amount, target, cardSource, silent);

        public static async Task<PowerModel?> Apply(PlayerChoiceContext choiceContext, PowerModel power, Creature target, decimal amount, Creature? applier, CardModel? cardSource, bool silent = false)
        {
            if (target.IsDead) return null;
            var delta = (int)amount;
            var existing = target.GetPower(power.GetType());
            if (existing == null)
            {
                if (delta == 0 || (delta < 0 && !power.AllowNegative)) return null;
                existing = power.ToMutable();
                existing.Owner = target;
                existing.Applier = applier;
                existing.Amount = existing.StackType == PowerStackType.Single ? 1 : delta;
                target._powers.Add(existing);
            }
            else if (existing.StackType == PowerStackType.Counter)
            {
                existing.Amount += delta;
            }
            await Hook.AfterPowerAmountChanged(choiceContext, existing, delta, applier, cardSource);
            if (existing.Amount == 0 || (existing.Amount < 0 && !existing.AllowNegative)) await Remove(existing);
            return existing;
        }

        public static async Task Remove(PowerModel? power)
        {
            if (power == null || !power.Owner._powers.Remove(power)) return;
            await power.AfterRemoved(power.Owner);
        }

        public static Task Remove<T>(Creature creature) where T : PowerModel => Remove(creature.GetPower<T>());

        public static Task Decrement(PowerModel power) =>
            Apply(new ThrowingPlayerChoiceContext(), power, power.Owner, -1, null, null);
    }

    public static class CreatureCmd
    {
        public static Task TriggerAnim(Creature creature, string triggerName, float waitTime) => Task.CompletedTask;
        public static Task TriggerAnim(Creature creature, string attackAnimState, float delay, bool _ = false) => Task.CompletedTask;

        public static Task<IEnumerable<DamageResult>> Damage(PlayerChoiceContext choiceContext, Creature target, decimal amount, ValueProp props, CardModel? cardSource) =>
            Damage(choiceContext, target, amount, props, cardSource?.Owner?.Creature, cardSource);

        /// <summary>
        /// Deals damage: an enemy attack on a covered creature goes to its interceptor, then modifiers for
        /// powered attacks, then block (unless Unblockable), then HP.
        /// </summary>
        public static async Task<IEnumerable<DamageResult>> Damage(PlayerChoiceContext choiceContext, Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
        {
            target = CoveredPower.Redirect(target, props, dealer);
            if (target.IsDead) return [];
            var damage = Hook.ModifyDamage(target, amount, props, dealer, cardSource);
            await Hook.BeforeDamageReceived(choiceContext, target, damage, props, dealer, cardSource);
            var blocked = props.HasFlag(ValueProp.Unblockable) ? 0 : Math.Min(target.Block, damage);
            target.Block -= blocked;
            var unblocked = Math.Min(target.CurrentHp, damage - blocked);
            target.CurrentHp -= unblocked;
            var result = new DamageResult { Target = target, BlockedDamage = blocked, UnblockedDamage = unblocked, WasKilled = target.CurrentHp <= 0 };
            await Hook.AfterDamageReceived(choiceContext, target, result, props, dealer, cardSource);
            if (result.WasKilled) await Die(choiceContext, target);
            return [result];
        }

        internal static async Task Die(PlayerChoiceContext choiceContext, Creature creature)
        {
            await Hook.AfterDeath(choiceContext, creature);
            if (creature.Side == CombatSide.Enemy) creature._powers.Clear();
            if (CombatManager.Instance is { } combat) await combat.CheckEnd();
        }

        public static async Task<decimal> GainBlock(Creature creature, BlockVar blockVar, CardPlay? cardPlay, bool fast = false) =>
            await GainBlock(creature, blockVar.BaseValue, blockVar.Props, cardPlay, fast);

        /// <summary>Gains block; Frail takes a quarter off block from moves.</summary>
        public static Task<decimal> GainBlock(Creature creature, decimal amount, ValueProp props, CardPlay? cardPlay, bool fast = false)
        {
            if (props.IsPoweredAttack() && creature.HasPower<FrailPower>()) amount *= 0.75m;
            var gained = Math.Max(0, (int)Math.Floor(amount));
            creature.Block += gained;
            return Task.FromResult((decimal)gained);
        }

        public static Task LoseBlock(Creature creature, decimal amount)
        {
            creature.Block = Math.Max(0, creature.Block - (int)amount);
            return Task.CompletedTask;
        }

        public static Task Heal(Creature creature, decimal amount, bool playAnim = true)
        {
            if (creature.IsAlive) creature.CurrentHp = Math.Min(creature.MaxHp, creature.CurrentHp + Math.Max(0, (int)amount));
            return Task.CompletedTask;
        }

        public static Task GainMaxHp(Creature creature, decimal amount)
        {
            creature.MaxHp += (int)amount;
            creature.CurrentHp += (int)amount;
            return Task.CompletedTask;
        }

        public static Task LoseMaxHp(PlayerChoiceContext choiceContext, Creature creature, decimal amount, bool isFromCard)
        {
            creature.MaxHp = Math.Max(1, creature.MaxHp - (int)amount);
            creature.CurrentHp = Math.Min(creature.CurrentHp, creature.MaxHp);
            return Task.CompletedTask;
        }

        public static Task Stun(Creature creature, string? nextMoveId = null)
        {
            creature.IsStunned = true;
            return Task.CompletedTask;
        }

        public static async Task Escape(Creature creature, bool removeCreatureNode = true)
        {
            creature.HasEscaped = true;
            if (CombatManager.Instance is { } combat) await combat.CheckEnd();
        }
    }

    public static class PlayerCmd
    {
        public static Task GainEnergy(decimal amount, Player player)
        {
            if (player.PlayerCombatState != null) player.PlayerCombatState.Energy += (int)amount;
            return Task.CompletedTask;
        }

        public static Task GainGold(decimal amount, Player player, bool wasStolenBack = false)
        {
            player.Gold += (int)amount;
            return Task.CompletedTask;
        }

        public static Task LoseGold(decimal amount, Player player, GoldLossType goldLossType = GoldLossType.Lost)
        {
            player.Gold = Math.Max(0, player.Gold - (int)amount);
            return Task.CompletedTask;
        }
    }

    public static class RelicCmd
    {
        public static Task<T> Obtain<T>(Player player) where T : RelicModel => Obtain((T)ModelDb.Relic<T>().ToMutable(), player);

        public static async Task<T> Obtain<T>(T relic, Player player) where T : RelicModel
        {
            relic.Owner = player;
            player._relics.Add(relic);
            await relic.AfterObtained();
            return relic;
        }
    }

    public static class PotionCmd
    {
        public static Task<PotionProcureResult> TryToProcure<T>(Player player) where T : PotionModel =>
            TryToProcure(ModelDb.Potion<T>().ToMutable(), player);

        public static Task<PotionProcureResult> TryToProcure(PotionModel potion, Player player, int slotIndex = -1)
        {
            if (player.Potions.Count >= player.MaxPotionCount) return Task.FromResult(PotionProcureResult.NoSlot);
            if (!potion.IsMutable) potion = potion.ToMutable();
            potion.Owner = player;
            player._potions.Add(potion);
            return Task.FromResult(PotionProcureResult.Success);
        }

        /// <summary>Uses a potion from the belt: it takes effect, then leaves the belt.</summary>
        public static async Task<bool> Use(PotionModel potion, Creature? target)
        {
            var combat = CombatManager.Instance;
            var inCombat = combat is { IsOver: false };
            if (potion.Usage == PotionUsage.CombatOnly && !inCombat) return false;
            potion.Owner._potions.Remove(potion);
            await potion.InvokeOnUse(new ThrowingPlayerChoiceContext(), target);
            if (inCombat) await combat!.CheckEnd();
            return true;
        }
    }

    public static class CardCmd
    {
        public static void ApplyKeyword(CardModel card, params CardKeyword[] keywords)
        {
            foreach (var keyword in keywords) card.AddKeyword(keyword);
        }

        public static void RemoveKeyword(CardModel card, params CardKeyword[] keywords)
        {
            foreach (var keyword in keywords) card.RemoveKeyword(keyword);
        }

        public static void Upgrade(CardModel card, CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) => card.Upgrade();

        public static void PreviewCardPileAdd(CardPileAddResult result, float time = 1.2f, CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) { }
        public static void PreviewCardPileAdd(CardModel card, float time = 1.2f, CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) { }
        public static void PreviewCardPileAdd(IEnumerable<CardPileAddResult> results, float time = 1.2f, CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) { }

        public static Task Discard(PlayerChoiceContext choiceContext, CardModel card)
        {
            card.Owner.PlayerCombatState?.Discard.Insert(card, CardPilePosition.Bottom, null);
            return Task.CompletedTask;
        }

        public static async Task Discard(PlayerChoiceContext choiceContext, IEnumerable<CardModel> cards)
        {
            foreach (var card in cards.ToList()) await Discard(choiceContext, card);
        }

        public static async Task Exhaust(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal = false, bool skipVisuals = false, bool causedByPlay = false)
        {
            var combat = card.Owner.PlayerCombatState;
            if (combat == null || card.Pile == combat.Exhaust) return;
            combat.Exhaust.Insert(card, CardPilePosition.Bottom, null);
            await Hook.AfterCardExhausted(choiceContext, card, causedByEthereal);
        }

        /// <summary>Puts the replacement where the original was and takes the original out of combat.</summary>
        public static async Task<CardPileAddResult?> Transform(CardModel original, CardModel replacement, CardPreviewStyle style = CardPreviewStyle.HorizontalLayout)
        {
            var pile = original.Pile;
            if (pile == null) return null;
            var index = pile.Cards.ToList().IndexOf(original);
            pile.Remove(original);
            replacement.Owner = original.Owner;
            pile.InsertAt(replacement, index);
            if (pile.Type != PileType.Deck) await Hook.AfterCardEnteredCombat(replacement);
            var result = new CardPileAddResult(replacement, pile.Type);
            return result;
        }

        /// <summary>Plays a card for free, without the player: no energy is paid.</summary>
        public static async Task AutoPlay(PlayerChoiceContext choiceContext, CardModel card, Creature? target, AutoPlayType type = AutoPlayType.Default, bool skipXCapture = false, bool skipCardPileVisuals = false)
        {
            var combat = CombatManager.Instance;
            if (combat == null || combat.IsOver || !Hook.ShouldPlay(card, type)) return;
            if (card.TargetType == TargetType.AnyEnemy && target == null) target = card.Owner.RunState.Rng.CombatTargets.NextItem(combat.State.HittableEnemies);
            await combat.Resolve(card, target, type);
        }
    }

    public static class CardPileCmd
    {
        public static async Task<CardPileAddResult> Add(CardModel card, PileType newPileType, CardPilePosition position = CardPilePosition.Bottom, AbstractModel? clonedBy = null, bool skipVisuals = false)
        {
            var wasInCombat = card.Pile != null && card.Pile.Type != PileType.Deck;
            var pile = card.Owner.GetPile(newPileType);
            pile.Insert(card, position, card.Owner.RunState.Rng.Shuffle);
            if (!wasInCombat && newPileType != PileType.Deck && card.Owner.PlayerCombatState != null)
                await Hook.AfterCardEnteredCombat(card);
            return new CardPileAddResult(card, newPileType);
        }

        public static async Task<IReadOnlyList<CardPileAddResult>> Add(IEnumerable<CardModel> cards, PileType newPileType, CardPilePosition position = CardPilePosition.Bottom, AbstractModel? clonedBy = null, bool skipVisuals = false)
        {
            var results = new List<CardPileAddResult>();
            foreach (var card in cards.ToList()) results.Add(await Add(card, newPileType, position, clonedBy, skipVisuals));
            return results;
        }

        public static Task<CardPileAddResult> AddGeneratedCardToCombat(CardModel card, PileType newPileType, Player? creator, CardPilePosition position = CardPilePosition.Bottom)
        {
            if (creator != null && card.Owner == null) card.Owner = creator;
            return Add(card, newPileType, position);
        }

        /// <summary>Creates <paramref name="count"/> new T for each target's player and adds them to a pile.</summary>
        public static async Task AddToCombatAndPreview<T>(IEnumerable<Creature> targets, PileType pileType, int count, Player? creator, CardPilePosition position = CardPilePosition.Bottom)
            where T : CardModel
        {
            foreach (var player in targets.Select(t => t.Player).OfType<Player>().ToList())
                for (var i = 0; i < count; i++)
                {
                    await Add(player.Creature.CombatState!.CreateCard<T>(player), pileType, position);
                }
        }

        /// <summary>Draws from the top of the draw pile, shuffling the discard pile in when it runs out.</summary>
        public static async Task<IEnumerable<CardModel>> Draw(PlayerChoiceContext choiceContext, decimal count, Player player, bool fromHandDraw = false)
        {
            var combat = player.PlayerCombatState;
            var drawn = new List<CardModel>();
            if (combat == null) return drawn;
            for (var i = 0; i < (int)count; i++)
            {
                if (combat.Draw.Cards.Count == 0) await Shuffle(choiceContext, player);
                if (combat.Draw.Cards.Count == 0) break;
                var card = combat.Draw.Cards[0];
                // This stub checks no hand-size limit, so the hand can grow without bound. In the
                // game, drawing stops once the hand is full at 10 cards.
                combat.Hand.Insert(card, CardPilePosition.Bottom, null);
                drawn.Add(card);
                await Hook.AfterCardDrawn(choiceContext, card, fromHandDraw);
            }
            return drawn;
        }

        /// <summary>Shuffles the discard pile into the draw pile.</summary>
        public static Task Shuffle(PlayerChoiceContext choiceContext, Player player)
        {
            var combat = player.PlayerCombatState;
            if (combat == null) return Task.CompletedTask;
            foreach (var card in combat.Discard.Cards.ToList()) combat.Draw.Insert(card, CardPilePosition.Bottom, null);
            combat.Draw.Shuffle(player.RunState.Rng.Shuffle);
            return Task.CompletedTask;
        }
    }

    public static class DamageCmd
    {
        public static Builders.AttackCommand Attack(decimal damagePerHit) => new(damagePerHit, null);
        public static Builders.AttackCommand Attack(CalculatedDamageVar calculatedDamageVar) => new(0m, calculatedDamageVar);
    }
}

namespace MegaCrit.Sts2.Core.Commands.Builders
{
    /// <summary>An attack: hits of damage from a card (a powered move) at one or all targets.</summary>
    public class AttackCommand
    {
        private readonly decimal _damagePerHit;
        private readonly CalculatedDamageVar? _calculated;
        private readonly List<Creature> _targets = [];
        private CardModel? _card;
        private int _hitCount = 1;
        private ICombatState? _allOpponentsOf;
        private Func<Task>? _beforeDamage;

        internal AttackCommand(decimal damagePerHit, CalculatedDamageVar? calculated)
        {
            _damagePerHit = damagePerHit;
            _calculated = calculated;
        }

        public AttackCommand FromCard(CardModel card)
        {
            _card = card;
            return this;
        }

        public AttackCommand Targeting(Creature target)
        {
            _targets.Add(target);
            return this;
        }

        public AttackCommand TargetingAllOpponents(ICombatState? combatState)
        {
            _allOpponentsOf = combatState;
            return this;
        }

        public AttackCommand WithHitCount(int hitCount)
        {
            _hitCount = hitCount;
            return this;
        }

        public AttackCommand WithHitFx(string? vfx = null, string? color = null, string? sfx = null) => this;

        public AttackCommand BeforeDamage(Func<Task> beforeDamage)
        {
            _beforeDamage = beforeDamage;
            return this;
        }

        public async Task<IEnumerable<DamageResult>> Execute(PlayerChoiceContext choiceContext)
        {
            var results = new List<DamageResult>();
            var dealer = _card?.Owner?.Creature;
            if (_beforeDamage != null) await _beforeDamage();
            for (var hit = 0; hit < _hitCount; hit++)
            {
                var targets = _allOpponentsOf != null ? _allOpponentsOf.HittableEnemies : _targets.Where(t => t.IsAlive).ToList();
                foreach (var target in targets)
                {
                    var amount = _calculated?.Calculate(target) ?? _damagePerHit;
                    results.AddRange(await CreatureCmd.Damage(choiceContext, target, amount, ValueProp.Move, dealer, _card));
                }
            }
            return results;
        }
    }
}

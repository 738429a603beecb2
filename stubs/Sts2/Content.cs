// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the game's own
// content that the mod names (Ironclad, the status card pool, Enthralled, the common powers, the
// Knowledge Demon's choosable interface) as plain types, and a plain stand-in monster with an attack
// intent set by the caller. The common powers do their usual arithmetic and nothing more; Intercept
// and Covered redirect enemy attacks.
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.CardPools;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Models.Powers
{
    /// <summary>Adds its amount to its owner's powered attacks; may be negative.</summary>
    public sealed class StrengthPower : PowerModel
    {
        public override PowerType Type => Amount >= 0 ? PowerType.Buff : PowerType.Debuff;
        public override PowerStackType StackType => PowerStackType.Counter;
        public override bool AllowNegative => true;

        public override decimal ModifyDamageAdditive(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) =>
            dealer == Owner ? Amount : 0m;
    }

    /// <summary>
    /// A debuff that wears off by one as its owner's turn ends, before the cards left in hand act, so
    /// one that those cards give lasts until the next turn's end.
    /// </summary>
    public abstract class TurnDebuffPower : PowerModel
    {
        public override PowerType Type => PowerType.Debuff;
        public override PowerStackType StackType => PowerStackType.Counter;

        public override Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants) =>
            side == Owner.Side ? PowerCmd.Decrement(this) : Task.CompletedTask;
    }

    /// <summary>Its owner's powered attacks deal a quarter less.</summary>
    public sealed class WeakPower : TurnDebuffPower
    {
        public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) =>
            dealer == Owner ? 0.75m : 1m;
    }

    /// <summary>Its owner takes half again from powered attacks.</summary>
    public sealed class VulnerablePower : TurnDebuffPower
    {
        public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) =>
            target == Owner ? 1.5m : 1m;
    }

    /// <summary>Its owner gains a quarter less block from moves (see CreatureCmd.GainBlock).</summary>
    public sealed class FrailPower : TurnDebuffPower;

    /// <summary>At the start of its owner's turn: loses HP equal to its amount, then one stack.</summary>
    public sealed class PoisonPower : PowerModel
    {
        public override PowerType Type => PowerType.Debuff;
        public override PowerStackType StackType => PowerStackType.Counter;

        public override async Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
        {
            if (side != Owner.Side || Owner.IsDead) return;
            await CreatureCmd.Damage(new ThrowingPlayerChoiceContext(), Owner, Amount, ValueProp.Unblockable | ValueProp.Unpowered, null, null);
            await PowerCmd.Decrement(this);
        }
    }

    /// <summary>A buff that wears off when its owner's side starts its next turn.</summary>
    public abstract class UntilSideTurnStartPower : PowerModel
    {
        public override PowerType Type => PowerType.Buff;
        public override PowerStackType StackType => PowerStackType.Counter;

        public override Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState) =>
            side == Owner.Side ? PowerCmd.Remove(this) : Task.CompletedTask;
    }

    /// <summary>Its owner takes the enemy attacks aimed at a covered ally (see CreatureCmd.Damage).</summary>
    public sealed class InterceptPower : UntilSideTurnStartPower;

    /// <summary>Enemy attacks aimed at its owner hit a living ally with Intercept instead.</summary>
    public sealed class CoveredPower : UntilSideTurnStartPower
    {
        /// <summary>The creature that an attack aimed at <paramref name="target"/> really hits.</summary>
        internal static Creature Redirect(Creature target, ValueProp props, Creature? dealer) =>
            props.IsPoweredAttack() && dealer != null && dealer.Side != target.Side && target.HasPower<CoveredPower>()
            && target.CombatState?.Creatures.FirstOrDefault(c => c != target && c.Side == target.Side && c.IsAlive && c.HasPower<InterceptPower>()) is { } interceptor
                ? interceptor
                : target;
    }
}

namespace MegaCrit.Sts2.Core.Models.Cards
{
    /// <summary>The game's Enthralled curse, as a plain unplayable card.</summary>
    public sealed class Enthralled() : CardModel(-1, CardType.Curse, CardRarity.Curse, TargetType.None)
    {
        public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Unplayable];
    }
}

namespace MegaCrit.Sts2.Core.Models.CardPools
{
    /// <summary>The game's status cards: here only those that mods put in.</summary>
    public sealed class StatusCardPool : CardPoolModel
    {
        public override string Title => "status";
        public override string EnergyColorName => "colorless";
        public override Color DeckEntryCardColor => new(0.5f, 0.5f, 0.5f);
        public override bool IsColorless => true;
        protected override CardModel[] GenerateAllCards() => ModelDb.PoolContents<CardModel>(typeof(StatusCardPool)).ToArray();
    }

    public sealed class IroncladCardPool : CardPoolModel
    {
        public override string Title => "ironclad";
        public override string EnergyColorName => "ironclad";
        public override Color DeckEntryCardColor => new(0.8f, 0.2f, 0.2f);
        public override bool IsColorless => false;
        protected override CardModel[] GenerateAllCards() => [];
    }

    public sealed class IroncladRelicPool : RelicPoolModel
    {
        public override string EnergyColorName => "ironclad";
        protected override RelicModel[] GenerateAllRelics() => [];
    }

    public sealed class IroncladPotionPool : PotionPoolModel
    {
        public override string EnergyColorName => "ironclad";
        protected override PotionModel[] GenerateAllPotions() => [];
    }
}

namespace MegaCrit.Sts2.Core.Models.Relics
{
    using MegaCrit.Sts2.Core.Entities.Relics;

    /// <summary>Turns its owner's starter relics into their refined forms when obtained.</summary>
    public sealed class TouchOfOrobas : RelicModel
    {
        public static readonly Dictionary<Type, Type> RefinementUpgrades = new();

        public override RelicRarity Rarity => RelicRarity.Ancient;

        public override async Task AfterObtained()
        {
            foreach (var relic in Owner.Relics.Where(r => RefinementUpgrades.ContainsKey(r.GetType())).ToList())
            {
                Owner._relics.Remove(relic);
                await RelicCmd.Obtain(((RelicModel)ModelDb.Get(RefinementUpgrades[relic.GetType()])).ToMutable(), Owner);
            }
        }
    }

    /// <summary>Turns its owner's starter cards into their transcendent forms when obtained.</summary>
    public sealed class ArchaicTooth : RelicModel
    {
        public static readonly Dictionary<Type, Type> TranscendenceUpgrades = new();

        public override RelicRarity Rarity => RelicRarity.Ancient;

        public override async Task AfterObtained()
        {
            foreach (var card in Owner.Deck.Cards.Where(c => TranscendenceUpgrades.ContainsKey(c.GetType())).ToList())
            {
                var replacement = ((CardModel)ModelDb.Get(TranscendenceUpgrades[card.GetType()])).ToMutable();
                if (card.IsUpgraded) replacement.Upgrade();
                await CardCmd.Transform(card, replacement);
            }
        }
    }
}

namespace MegaCrit.Sts2.Core.Models.Characters
{
    /// <summary>The game's first character, as a plain type: HP, gold and empty pools.</summary>
    public sealed class Ironclad : CharacterModel
    {
        public override CardPoolModel CardPool => ModelDb.Get<IroncladCardPool>();
        public override RelicPoolModel RelicPool => ModelDb.Get<IroncladRelicPool>();
        public override PotionPoolModel PotionPool => ModelDb.Get<IroncladPotionPool>();
        public override IEnumerable<CardModel> StartingDeck => [];
        public override IReadOnlyList<RelicModel> StartingRelics => [];
        public override Color NameColor => new(0.8f, 0.2f, 0.2f);
        public override CharacterGender Gender => CharacterGender.Masculine;
        public override int StartingHp => 80;
        public override int StartingGold => 99;
        public override float AttackAnimDelay => 0f;
        public override float CastAnimDelay => 0f;
        public override List<string> GetArchitectAttackVfx() => [];
    }
}

namespace MegaCrit.Sts2.Core.MonsterMoves.Intents
{
    public abstract class AbstractIntent;

    /// <summary>An attack of <see cref="Damage"/> per hit, <see cref="Hits"/> times.</summary>
    public class AttackIntent(int damage, int hits = 1) : AbstractIntent
    {
        public int Damage { get; } = damage;
        public int Hits { get; } = hits;

        /// <summary>The damage all hits would deal to the first target, after modifiers.</summary>
        public int GetTotalDamage(IEnumerable<Creature> targets, Creature owner)
        {
            var target = targets.FirstOrDefault();
            return Hooks.Hook.ModifyDamage(target, Damage, ValueProp.Move, owner, null) * Hits;
        }

        public override string ToString() => Hits > 1 ? $"attack {Damage}x{Hits}" : $"attack {Damage}";
    }

    public class BuffIntent : AbstractIntent
    {
        public override string ToString() => "buff";
    }

    public class MoveState(params AbstractIntent[] intents)
    {
        public IReadOnlyList<AbstractIntent> Intents { get; } = intents;
    }
}

namespace MegaCrit.Sts2.Core.Models.Monsters
{
    public abstract class MonsterModel : AbstractModel
    {
        public abstract string Name { get; }
        public abstract int MaxHp { get; }
        public MoveState? NextMove { get; set; }

        public Creature CreateCreature() => new(Name, MaxHp, CombatSide.Enemy) { Monster = this };
    }

    /// <summary>A plain stand-in monster: the caller sets its HP and its attack (damage per hit, hits).</summary>
    public class StandInMonster : MonsterModel
    {
        private readonly int _maxHp;

        public StandInMonster(string name, int maxHp, int damage, int hits = 1)
        {
            Name = name;
            _maxHp = maxHp;
            NextMove = damage > 0 ? new MoveState(new AttackIntent(damage, hits)) : new MoveState(new BuffIntent());
        }

        public override string Name { get; }
        public override int MaxHp => _maxHp;
    }

    /// <summary>The game's Knowledge Demon; the mod implements its choosable blessings.</summary>
    public sealed class KnowledgeDemon
    {
        public interface IChoosable
        {
            Task OnChosen();
        }
    }
}

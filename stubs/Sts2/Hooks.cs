// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the hook
// dispatcher. Every listener (each relic of each player, each power on each creature, each card in a
// combat pile) is called at the moment the hook's name says.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Hooks;

public static class Hook
{
    /// <summary>
    /// A snapshot of every listener now: relics, then (while a combat goes on) powers and combat
    /// cards. Each list is copied whole rather than walked, so a hook that a mod runs on another
    /// thread can't break the snapshot.
    /// </summary>
    public static List<AbstractModel> Listeners()
    {
        var listeners = new List<AbstractModel>();
        var run = RunManager.Current;
        foreach (var player in run?.Players ?? []) listeners.AddRange(player.Relics);
        if (CombatManager.Instance is not { IsOver: false } combat) return listeners;
        foreach (var creature in combat.State.Creatures) listeners.AddRange(creature.Powers);
        foreach (var player in combat.State.Players)
            foreach (var pile in player.PlayerCombatState?.Piles ?? [])
                listeners.AddRange(pile.Cards);
        return listeners;
    }

    private static async Task Each(Func<AbstractModel, Task> call)
    {
        foreach (var listener in Listeners())
        {
            if (listener is PowerModel power && !power.Owner._powers.Contains(power)) continue;
            await call(listener);
        }
    }

    public static Task AfterCardDrawn(PlayerChoiceContext ctx, CardModel card, bool fromHandDraw) => Each(l => l.AfterCardDrawn(ctx, card, fromHandDraw));
    public static Task AfterCardEnteredCombat(CardModel card) => Each(l => l.AfterCardEnteredCombat(card));
    public static Task AfterCardExhausted(PlayerChoiceContext ctx, CardModel card, bool causedByEthereal) => Each(l => l.AfterCardExhausted(ctx, card, causedByEthereal));
    public static Task BeforeCardPlayed(CardPlay play) => Each(l => l.BeforeCardPlayed(play));
    public static Task AfterCardPlayed(PlayerChoiceContext ctx, CardPlay play) => Each(l => l.AfterCardPlayed(ctx, play));
    public static Task AfterRoomEntered(AbstractRoom room) => Each(l => l.AfterRoomEntered(room));
    public static Task BeforeCombatStartLate() => Each(l => l.BeforeCombatStartLate());
    public static Task AfterCombatEnd(CombatRoom room) => Each(l => l.AfterCombatEnd(room));
    public static Task BeforeDamageReceived(PlayerChoiceContext ctx, Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? card) => Each(l => l.BeforeDamageReceived(ctx, target, amount, props, dealer, card));
    public static Task AfterDamageReceived(PlayerChoiceContext ctx, Creature target, DamageResult result, ValueProp props, Creature? dealer, CardModel? card) => Each(l => l.AfterDamageReceived(ctx, target, result, props, dealer, card));
    public static Task AfterDeath(PlayerChoiceContext ctx, Creature creature) => Each(l => l.AfterDeath(ctx, creature, false, 0f));
    public static Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState state) => Each(l => l.AfterSideTurnStart(side, participants, state));
    public static Task AfterPlayerTurnStart(PlayerChoiceContext ctx, Player player) => Each(l => l.AfterPlayerTurnStart(ctx, player));
    public static Task BeforeSideTurnEnd(PlayerChoiceContext ctx, CombatSide side, IEnumerable<Creature> participants) => Each(l => l.BeforeSideTurnEnd(ctx, side, participants));
    public static Task AfterSideTurnEnd(PlayerChoiceContext ctx, CombatSide side, IEnumerable<Creature> participants) => Each(l => l.AfterSideTurnEnd(ctx, side, participants));
    public static Task AfterPowerAmountChanged(PlayerChoiceContext ctx, PowerModel power, decimal amount, Creature? applier, CardModel? card) => Each(l => l.AfterPowerAmountChanged(ctx, power, amount, applier, card));
    public static Task AfterTakingExtraTurn(Player player) => Each(l => l.AfterTakingExtraTurn(player));

    public static bool ShouldPlay(CardModel card, AutoPlayType type) => Listeners().All(l => l.ShouldPlay(card, type));
    public static bool ShouldTakeExtraTurn(Player player) => Listeners().Any(l => l.ShouldTakeExtraTurn(player));

    public static int ModifyEnergyCost(CardModel card, int cost)
    {
        decimal value = cost;
        foreach (var listener in Listeners())
            if (listener.TryModifyEnergyCostInCombat(card, value, out var modified)) value = modified;
        return Math.Max(0, (int)value);
    }

    public static int ModifyMaxEnergy(Player player, int amount)
    {
        decimal value = amount;
        foreach (var listener in Listeners()) value = listener.ModifyMaxEnergy(player, value);
        return Math.Max(0, (int)value);
    }

    /// <summary>Powered damage: every additive change, then every multiplier, rounded down.</summary>
    public static int ModifyDamage(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? card)
    {
        if (!props.IsPoweredAttack()) return Math.Max(0, (int)amount);
        var listeners = Listeners();
        foreach (var listener in listeners) amount += listener.ModifyDamageAdditive(target, amount, props, dealer, card);
        foreach (var listener in listeners) amount *= listener.ModifyDamageMultiplicative(target, amount, props, dealer, card);
        return Math.Max(0, (int)Math.Floor(amount));
    }
}

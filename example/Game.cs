// The short program that does the game's part for EVREVEL: loads the mod, starts runs and combats, takes typed commands.
using System.Reflection;
using System.Text;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Runs;
using MegaCrit.Sts2.Core.Unlocks;

namespace Example;

/// <summary>
/// The game's side of a session, one typed command per <see cref="Run"/>. What it prints goes to
/// <c>write</c> as it is said and is also returned; when the game asks the player to choose, the
/// answer is the next line from <c>readLine</c> (stdin here, a queue in tests).
/// </summary>
public sealed class Game(Func<string?> readLine, Action<string>? write = null, bool echo = false)
{
    /// <summary>
    /// The raw string literal drops the indentation of its closing quotes, so "commands:" starts at
    /// the left margin and each command sits two spaces in; the help command prints it with the
    /// trailing whitespace trimmed.
    /// </summary>
    public const string Help = """
        commands:
          start <Character>[,<Character>...] [ascension] [seed]   start a run, one player each (seed 1 by default)
          combat <monster|elite|boss> <name>:<hp>:<damage>[x<hits>] ...
          play <handIndex> [enemyIndex|ally<i>]        play a hand card
          potion <index> [enemyIndex|ally<i>]          use a potion
          end                                          end the turn
          endrun <won|lost>                            end the run
          choose <i> <j> ...                           answer a choice the game asks for
          card <CardName> [+] | relic <RelicName> | givepotion <PotionName> | gold <amount>
          power <player|enemyIndex> <PowerName> <amount>
          state | characters | help | quit
        """;

    /// <summary>
    /// Makes concurrent callers of LoadMod wait, so ModManager.Load runs at most once while a load
    /// is succeeding.
    /// </summary>
    private static readonly object LoadLock = new();
    /// <summary>
    /// Static, so every Game in the process shares one loaded mod. It is assigned only after
    /// ModManager.Load returns, so a load that throws leaves it null and the next call tries again.
    /// </summary>
    private static Assembly? _mod;
    /// <summary>
    /// Holds only the current command's output. Run clears it, Say appends to it, and Run returns
    /// it. Choose also writes through Say, so prompts made during a command end up in that
    /// command's result.
    /// </summary>
    private readonly StringBuilder _said = new();

    /// <summary>Loads EVREVEL.dll from the program's folder and calls its initializer (once per process).</summary>
    public static Assembly LoadMod()
    {
        lock (LoadLock)
        {
            if (_mod != null) return _mod;
            return _mod = ModManager.Load(Path.Combine(AppContext.BaseDirectory, "EVREVEL.dll"));
        }
    }

    /// <summary>Every registered character, locked or not, and whether its ascension is revealed.</summary>
    public static string Characters()
    {
        // UnlockState.Current is read on each call, so the list printed after endrun shows any
        // unlocks that the run's end granted.
        var text = new StringBuilder("characters:\n");
        foreach (var c in ModelDb.AllCharacters)
            text.Append($"  {Name(c)}: {(c.IsUnlocked(UnlockState.Current) ? "unlocked" : "locked")}, " +
                        $"ascension {(c.IsAscensionRevealed(UnlockState.Current) ? "revealed" : "hidden")}\n");
        return text.ToString();
    }

    /// <summary>The (first) player of the current run.</summary>
    public Player? Player => RunManager.Current?.Players.FirstOrDefault();

    /// <summary>The current run's latest combat, over or not.</summary>
    public CombatManager? Combat => CombatManager.Instance is { } c && Player is { } p && c.State.Players.Contains(p) ? c : null;

    /// <summary>The exception the last command ended with, if the game or the mod threw one.</summary>
    public Exception? LastError { get; private set; }

    /// <summary>Runs commands from <c>readLine</c> until the input ends or says quit.</summary>
    public void RunAll()
    {
        while (readLine() is { } line && line.Trim() != "quit") Run(line);
    }

    /// <summary>Runs one command line and returns what it printed.</summary>
    public string Run(string commandLine)
    {
        // Clearing here limits the returned text to this command, while write has already streamed
        // everything said before.
        _said.Clear();
        LastError = null;
        // Program turns echo on when stdin is redirected, so a piped script shows each command
        // next to its output.
        if (echo) Say("> " + commandLine);
        var words = Words(commandLine);
        // A blank line or "quit" does nothing here; only RunAll's loop actually stops on quit.
        if (words.Length == 0 || words[0] == "quit") return _said.ToString();
        // The chooser is a static hook, so it is pointed at this instance before every command.
        // With several Game objects, the last one to run a command answers the game's choices.
        CardSelectCmd.Chooser = Choose;
        try
        {
            // The verb is matched without regard to case, but the arguments keep their case. The
            // state is appended after the command's own lines only when Execute returns true, and
            // never after an error.
            if (Execute(words[0].ToLowerInvariant(), words[1..])) Say(State());
        }
        catch (Problem e)
        {
            // A Problem is a mistake in the typed command, so only its message is printed and
            // LastError stays null.
            Say("error: " + e.Message);
        }
        catch (Exception e)
        {
            // Any other exception came from the game or the mod, and it is kept for the caller to
            // inspect.
            LastError = e;
            Say($"error: {e.GetType().Name}: {e.Message}");
        }
        return _said.ToString();
    }

    /// <summary>Runs the command; true when the state should be shown after it.</summary>
    private bool Execute(string verb, string[] a)
    {
        switch (verb)
        {
            case "help": Say(Help.TrimEnd()); return false;
            case "characters": Say(Characters().TrimEnd()); return false;
            case "state": return true;
            case "start": Start(a); return true;
            case "combat": EnterCombat(a); return true;
            case "play": Play(a); return true;
            case "potion": UsePotion(a); return true;
            // Game tasks are blocked on with GetAwaiter().GetResult() throughout, so each command
            // finishes before the next line is read.
            case "end": ActiveCombat().EndTurn().GetAwaiter().GetResult(); return true;
            // No state follows, because EndRun prints the character list itself and no run remains
            // afterwards.
            case "endrun": EndRun(a); return false;
            case "card": AddCard(a); return true;
            case "relic": ObtainRelic(a); return true;
            case "givepotion": GivePotion(a); return true;
            case "gold": GainGold(a); return true;
            case "power": SetPower(a); return true;
            // A valid choose line is read only inside Choose, so reaching this case means no
            // selection is pending.
            case "choose": throw new Problem("the game is not asking for a choice now");
            default: throw new Problem($"unknown command '{verb}' (try help)");
        }
    }

    private void Start(string[] a)
    {
        if (RunManager.Current != null) throw new Problem("a run is in progress (endrun first)");
        // Names are separated by commas, one player each; for example "start A,B" starts two
        // players. An unknown name throws before any lock check runs.
        var characters = Arg(a, 0, "character").Split(',').Select(name => Find<CharacterModel>(name, "character")).ToArray();
        var ascension = a.Length > 1 ? Int(a[1], "ascension") : 0;
        // The lower bound of int.MinValue lets the seed be negative; without a third word the seed
        // is 1.
        var seed = a.Length > 2 ? Int(a[2], "seed", int.MinValue) : 1;
        // Locks are checked first, then the reveal check runs only when ascension is above 0. A
        // refusal only prints a line, and the state is still shown afterwards.
        if (characters.FirstOrDefault(c => !c.IsUnlocked(UnlockState.Current)) is { } locked)
            Say($"refused: {Name(locked)} is locked");
        else if (ascension > 0 && characters.FirstOrDefault(c => !c.IsAscensionRevealed(UnlockState.Current)) is { } hidden)
            Say($"refused: ascension is not revealed for {Name(hidden)}");
        else
        {
            RunManager.StartRun(seed, ascension, characters).GetAwaiter().GetResult();
            Say($"run started as {string.Join(", ", characters.Select(Name))} (ascension {ascension}, seed {seed})");
        }
    }

    private void EnterCombat(string[] a)
    {
        if (RunManager.Current == null) throw new Problem("no run (start one first)");
        // A finished combat does not block a new one; only one with IsOver false does.
        if (Combat is { IsOver: false }) throw new Problem("a combat is in progress");
        // The room words are matched with case, so "Boss" is rejected.
        var room = Arg(a, 0, "room type") switch
        {
            "monster" => RoomType.Monster,
            "elite" => RoomType.Elite,
            "boss" => RoomType.Boss,
            var other => throw new Problem($"the room is monster, elite or boss, not '{other}'")
        };
        if (a.Length < 2) throw new Problem("give at least one monster as name:hp:damage[xhits]");
        RunManager.EnterCombat(room, a[1..].Select(Monster).ToArray()).GetAwaiter().GetResult();
        Say($"entered a {room} room");
    }

    private static MonsterModel Monster(string spec)
    {
        var parts = spec.Split(':');
        var attack = parts.Length == 3 ? parts[2].ToLowerInvariant().Split('x') : [];
        // attack is empty unless there are exactly three colon parts, so this one check also
        // rejects "Slime:20" and "a:1:2:3", and parts[1] below always exists. For example,
        // "Slime:20:6x2" gives HP 20, damage 6, 2 hits, and "Slime:20:6x2x3" fails.
        if (parts[0].Length == 0 || attack.Length is 0 or > 2) throw new Problem($"'{spec}' is not name:hp:damage[xhits]");
        // HP must be at least 1, damage at least 0, and hits at least 1, with 1 hit when no x part
        // is given.
        return new StandInMonster(parts[0], Int(parts[1], "monster HP", 1), Int(attack[0], "monster damage"),
            attack.Length == 2 ? Int(attack[1], "hits", 1) : 1);
    }

    private void Play(string[] a)
    {
        // The combat is checked before the index, so "no combat in progress" wins over a bad
        // index.
        var combat = ActiveCombat();
        var card = Pick(Me.PlayerCombatState!.Hand.Cards, Arg(a, 0, "hand index"), "hand card");
        // The when clause covers both patterns, so a second word is used only for AnyEnemy or
        // AnyAlly cards. Without one, an AnyEnemy card falls back to SoleEnemy, which is null when
        // zero or several enemies can be hit. An AnyAlly card gets null, and other target types
        // ignore a second word.
        var target = card.TargetType switch
        {
            TargetType.AnyEnemy or TargetType.AnyAlly when a.Length > 1 => Target(a[1]),
            TargetType.AnyEnemy => SoleEnemy(),
            _ => null
        };
        // A null target is passed through as it is, so WhyUnplayable decides whether an enemy is
        // missing.
        if (combat.WhyUnplayable(card, target) is { } why)
        {
            Say($"refused: {why}");
            return;
        }
        combat.PlayCard(card, target).GetAwaiter().GetResult();
        Say($"played {CardName(card)}{(target == null ? "" : $" on {target.Name}")}");
    }

    private void UsePotion(string[] a)
    {
        // Potions do not need a combat here, but an explicit target word goes through Target,
        // which does need one.
        var potion = Pick(Me.Potions, Arg(a, 0, "potion index"), "potion");
        var target = potion.TargetType switch
        {
            TargetType.Self or TargetType.AnyAlly or TargetType.AnyEnemy when a.Length > 1 => Target(a[1]),
            TargetType.Self or TargetType.AnyAlly => Me.Creature,
            TargetType.AnyEnemy => SoleEnemy() ?? throw new Problem($"say which enemy {Name(potion)} is for"),
            _ => null
        };
        // A false result from PotionCmd.Use is always reported as the in-combat-only refusal.
        if (PotionCmd.Use(potion, target).GetAwaiter().GetResult()) Say($"used {Name(potion)}");
        else Say($"refused: {Name(potion)} can only be used in combat");
    }

    private void EndRun(string[] a)
    {
        if (RunManager.Current == null) throw new Problem("no run to end");
        var won = Arg(a, 0, "won or lost") switch
        {
            "won" => true,
            "lost" => false,
            var other => throw new Problem($"the run is won or lost, not '{other}'")
        };
        // The count is taken before the run ends, so Skip lists only the epochs that EndRun
        // appends after it.
        var known = UnlockState.Current.ObtainedEpochs.Count;
        RunManager.EndRun(won);
        Say($"run ended ({(won ? "won" : "lost")})");
        Say(Characters().TrimEnd());
        foreach (var epoch in UnlockState.Current.ObtainedEpochs.Skip(known)) Say($"epoch obtained: {epoch}");
    }

    // Dev-console commands, as the game's console gives them.

    private void AddCard(string[] a)
    {
        var combat = ActiveCombat();
        var canonical = Find<CardModel>(Arg(a, 0, "card name"), "card");
        // Only "+" may follow the card name; any words after it are ignored.
        if (a.Length > 1 && a[1] != "+") throw new Problem($"after the card name only + may follow, not '{a[1]}'");
        var card = combat.State.CreateCard(canonical, Me);
        // The card is upgraded before it enters the hand, so it arrives as the upgraded card.
        if (a.Length > 1) CardCmd.Upgrade(card);
        CardPileCmd.Add(card, PileType.Hand).GetAwaiter().GetResult();
        Say($"added {CardName(card)} to the hand");
    }

    private void ObtainRelic(string[] a)
    {
        var relic = Find<RelicModel>(Arg(a, 0, "relic name"), "relic");
        RelicCmd.Obtain(relic.ToMutable(), Me).GetAwaiter().GetResult();
        Say($"obtained {Name(relic)}");
    }

    private void GivePotion(string[] a)
    {
        var potion = Find<PotionModel>(Arg(a, 0, "potion name"), "potion");
        var result = PotionCmd.TryToProcure(potion.ToMutable(), Me).GetAwaiter().GetResult();
        // Every result other than Success is reported as a full potion belt.
        Say(result == PotionProcureResult.Success ? $"obtained {Name(potion)}" : "refused: no free potion slot");
    }

    private void GainGold(string[] a)
    {
        // The minimum of 0 means this command cannot take gold away.
        var amount = Int(Arg(a, 0, "amount"), "amount");
        PlayerCmd.GainGold(amount, Me).GetAwaiter().GetResult();
        Say($"gained {amount} gold");
    }

    /// <summary>Sets a power's amount on a creature by applying the difference (a Single power is on or off).</summary>
    private void SetPower(string[] a)
    {
        // This call is made only for its throw, so outside combat the command fails before any
        // lookup.
        ActiveCombat();
        var creature = Target(Arg(a, 0, "player or enemy index"));
        var power = Find<PowerModel>(Arg(a, 1, "power name"), "power");
        // A negative amount is allowed, since counters can go below zero.
        var amount = Int(Arg(a, 2, "amount"), "amount", int.MinValue);
        var existing = creature.GetPower(power.GetType());
        // A Single power is switched on with 1 only when it is absent; an amount of 0 or less
        // removes it.
        if (power.StackType == PowerStackType.Single)
        {
            if (amount <= 0) PowerCmd.Remove(existing).GetAwaiter().GetResult();
            else if (existing == null) Apply(1);
        }
        else if (amount != (existing?.Amount ?? 0)) Apply(amount - (existing?.Amount ?? 0));
        // The power is read again after applying, so the printed amount is whatever the game
        // actually kept.
        Say($"{creature.Name} has {Name(power)} {creature.GetPower(power.GetType())?.Amount ?? 0}");

        // The creature is both the target and the source of the application.
        void Apply(int delta) =>
            PowerCmd.Apply(new ThrowingPlayerChoiceContext(), power, creature, delta, creature, null).GetAwaiter().GetResult();
    }

    /// <summary>The chooser the game asks: shows the options and reads a "choose i j ..." line.</summary>
    private IEnumerable<CardModel> Choose(CardSelectionRequest request)
    {
        Say($"choose {request.MinSelect}..{request.MaxSelect}: {request.Prompt}");
        Say("  " + Indexed(request.Options, CardText));
        // Lines are read until one is valid, and other commands typed here, such as state, are
        // rejected rather than run.
        while (readLine() is { } line)
        {
            if (echo) Say("> " + line);
            var words = Words(line);
            // A word that is not a number becomes -1, so it fails the range check below.
            var picks = words is ["choose", ..] ? words[1..].Select(w => int.TryParse(w, out var i) ? i : -1).ToList() : null;
            // With 3 options and 1..2 to select, "choose 0 2" passes, while "choose 2 2" (a
            // duplicate), "choose 3" (out of range) and a bare "choose" (too few) are each
            // rejected with the error line.
            if (picks != null && picks.All(i => i >= 0 && i < request.Options.Count) && picks.Distinct().Count() == picks.Count
                && picks.Count >= request.MinSelect && picks.Count <= request.MaxSelect)
                return picks.Select(i => request.Options[i]).ToList();
            Say($"error: answer with choose and {request.MinSelect} to {request.MaxSelect} distinct option numbers");
        }
        // When input ends, the first MinSelect options are taken, so the game's request still gets
        // an answer.
        Say($"(input ended: the first {request.MinSelect} taken)");
        return request.Options.Take(request.MinSelect).ToList();
    }

    /// <summary>The state as the player sees it: each player, then the enemies of the combat.</summary>
    public string State()
    {
        var run = RunManager.Current;
        if (run == null) return "no run";
        var combat = Combat;
        var text = new StringBuilder(combat == null ? "out of combat"
            : combat.IsOver ? (combat.IsWon ? "combat won" : "combat lost")
            : $"round {combat.State.Round}, {combat.State.CurrentSide} turn").Append('\n');
        for (var i = 0; i < run.Players.Count; i++)
        {
            var player = run.Players[i];
            var me = player.Creature;
            // Combat is still set after a combat ends, so energy and piles show for a finished
            // combat too; with no combat, energy prints as "-".
            var piles = combat == null ? null : player.PlayerCombatState;
            text.Append($"player {i}: {Name(player.Character)}  HP {me.CurrentHp}/{me.MaxHp}  block {me.Block}  ")
                .Append($"energy {(piles == null ? "-" : $"{piles.Energy}/{piles.MaxEnergy}")}  gold {player.Gold}\n")
                .Append($"  powers: {Powers(me)}\n");
            if (piles != null)
                text.Append($"  hand: {Indexed(piles.Hand.Cards, CardText)}\n")
                    .Append($"  draw {piles.Draw.Cards.Count}  discard {piles.Discard.Cards.Count}  exhaust {piles.Exhaust.Cards.Count}  ");
            else text.Append("  ");
            text.Append($"deck {player.Deck.Cards.Count}\n")
                .Append($"  potions: {Indexed(player.Potions, Name)}\n")
                .Append($"  relics: {(player.Relics.Count == 0 ? "none" : string.Join(", ", player.Relics))}\n");
        }
        // The combat != null test in the loop condition means no enemy lines appear outside
        // combat.
        for (var i = 0; combat != null && i < combat.State.Enemies.Count; i++)
        {
            var enemy = combat.State.Enemies[i];
            // The printed [i] is the index into State.Enemies, the same list Target picks from.
            // Dead and escaped enemies keep their places, so indices stay stable as enemies die.
            text.Append($"enemy [{i}] {enemy.Name}  HP {enemy.CurrentHp}/{enemy.MaxHp}")
                .Append(enemy.IsAlive ? $"  block {enemy.Block}  intent {Intent(enemy, combat)}  powers: {Powers(enemy)}\n"
                    : enemy.HasEscaped ? "  escaped\n" : "  dead\n");
        }
        return text.ToString().TrimEnd('\n');
    }

    /// <summary>
    /// Attack totals count only living players. An intent of 6 damage x2 hits normally totals 12,
    /// and the "(now N in all)" note appears only when GetTotalDamage gives a different total. No
    /// intents shows as "none".
    /// </summary>
    private static string Intent(Creature enemy, CombatManager combat) =>
        string.Join(", ", (enemy.Monster?.NextMove?.Intents ?? []).Select(intent =>
        {
            if (intent is not AttackIntent attack) return intent.ToString();
            var total = attack.GetTotalDamage(combat.State.Players.Select(p => p.Creature).Where(c => c.IsAlive), enemy);
            return total == attack.Damage * attack.Hits ? $"{attack}" : $"{attack} (now {total} in all)";
        })) is { Length: > 0 } shown ? shown : "none";

    /// <summary>
    /// Single powers show by name only, because their amount carries no meaning.
    /// </summary>
    private static string Powers(Creature creature) => creature.Powers.Count == 0 ? "none"
        : string.Join(", ", creature.Powers.Select(p => p.StackType == PowerStackType.Single ? Name(p) : $"{Name(p)} {p.Amount}"));

    /// <summary>
    /// The printed indices are the same ones that Pick accepts, and an empty list prints as "none".
    /// </summary>
    private static string Indexed<T>(IReadOnlyList<T> items, Func<T, string> show) =>
        items.Count == 0 ? "none" : string.Join("  ", items.Select((item, i) => $"[{i}] {show(item)}"));

    private static string Name(AbstractModel model) => model.GetType().Name;
    private static string CardName(CardModel card) => Name(card) + (card.IsUpgraded ? "+" : "");

    /// <summary>
    /// Cost shows X for X-cost cards, "-" for Unplayable cards, and otherwise the cost with
    /// modifiers. The outline colour prints as six hex digits without alpha.
    /// </summary>
    private static string CardText(CardModel card) =>
        $"{CardName(card)} ({(card.IsEnergyCostX ? "X" : card.Keywords.Contains(CardKeyword.Unplayable) ? "-" : card.EnergyCost.GetWithModifiers())})"
        + (card.HandOutlineColor is { } outline ? $" outline #{outline.ToHtml(false)}" : "");

    private Player Me => Player ?? throw new Problem("no run (start one first)");

    private CombatManager ActiveCombat() => Combat is { IsOver: false } combat ? combat : throw new Problem("no combat in progress");

    /// <summary>"player" or "ally&lt;i&gt;" for a player's creature, a number for an enemy.</summary>
    private Creature Target(string word)
    {
        var state = ActiveCombat().State;
        // "player" is matched without regard to case and always means the first player.
        if (word.Equals("player", StringComparison.OrdinalIgnoreCase)) return Me.Creature;
        // "ally1" takes "1" as an index into the combat's players; a bare "ally" leaves an empty
        // string, which Int rejects. Any other word is read as an enemy index.
        return word.StartsWith("ally", StringComparison.OrdinalIgnoreCase)
            ? Pick(state.Players, word[4..], "ally").Creature
            : Pick(state.Enemies, word, "enemy");
    }

    /// <summary>
    /// The list pattern matches only when exactly one enemy can be hit; outside combat the result
    /// is null.
    /// </summary>
    private Creature? SoleEnemy() => Combat is { IsOver: false } combat && combat.State.HittableEnemies is [var only] ? only : null;

    private static T Find<T>(string name, string kind) where T : AbstractModel =>
        ModelDb.Find<T>(name) ?? throw new Problem($"no {kind} named '{name}'");

    private static T Pick<T>(IReadOnlyList<T> items, string word, string kind)
    {
        // Int already rejects negatives, so only the upper bound is checked here.
        var i = Int(word, kind + " index");
        return i < items.Count ? items[i] : throw new Problem($"there is no {kind} [{i}]");
    }

    private static string Arg(string[] a, int i, string what) => i < a.Length ? a[i] : throw new Problem("missing " + what);

    /// <summary>
    /// min = int.MinValue drops the bound from the message. For example, Int("-3", "amount") fails
    /// with "amount must be a whole number of at least 0, not '-3'".
    /// </summary>
    private static int Int(string word, string what, int min = 0) =>
        int.TryParse(word, out var n) && n >= min ? n
            : throw new Problem($"{what} must be a whole number{(min == int.MinValue ? "" : $" of at least {min}")}, not '{word}'");

    /// <summary>
    /// A null separator array splits on any whitespace, and empty entries are dropped.
    /// </summary>
    private static string[] Words(string line) => line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    private void Say(string line)
    {
        _said.Append(line).Append('\n');
        // write receives each line at once, so output streams during long commands, while _said
        // collects the same text for Run to return.
        write?.Invoke(line + "\n");
    }

    /// <summary>A command the program can't take as typed: printed as an error line.</summary>
    private sealed class Problem(string message) : Exception(message);
}

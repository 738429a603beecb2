// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the model base
// classes (cards, powers, relics, potions, characters, pools) and the model database.
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Unlocks;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Models;

/// <summary>
/// Every model (card, power, relic, potion, character...) listens to the game's hooks; the game
/// calls each hook on every listener at the moment its name says.
/// </summary>
public abstract class AbstractModel : IComparable<AbstractModel>
{
    /// <summary>False for the canonical instance held by <see cref="ModelDb"/>.</summary>
    public bool IsMutable { get; internal set; }

    public virtual string Id => GetType().Name.ToUpperInvariant();

    public int CompareTo(AbstractModel? other) => string.CompareOrdinal(Id, other?.Id);

    public void AssertMutable()
    {
        if (!IsMutable) throw new InvalidOperationException($"{Id} is canonical and cannot change.");
    }

    public virtual Task AfterCardDrawn(PlayerChoiceContext choiceContext, CardModel card, bool fromHandDraw) => Task.CompletedTask;
    public virtual Task AfterCardEnteredCombat(CardModel card) => Task.CompletedTask;
    public virtual Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal) => Task.CompletedTask;
    public virtual Task BeforeCardPlayed(CardPlay cardPlay) => Task.CompletedTask;
    public virtual Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay) => Task.CompletedTask;
    public virtual Task AfterRoomEntered(AbstractRoom room) => Task.CompletedTask;
    public virtual Task BeforeCombatStartLate() => Task.CompletedTask;
    public virtual Task AfterCombatEnd(CombatRoom room) => Task.CompletedTask;
    public virtual Task BeforeDamageReceived(PlayerChoiceContext choiceContext, Creature target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) => Task.CompletedTask;
    public virtual Task AfterDamageReceived(PlayerChoiceContext choiceContext, Creature target, DamageResult result, ValueProp props, Creature? dealer, CardModel? cardSource) => Task.CompletedTask;
    public virtual Task AfterDeath(PlayerChoiceContext choiceContext, Creature creature, bool wasRemovalPrevented, float deathAnimLength) => Task.CompletedTask;
    public virtual Task AfterSideTurnStart(CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState) => Task.CompletedTask;
    public virtual Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player) => Task.CompletedTask;
    public virtual Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants) => Task.CompletedTask;
    public virtual Task AfterSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants) => Task.CompletedTask;
    public virtual Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource) => Task.CompletedTask;
    public virtual Task AfterTakingExtraTurn(Player player) => Task.CompletedTask;
    public virtual bool ShouldPlay(CardModel card, AutoPlayType autoPlayType) => true;
    public virtual bool ShouldTakeExtraTurn(Player player) => false;

    public virtual bool TryModifyEnergyCostInCombat(CardModel card, decimal originalCost, out decimal modifiedCost)
    {
        modifiedCost = originalCost;
        return false;
    }

    public virtual decimal ModifyDamageAdditive(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) => 0m;
    public virtual decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource) => 1m;
    public virtual decimal ModifyMaxEnergy(Player player, decimal amount) => amount;
}

/// <summary>A card: canonical in <see cref="ModelDb"/>, mutable once owned.</summary>
public abstract class CardModel : AbstractModel
{
    private DynamicVarSet? _dynamicVars;
    private HashSet<CardKeyword>? _keywords;
    private CardEnergyCost? _energyCost;

    protected CardModel(int canonicalEnergyCost, CardType type, CardRarity rarity, TargetType targetType, bool shouldShowInCardLibrary = true)
    {
        CanonicalEnergyCost = canonicalEnergyCost;
        Type = type;
        Rarity = rarity;
        TargetType = targetType;
        ShouldShowInCardLibrary = shouldShowInCardLibrary;
    }

    public int CanonicalEnergyCost { get; }
    public virtual CardType Type { get; }
    public CardRarity Rarity { get; }
    public virtual TargetType TargetType { get; }
    public bool ShouldShowInCardLibrary { get; }

    public Player Owner { get; internal set; } = null!;
    public CardPile? Pile { get; internal set; }
    public ICombatState? CombatState => Owner?.Creature?.CombatState;
    public int UpgradeLevel { get; private set; }
    public bool IsUpgraded => UpgradeLevel > 0;
    public virtual int MaxUpgradeLevel => 1;

    /// <summary>The X paid when an X-cost card was played.</summary>
    public int EnergyXValue { get; internal set; }

    public DynamicVarSet DynamicVars => _dynamicVars ??= new DynamicVarSet(CanonicalVars, this);
    public IReadOnlySet<CardKeyword> Keywords => _keywords ??= new HashSet<CardKeyword>(CanonicalKeywords);
    public CardEnergyCost EnergyCost => _energyCost ??= new CardEnergyCost(this, CanonicalEnergyCost);

    public virtual IEnumerable<CardKeyword> CanonicalKeywords => [];
    protected virtual IEnumerable<DynamicVar> CanonicalVars => [];
    protected virtual HashSet<CardTag> CanonicalTags => [];
    public virtual CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.None;
    public virtual bool CanBeGeneratedInCombat => true;
    protected virtual bool HasEnergyCostX => false;
    public bool IsEnergyCostX => HasEnergyCostX;
    public virtual bool HasTurnEndInHandEffect => false;
    protected virtual bool IsPlayable => true;
    protected virtual bool ShouldGlowGoldInternal => false;
    protected virtual bool ShouldGlowRedInternal => false;
    protected virtual IEnumerable<string> ExtraRunAssetPaths => [];

    /// <summary>The rules the hand asks for a card's outline colour; mods add theirs.</summary>
    public static readonly List<Func<CardModel, Color?>> HandOutlineRules = [];

    /// <summary>The outline the hand draws around this card now, if any rule lights it.</summary>
    public Color? HandOutlineColor => HandOutlineRules.Select(rule => rule(this)).FirstOrDefault(color => color != null);

    /// <summary>The card's own playability rule (the override of <c>IsPlayable</c>).</summary>
    public bool MeetsPlayCondition => IsPlayable;

    protected virtual Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) => Task.CompletedTask;
    protected virtual void OnUpgrade() { }
    protected virtual Task OnTurnEndInHand(PlayerChoiceContext choiceContext) => Task.CompletedTask;
    public virtual Task OnEnqueuePlayVfx(Creature? target) => Task.CompletedTask;

    internal Task InvokeOnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) => OnPlay(choiceContext, cardPlay);
    internal Task InvokeOnTurnEndInHand(PlayerChoiceContext choiceContext) => OnTurnEndInHand(choiceContext);

    public bool CanUpgrade => UpgradeLevel < MaxUpgradeLevel;

    public void Upgrade()
    {
        if (!CanUpgrade) return;
        UpgradeLevel++;
        OnUpgrade();
    }

    public void AddKeyword(CardKeyword keyword) => ((HashSet<CardKeyword>)Keywords).Add(keyword);
    public void RemoveKeyword(CardKeyword keyword) => ((HashSet<CardKeyword>)Keywords).Remove(keyword);
    public void SetToFreeThisCombat() => EnergyCost.SetThisCombat(0);
    public void SetToFreeThisTurn() => EnergyCost.SetThisTurn(0);
    public int ResolveEnergyXValue() => EnergyXValue;

    /// <summary>A new, unowned copy of the card as printed.</summary>
    public CardModel ToMutable()
    {
        var card = (CardModel)Activator.CreateInstance(GetType(), true)!;
        card.IsMutable = true;
        return card;
    }

    /// <summary>A copy with this card's owner, upgrades, keywords and costs.</summary>
    public CardModel CreateClone()
    {
        var clone = ToMutable();
        clone.Owner = Owner;
        for (var i = 0; i < UpgradeLevel; i++) clone.Upgrade();
        clone._keywords = new HashSet<CardKeyword>(Keywords);
        clone._energyCost = EnergyCost.CopyFor(clone);
        foreach (var (name, variable) in DynamicVars)
            if (clone.DynamicVars.TryGetValue(name, out var copy)) copy.BaseValue = variable.BaseValue;
        return clone;
    }

    public override string ToString() => GetType().Name + (IsUpgraded ? "+" : "");
}

/// <summary>A power on a creature. Counter powers hold an amount; Single ones are present or not.</summary>
public abstract class PowerModel : AbstractModel
{
    protected static readonly Color _normalAmountLabelColor = new(1f, 1f, 1f, 1f);
    private object? _internalData;

    public abstract PowerType Type { get; }
    public abstract PowerStackType StackType { get; }
    public Creature Owner { get; internal set; } = null!;
    public Creature? Applier { get; internal set; }
    public int Amount { get; internal set; }
    public ICombatState CombatState => Owner.CombatState!;
    public virtual Color AmountLabelColor => _normalAmountLabelColor;

    /// <summary>Whether the amount may go below zero (Strength can; most powers are removed at 0).</summary>
    public virtual bool AllowNegative => false;

    protected virtual object? InitInternalData() => null;
    public T GetInternalData<T>() => (T)(_internalData ??= InitInternalData())!;
    public virtual Task AfterRemoved(Creature oldOwner) => Task.CompletedTask;
    public virtual bool ShouldOwnerDeathTriggerFatal() => true;
    public void Flash() { }

    public PowerModel ToMutable()
    {
        var power = (PowerModel)Activator.CreateInstance(GetType(), true)!;
        power.IsMutable = true;
        return power;
    }

    public override string ToString() => StackType == PowerStackType.Single ? GetType().Name : $"{GetType().Name} {Amount}";
}

public abstract class RelicModel : AbstractModel
{
    private DynamicVarSet? _dynamicVars;

    public abstract RelicRarity Rarity { get; }
    public Player Owner { get; internal set; } = null!;
    public RelicStatus Status { get; set; }
    protected virtual IEnumerable<DynamicVar> CanonicalVars => [];
    public DynamicVarSet DynamicVars => _dynamicVars ??= new DynamicVarSet(CanonicalVars, null);
    public virtual bool ShowCounter => false;
    public virtual int DisplayAmount => 0;
    public void Flash() { }
    public void InvokeDisplayAmountChanged() { }

    /// <summary>Called once the relic is in its owner's relics.</summary>
    public virtual Task AfterObtained() => Task.CompletedTask;

    public RelicModel ToMutable()
    {
        var relic = (RelicModel)Activator.CreateInstance(GetType(), true)!;
        relic.IsMutable = true;
        return relic;
    }

    public override string ToString() => ShowCounter ? $"{GetType().Name} ({DisplayAmount})" : GetType().Name;
}

public abstract class PotionModel : AbstractModel
{
    private DynamicVarSet? _dynamicVars;

    public abstract PotionRarity Rarity { get; }
    public abstract PotionUsage Usage { get; }
    public abstract TargetType TargetType { get; }
    public Player Owner { get; internal set; } = null!;
    protected virtual IEnumerable<DynamicVar> CanonicalVars => [];
    public DynamicVarSet DynamicVars => _dynamicVars ??= new DynamicVarSet(CanonicalVars, null);
    protected virtual Task OnUse(PlayerChoiceContext choiceContext, Creature? target) => Task.CompletedTask;
    internal Task InvokeOnUse(PlayerChoiceContext choiceContext, Creature? target) => OnUse(choiceContext, target);

    public PotionModel ToMutable()
    {
        var potion = (PotionModel)Activator.CreateInstance(GetType(), true)!;
        potion.IsMutable = true;
        return potion;
    }

    public override string ToString() => GetType().Name;
}

public abstract class CharacterModel : AbstractModel
{
    public abstract CardPoolModel CardPool { get; }
    public abstract RelicPoolModel RelicPool { get; }
    public abstract PotionPoolModel PotionPool { get; }
    public abstract IEnumerable<CardModel> StartingDeck { get; }
    public abstract IReadOnlyList<RelicModel> StartingRelics { get; }
    public abstract Color NameColor { get; }
    public abstract CharacterGender Gender { get; }
    public abstract int StartingHp { get; }
    public abstract int StartingGold { get; }
    public abstract float AttackAnimDelay { get; }
    public abstract float CastAnimDelay { get; }
    public virtual Color EnergyLabelOutlineColor => NameColor;
    public virtual Color MapDrawingColor => NameColor;
    public abstract List<string> GetArchitectAttackVfx();

    /// <summary>The character whose runs unlock this one, if any.</summary>
    protected virtual CharacterModel? UnlocksAfterRunAs => null;

    /// <summary>Whether the character can be picked with this progress.</summary>
    public virtual bool IsUnlocked(UnlockState unlockState) => true;

    /// <summary>Whether the ascension selector shows for this character with this progress.</summary>
    public virtual bool IsAscensionRevealed(UnlockState unlockState) => true;

    public override string ToString() => GetType().Name;
}

public interface IPoolModel
{
    string EnergyColorName { get; }
}

public abstract class CardPoolModel : AbstractModel, IPoolModel
{
    private CardModel[]? _allCards;

    public abstract string Title { get; }
    public abstract string EnergyColorName { get; }
    public abstract Color DeckEntryCardColor { get; }
    public abstract bool IsColorless { get; }
    public virtual Color EnergyOutlineColor => DeckEntryCardColor;

    protected abstract CardModel[] GenerateAllCards();
    public IReadOnlyList<CardModel> AllCards => _allCards ??= GenerateAllCards();

    /// <summary>Drops the cached card list so cards registered later show up.</summary>
    public void InvalidateCards() => _allCards = null;

    protected virtual IEnumerable<CardModel> FilterThroughEpochs(UnlockState unlockState, IEnumerable<CardModel> cards) => cards;

    public IEnumerable<CardModel> GetUnlockedCards(UnlockState unlockState, CardMultiplayerConstraint multiplayerConstraint) =>
        FilterThroughEpochs(unlockState, AllCards).Where(card =>
            card.MultiplayerConstraint == CardMultiplayerConstraint.None || card.MultiplayerConstraint == multiplayerConstraint);
}

public abstract class RelicPoolModel : AbstractModel, IPoolModel
{
    private RelicModel[]? _allRelics;

    public abstract string EnergyColorName { get; }
    protected abstract RelicModel[] GenerateAllRelics();
    public IReadOnlyList<RelicModel> AllRelics => _allRelics ??= GenerateAllRelics();
    public void InvalidateRelics() => _allRelics = null;
    public virtual IEnumerable<RelicModel> GetUnlockedRelics(UnlockState unlockState) => AllRelics;
}

public abstract class PotionPoolModel : AbstractModel, IPoolModel
{
    private PotionModel[]? _allPotions;

    public abstract string EnergyColorName { get; }
    protected abstract PotionModel[] GenerateAllPotions();
    public IReadOnlyList<PotionModel> AllPotions => _allPotions ??= GenerateAllPotions();
    public void InvalidatePotions() => _allPotions = null;
}

/// <summary>
/// The canonical instance of every model, by type. Mods add theirs through <see cref="Register"/>,
/// and put cards into the game's own pools through <see cref="AddToPool"/>.
/// </summary>
public static class ModelDb
{
    private static readonly Dictionary<Type, AbstractModel> _models = new();
    private static readonly Dictionary<Type, List<AbstractModel>> _poolContents = new();

    /// <summary>The game's own content is in the database from the start.</summary>
    static ModelDb()
    {
        foreach (var type in typeof(ModelDb).Assembly.GetTypes())
            if (typeof(AbstractModel).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                Register((AbstractModel)Activator.CreateInstance(type)!);
    }

    public static IEnumerable<AbstractModel> All => _models.Values;
    public static IEnumerable<CharacterModel> AllCharacters => _models.Values.OfType<CharacterModel>();

    public static void Register(AbstractModel model) => _models[model.GetType()] = model;

    public static AbstractModel Get(Type type)
    {
        if (!_models.TryGetValue(type, out var model))
        {
            model = (AbstractModel)Activator.CreateInstance(type, true)!;
            _models[type] = model;
        }
        return model;
    }

    /// <summary>The model of that kind whose class has that name, in any case.</summary>
    public static T? Find<T>(string typeName) where T : AbstractModel =>
        _models.Values.OfType<T>().FirstOrDefault(m => string.Equals(m.GetType().Name, typeName, StringComparison.OrdinalIgnoreCase));

    public static T Get<T>() where T : AbstractModel => (T)Get(typeof(T));
    public static T Card<T>() where T : CardModel => Get<T>();
    public static T Power<T>() where T : PowerModel => Get<T>();
    public static T Relic<T>() where T : RelicModel => Get<T>();
    public static T Potion<T>() where T : PotionModel => Get<T>();
    public static T Character<T>() where T : CharacterModel => Get<T>();

    public static void AddToPool(Type poolType, AbstractModel model)
    {
        if (!_poolContents.TryGetValue(poolType, out var list)) _poolContents[poolType] = list = [];
        if (!list.Contains(model)) list.Add(model);
    }

    public static IEnumerable<T> PoolContents<T>(Type poolType) where T : AbstractModel =>
        _poolContents.TryGetValue(poolType, out var list) ? list.OfType<T>() : [];
}

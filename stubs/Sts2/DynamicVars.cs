// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the named
// numbers on cards, relics and potions ("dynamic vars") that their text shows and their code reads.
using System.Collections;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;

namespace MegaCrit.Sts2.Core.Localization.DynamicVars;

public class DynamicVar
{
    public DynamicVar(string name, decimal baseValue)
    {
        Name = name;
        BaseValue = baseValue;
    }

    public string Name { get; }
    public decimal BaseValue { get; set; }
    public int IntValue => (int)BaseValue;

    /// <summary>The card that holds this var, once it is in a card's set.</summary>
    public CardModel? Card { get; internal set; }

    public void UpgradeValueBy(decimal addend) => BaseValue += addend;

    /// <summary>Called by the game before the card's text is shown and before it is played.</summary>
    public virtual void Update(CardModel? card, Creature? target) { }

    public override string ToString() => $"{Name}={BaseValue:0.##}";
}

public class IntVar(string name, decimal baseValue) : DynamicVar(name, baseValue);
public class DamageVar(decimal baseValue, ValueProp props) : DynamicVar("Damage", baseValue)
{
    public ValueProp Props { get; } = props;
}
public class BlockVar(decimal baseValue, ValueProp props) : DynamicVar("Block", baseValue)
{
    public ValueProp Props { get; } = props;
}
public class CardsVar(int baseValue) : DynamicVar("Cards", baseValue);
public class EnergyVar(int baseValue) : DynamicVar("Energy", baseValue);
public class GoldVar(int baseValue) : DynamicVar("Gold", baseValue);
public class HealVar(decimal baseValue) : DynamicVar("Heal", baseValue);
public class CalculationBaseVar(decimal baseValue) : DynamicVar("CalculationBase", baseValue);
public class CalculationExtraVar(decimal baseValue) : DynamicVar("CalculationExtra", baseValue);
public class ExtraDamageVar(decimal baseValue) : DynamicVar("ExtraDamage", baseValue);
public class PowerVar<T>(decimal baseValue) : DynamicVar(typeof(T).Name, baseValue) where T : PowerModel;

/// <summary>Base + extra × multiplier(card, target), from the card's CalculationBase and extra vars.</summary>
public abstract class CalculatedVar(string name, ValueProp props) : DynamicVar(name, 0m)
{
    private Func<CardModel, Creature?, decimal> _multiplier = (_, _) => 1m;

    public ValueProp Props { get; } = props;

    public decimal Calculate(Creature? target)
    {
        var vars = Card?.DynamicVars;
        if (vars == null) return 0m;
        var baseValue = vars.TryGetValue("CalculationBase", out var b) ? b.BaseValue : 0m;
        var extra = vars.TryGetValue("ExtraDamage", out var e) ? e.BaseValue
            : vars.TryGetValue("CalculationExtra", out var x) ? x.BaseValue : 0m;
        return baseValue + extra * _multiplier(Card!, target);
    }

    protected void SetMultiplier(Func<CardModel, Creature?, decimal> multiplier) => _multiplier = multiplier;
}

public class CalculatedDamageVar(ValueProp props) : CalculatedVar("CalculatedDamage", props)
{
    public CalculatedDamageVar WithMultiplier(Func<CardModel, Creature?, decimal> multiplier)
    {
        SetMultiplier(multiplier);
        return this;
    }
}

public class CalculatedBlockVar(ValueProp props) : CalculatedVar("CalculatedBlock", props)
{
    public CalculatedBlockVar WithMultiplier(Func<CardModel, Creature?, decimal> multiplier)
    {
        SetMultiplier(multiplier);
        return this;
    }
}

public class DynamicVarSet : IReadOnlyDictionary<string, DynamicVar>
{
    private readonly Dictionary<string, DynamicVar> _vars = new();

    public DynamicVarSet(IEnumerable<DynamicVar> vars, CardModel? card)
    {
        foreach (var variable in vars)
        {
            variable.Card = card;
            _vars[variable.Name] = variable;
        }
    }

    public DynamicVar this[string key] => _vars[key];
    public DamageVar Damage => (DamageVar)_vars["Damage"];
    public BlockVar Block => (BlockVar)_vars["Block"];
    public CardsVar Cards => (CardsVar)_vars["Cards"];
    public EnergyVar Energy => (EnergyVar)_vars["Energy"];
    public GoldVar Gold => (GoldVar)_vars["Gold"];
    public HealVar Heal => (HealVar)_vars["Heal"];
    public CalculationBaseVar CalculationBase => (CalculationBaseVar)_vars["CalculationBase"];
    public ExtraDamageVar ExtraDamage => (ExtraDamageVar)_vars["ExtraDamage"];
    public CalculatedDamageVar CalculatedDamage => (CalculatedDamageVar)_vars["CalculatedDamage"];
    public CalculatedBlockVar CalculatedBlock => (CalculatedBlockVar)_vars["CalculatedBlock"];

    public IEnumerable<string> Keys => _vars.Keys;
    public IEnumerable<DynamicVar> Values => _vars.Values;
    public int Count => _vars.Count;
    public bool ContainsKey(string key) => _vars.ContainsKey(key);
    public bool TryGetValue(string key, out DynamicVar value) => _vars.TryGetValue(key, out value!);
    public IEnumerator<KeyValuePair<string, DynamicVar>> GetEnumerator() => _vars.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>Brings every var up to date for this card and target.</summary>
    public void Update(CardModel? card, Creature? target)
    {
        foreach (var variable in _vars.Values) variable.Update(card, target);
    }
}

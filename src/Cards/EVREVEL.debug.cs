/*
 * Defines three cards for the Evrevel card pool. Two of them spend stacks of the Mlml power as a
 * second resource alongside energy. Each Mlxhtz stack on the owner lowers that Mlml price, and the
 * price is checked both in IsPlayable and again in OnPlay. The third card exhausts random
 * Mlcf-keyword cards, then grants Mlml and Mljy cards for each one exhausted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlkglj : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseManaCost = 1;
    private const int BaseApplyAmount = 1;
    private const int UpgradedApplyAmount = 2;

    /// <summary>
    /// ManaCost uses the same formula as GetActualManaCost, but it falls back to the base cost when
    /// there is no card or owning creature, so the text can still be shown outside combat.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            if (card == null)
                return BaseManaCost;
            Creature creature = card.Owner?.Creature;
            if (creature == null)
                return BaseManaCost;
            int reduction = creature.GetPowerAmount<Mlxhtz>();
            // Example: with base 1 and 3 Mlxhtz stacks, the cost is max(0, 1 - 3) = 0; with no
            // stacks it stays 1.
            return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
        }, null),
        ModCardVars.Int("ApplyAmount", BaseApplyAmount)
    };

    private int GetActualManaCost()
    {
        // Unlike the computed var, this reads Owner.Creature without null checks, so the card
        // needs an owner with a creature.
        int reduction = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Yqtx };

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new[]
    {
        HoverTipFactory.FromPower<Mlgm>()
    };

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable)
                return false;
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // The card is playable only when the owner's Mlml stacks cover the reduced cost, on
            // top of the base energy and other checks.
            return currentMana >= GetActualManaCost();
        }
    }

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        "res://EVREVEL/ui/cards/mlkglj.png", null, GetFramePathByType(), null, null, null, null, null, null, null, null);

    private string GetFramePathByType()
    {
        return "res://EVREVEL/ui/kakuang/power.png";
    }

    public Mlkglj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The mana check runs again at play time. If mana falls short, the card resolves with no
        // effect and nothing is spent.
        int actualCost = GetActualManaCost();
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        if (currentMana < actualCost)
            return;

        // Mana is spent by applying a negative amount of the Mlml power.
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualCost, Owner.Creature, this, false);
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        // The amount comes from the constants, not the ApplyAmount var. The upgrade raises that
        // var from 1 to 2, which matches UpgradedApplyAmount.
        int applyAmount = IsUpgraded ? UpgradedApplyAmount : BaseApplyAmount;
        await PowerCmd.Apply<Mlgm>(choiceContext, Owner.Creature, applyAmount, Owner.Creature, this, false);
    }

    protected override void OnUpgrade()
    {
        // Upgrading lowers the energy cost from 1 to 0; the Mlml cost is unchanged.
        EnergyCost.UpgradeBy(-1);
        DynamicVars["ApplyAmount"].UpgradeValueBy(1m);
    }
}

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlkgpb : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// With two Mlxhtz stacks this becomes max(0, 4 - 2) = 2.
    /// </summary>
    private const int BaseManaCost = 4;
    private const int BaseApplyAmount = 3;
    private const int UpgradedApplyAmount = 5;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            if (card == null)
                return BaseManaCost;
            Creature creature = card.Owner?.Creature;
            if (creature == null)
                return BaseManaCost;
            int reduction = creature.GetPowerAmount<Mlxhtz>();
            return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
        }, null),
        new BsjsVar(BaseApplyAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Mltx, MyKeywords.Mljx };

    private int GetActualManaCost()
    {
        int reduction = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable)
                return false;
            // Any card in hand that has the Mlcf keyword blocks this card. This card's own
            // keywords do not include Mlcf, so it never blocks itself.
            int blockingCards = PileType.Hand.GetPile(Owner).Cards
                .Count(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            if (blockingCards > 0)
                return false;
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            return currentMana >= GetActualManaCost();
        }
    }

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        "res://EVREVEL/ui/cards/mlkgpb.png", null, GetFramePathByType(), null, null, null, null, null, null, null, null);

    private string GetFramePathByType()
    {
        return "res://EVREVEL/ui/kakuang/skill.png";
    }

    public Mlkgpb() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int actualCost = GetActualManaCost();
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        if (currentMana < actualCost)
            return;

        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualCost, Owner.Creature, this, false);

        // The amount is read from the dynamic var, so the value here follows the upgrade. The
        // lookup needs the BsjsVar to be registered under this key.
        int applyAmount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
        await PowerCmd.Apply<Mlgcjz>(choiceContext, Owner.Creature, applyAmount, Owner.Creature, this, false);
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
        // The var is raised by 5 - 3 = 2, so an upgraded copy applies 5 stacks.
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(UpgradedApplyAmount - BaseApplyAmount);
    }
}

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlkj : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Each exhausted card is worth this much Mlml.
    /// </summary>
    private const int ManaPerCard = 2;

    /// <summary>
    /// The CardsVar is built from _maxExhaustCount when the property is read. That gives 2 before
    /// the upgrade and 3 after it.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [new CardsVar(_maxExhaustCount)];

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Yqtx };

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        "res://EVREVEL/ui/cards/mlkj.png", null, GetFramePathByType(), null, null, null, null, null, null, null, null);

    private string GetFramePathByType()
    {
        return "res://EVREVEL/ui/kakuang/skill.png";
    }

    /// <summary>
    /// This is the upper bound on cards exhausted per play. OnUpgrade raises it and keeps the
    /// displayed Cards var in sync.
    /// </summary>
    private int _maxExhaustCount = 2;

    public Mlkj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    public override async Task OnEnqueuePlayVfx(Creature target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "gaochao", Owner.Character.CastAnimDelay);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The visual effect is only spawned when a combat room and this creature's node both
        // exist; otherwise play goes on without it.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        if (creatureNode != null)
        {
            var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("aa66ff"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }

        var hand = PileType.Hand.GetPile(Owner).Cards;
        var drawPile = PileType.Draw.GetPile(Owner).Cards;

        var candidates = new List<CardModel>();
        // Candidates come from the hand, excluding this card, and then from the draw pile. Since
        // the picks are random, the order in which they are collected does not bias the result.
        candidates.AddRange(hand.Where(card => card != this && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
        candidates.AddRange(drawPile.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));

        if (candidates.Count == 0)
            return;

        // Example: with 5 candidates and a cap of 2, exactly 2 are taken; with only 1 candidate,
        // just that one is taken.
        int exhaustCount = Math.Min(_maxExhaustCount, candidates.Count);
        // Picks draw from the run's Shuffle RNG, so they follow that stream rather than an
        // unseeded source.
        var rng = Owner.RunState.Rng.Shuffle;
        var toExhaust = new List<CardModel>();
        var remaining = candidates.ToList();

        for (int i = 0; i < exhaustCount; i++)
        {
            // Removing each pick from remaining makes this sampling without replacement, so the
            // same card cannot be exhausted twice.
            var picked = rng.NextItem(remaining);
            if (picked != null)
            {
                toExhaust.Add(picked);
                remaining.Remove(picked);
            }
        }

        // Rewards scale with the cards actually picked, not with the cap.
        int exhaustedCount = toExhaust.Count;
        foreach (var card in toExhaust)
        {
            await CardCmd.Exhaust(choiceContext, card, false, false);
        }

        // Example: exhausting 2 cards gives 2 * 2 = 4 Mlml and then adds 2 Mljy cards to the top
        // of the hand.
        int manaGain = ManaPerCard * exhaustedCount;
        if (manaGain > 0)
        {
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, manaGain, Owner.Creature, this, false);
        }

        int cardsToAdd = exhaustedCount;
        if (cardsToAdd > 0)
        {
            await CardPileCmd.AddToCombatAndPreview<Mljy>(new[] { Owner.Creature }, PileType.Hand, cardsToAdd, Owner, CardPilePosition.Top);
        }
    }

    protected override void OnUpgrade()
    {
        // Upgrading raises the cap from 2 to 3 and writes it into the Cards var so the text
        // matches. It also lowers the energy cost from 1 to 0.
        _maxExhaustCount = 3;
        DynamicVars.Cards.BaseValue = _maxExhaustCount;
        EnergyCost.UpgradeBy(-1);
    }
}

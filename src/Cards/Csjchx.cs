/*
 * A two-energy attack that also spends the owner's Mlml power amount, at a base cost of two
 * reduced by Mlxhtz with a floor of zero. OnPlay checks and pays that cost first, then animates,
 * damages the target and lets the player pick one discard-pile card to clone into hand. If the
 * picked card lacks the Cspy keyword, TriggerRupture exhausts up to three random cards from the
 * draw and discard piles, taking Cszz cards before any others. Damage is 12, or 16 after upgrade:
 * the value is held in _damageAmount and written into the Damage variable by OnUpgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.DynamicVars;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.TreasureRoomRelic;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Csjchx : ModCardTemplate
{
    private const int energyCost = 2; // 卡牌本身费用：2 点
    private const CardType type = CardType.Attack; // 攻击牌
    private const CardRarity rarity = CardRarity.Uncommon; // 稀有度：罕见
    private const TargetType targetType = TargetType.AnyEnemy; // 攻击任意敌人
    private const bool shouldShowInCardLibrary = true; // 是否在本局游戏卡库中展示

    private const int UpgradedDamage = 16; // 升级后：16 点伤害
    private const int BaseManaCost = 2; // 实际支付费用：2 点魔力
    /// <summary>
    /// The number of cards exhausted by the rupture step, also exposed to text through EdbhVar.
    /// </summary>
    private const int resolveExhaustTotalCount = 3; // 3 张

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(_damageAmount, ValueProp.Move),
        new EdbhVar(resolveExhaustTotalCount),
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, _) =>
        {
            if (card == null) return BaseManaCost;
            var creature = card.Owner?.Creature;
            if (creature == null) return BaseManaCost;
            var mlxhtzPower = creature.GetPowerAmount<Mlxhtz>();
            // With base 2, Mlxhtz 1 gives a cost of 1, and Mlxhtz 2 or more gives 0.
            return mlxhtzPower > 0 ? Math.Max(0, BaseManaCost - mlxhtzPower) : BaseManaCost;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy, MyKeywords.Mltx];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/csjchx.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        CardType.Status => "res://EVREVEL/ui/kakuang/status.png",
        CardType.Curse => "res://EVREVEL/ui/kakuang/curse.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };

    /// <summary>
    /// This is a field rather than a constant so that OnUpgrade can replace it with 16.
    /// </summary>
    private int _damageAmount = 12; // 未升级伤害：12 点

    public Csjchx() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private void PlayCastSound()
    {
        var sfx = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (sfx != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sfx;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    // 计算实际费用的方法（扣除幻叶效果）
    private int GetActualManaCost()
    {
        var mlxhtzPower = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return mlxhtzPower > 0 ? Math.Max(0, BaseManaCost - mlxhtzPower) : BaseManaCost;
    }

    // 🔥 核心：重写判定到达费用
    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // For example, with 1 Mlml and no Mlxhtz the cost is 2, so the card cannot be played.
            return currentMana >= GetActualManaCost();
        }
    }

    /// <summary>
    /// Picks without replacement from the draw and discard piles, exhausting Cszz cards first and
    /// filling any remaining count with other cards.
    /// </summary>
    private async Task ExhaustRandomResolveCardsFromDrawAndDiscard(PlayerChoiceContext choiceContext, int totalCount)
    {
        var rng = Owner.RunState.Rng.Shuffle;
        
        // 直接获取卡牌列表，不转换类型
        var drawCards = PileType.Draw.GetPile(Owner).Cards;
        var discardCards = PileType.Discard.GetPile(Owner).Cards;

        // 转为List存储
        var allCandidates = drawCards.Concat(discardCards).Where(c => c != this).Distinct().ToList();
        if (!allCandidates.Any()) return;

        var cszzCandidates = allCandidates.Where(c => c is Cszz).ToList();
        var normalCandidates = allCandidates.Where(c => c is not Cszz).ToList();

        // The count is capped by the number of candidates, so 2 candidates with a total of 3
        // exhaust only 2.
        int remain = Math.Min(totalCount, allCandidates.Count);

        // 抽Cszz
        while (remain > 0 && cszzCandidates.Any())
        {
            var selected = rng.NextItem(cszzCandidates);
            if (selected == null) continue;
            cszzCandidates.Remove(selected);
            normalCandidates.Remove(selected);
            await CardCmd.Exhaust(choiceContext, selected, false);
            remain--;
        }

        // 抽普通卡
        while (remain > 0 && normalCandidates.Any())
        {
            var selected = rng.NextItem(normalCandidates);
            if (selected == null) continue;
            normalCandidates.Remove(selected);
            await CardCmd.Exhaust(choiceContext, selected, false);
            remain--;
        }
    }

    /// <summary>
    /// Runs the exhaust step with the fixed count of 3.
    /// </summary>
    private async Task TriggerRupture(PlayerChoiceContext choiceContext)
    {
        await ExhaustRandomResolveCardsFromDrawAndDiscard(choiceContext, resolveExhaustTotalCount);
    }

    /// <summary>
    /// 卡牌效果：消耗实际费用，播施法动画+音效，伤害目标，从弃牌堆选一张牌复制到手牌，若其不带 Cspy 则随机消耗抽牌堆和弃牌堆中的 3 张牌
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The cost is checked and paid before anything else, so a shortfall ends the play with no
        // animation, damage or selection.
        var actualCost = GetActualManaCost();
        var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        if (currentMana < actualCost) return;

        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualCost, Owner.Creature, this);

        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            attackAnimState: "Cast",
            delay: Owner.Character.CastAnimDelay);

        PlayCastSound();

        // Damage is dealt only when the play has a target.
        if (cardPlay.Target != null)
        {
            await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                .FromCard(this)
                .Targeting(cardPlay.Target)
                .WithHitFx("vfx/vfx_starry_impact", null, null)
                .Execute(choiceContext);
        }

        var discardPile = PileType.Discard.GetPile(Owner);
        var candidates = discardPile.Cards.ToList();

        // An empty discard pile skips both the selection and the rupture.
        if (candidates.Count > 0)
        {
            // The selection prompt asks for a single card under a localized title.
            var prefs = new CardSelectorPrefs(new LocString("cards", "CSJCHX_SELECT_TITLE"), 1);
            var selectedCards = await CardSelectCmd.FromSimpleGrid(choiceContext, candidates, Owner, prefs);

            if (selectedCards != null && selectedCards.Any())
            {
                var selected = selectedCards.First();
                
                // Both the canonical and the current keywords are checked, so a card that has
                // gained Cspy also counts.
                var hasCspy = selected.CanonicalKeywords?.Contains(MyKeywords.Cspy) == true ||
                              selected.Keywords?.Contains(MyKeywords.Cspy) == true;

                // A clone is added to hand as a generated card, while the selected original stays
                // in the discard pile.
                var clonedCard = selected.CreateClone();
                CardCmd.PreviewCardPileAdd(await CardPileCmd.AddGeneratedCardToCombat(clonedCard, PileType.Hand, Owner), 1.5f, CardPreviewStyle.MessyLayout);

                // The rupture runs only for a card without Cspy, and the clone is already in hand,
                // so it cannot be one of the exhausted cards.
                if (!hasCspy)
                {
                    await TriggerRupture(choiceContext);
                }
            }
        }
    }

    protected override void OnUpgrade()
    {
        // Upgrading sets both the field and the live variable, raising damage from 12 to 16.
        _damageAmount = UpgradedDamage;
        DynamicVars.Damage.BaseValue = _damageAmount;
    }
}

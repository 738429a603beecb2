/*
 * Defines a one-cost common Skill card aimed at an enemy. When played, it takes Strength from the
 * target and gives it an equal Mlgwrh stack, then copies a random Cspy-keyword card from the
 * discard pile into the draw pile. If the hand is crowded, it also exhausts two cards from the
 * draw and discard piles. The constants feed the base constructor, the frame choice and the
 * hand-size threshold that the gold glow and the exhaust step share. OnPlay runs these steps in a
 * fixed order, and every random pick uses the run's Shuffle stream.
 */
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.InspectScreens;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards;


/// <summary>
/// Registered into the Evrevel card pool; the card pool, not the epoch list, decides where it can
/// appear.
/// </summary>
[RegisterCard(typeof(Pools.EvrevelCardPool))]
public class Cscrzs : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    private const int copyCount = 1;
    
    private const int ruptureAmount = 2;          // 破裂层数
    /// <summary>
    /// Threshold on the number of other cards in hand, compared against the same count in both
    /// ShouldGlowGoldInternal and OnPlay.
    /// </summary>
    private const int ruptureTriggerOtherHandCount = 7; // 其他手牌数量限制

    protected override HashSet<CardTag> CanonicalTags => new HashSet<CardTag>() { CardTag.Defend };

    /// <summary>
    /// Tips for the two powers that OnPlay applies to the target.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
        HoverTipFactory.FromPower<StrengthPower>(),
        HoverTipFactory.FromPower<Mlgwrh>()];

    /// <summary>
    /// OnPlay and OnUpgrade read the first var by the key "EVREVEL-Bsjs", so that key must match
    /// BsjsVar's name.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new BsjsVar(3), // 力量损失
        new EdbhVar(2) // 破裂层数
    ];
    /// <summary>
    /// OnPlay searches the discard pile for this same keyword, so discarded copies of this card can
    /// themselves be chosen for duplication.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Cspy];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/cscrzs.png",
        FramePath: GetFramePathByType()
    );
    
    /// <summary>
    /// type is the constant Skill, so this always yields the skill frame, and the default arm falls
    /// back to the same path.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    /// <summary>
    /// Glows exactly when OnPlay's exhaust step would not fire: with 6 other cards in hand it glows
    /// and skips exhausting, and with 7 or more it stops glowing and exhausts.
    /// </summary>
    protected override bool ShouldGlowGoldInternal
    {
        get
        {
            // 获取手牌
            var handPile = PileType.Hand.GetPile(base.Owner);
        
            // 统计除自己之外的手牌数量
            int otherCardCount = handPile.Cards.Count(c => c != this);
        
            // 如果其他手牌数量 < 7，则发光
            return otherCardCount < ruptureTriggerOtherHandCount;
        }
    }

    public Cscrzs() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    { }
    
    /// <summary>
    /// 从抽牌堆和弃牌堆中随机选择最多 totalCount 张牌并消耗，优先选择 Cszz 牌
    /// </summary>
    private async Task ExhaustRandomResolveCardsFromDrawAndDiscard(
        PlayerChoiceContext choiceContext,
        int totalCount)
    {
        // The exhaust loops and OnPlay's copy pick all draw from the run's Shuffle stream, so each
        // pick advances the same sequence.
        Rng rng = Owner.RunState.Rng.Shuffle;

        var drawCards = PileType.Draw.GetPile(Owner).Cards;
        var discardCards = PileType.Discard.GetPile(Owner).Cards;

        // 排除自身，去重
        var allCandidates = drawCards.Concat(discardCards)
            .Where(c => c != this)
            .Distinct()
            .ToList();

        // With no candidates, nothing is exhausted.
        if (!allCandidates.Any())
            return;

        // 分离 Cszz 牌和普通牌
        var cszzCandidates = allCandidates.Where(c => c is Cszz).ToList();
        var normalCandidates = allCandidates.Where(c => c is not Cszz).ToList();
        
        // Caps the total exhausted. For example, totalCount 2 with one Cszz and five other cards
        // exhausts the Cszz card and then one random other card, while a single candidate caps
        // remain at 1.
        int remain = Math.Min(totalCount, allCandidates.Count);

        // 优先抽取 Cszz 牌
        while (remain > 0 && cszzCandidates.Any())
        {
            var selected = rng.NextItem(cszzCandidates);
            if (selected == null)
                continue;

            cszzCandidates.Remove(selected);
            normalCandidates.Remove(selected); // 同步移除避免重复
            // Each exhaust is awaited before the next pick, so the exhausts resolve one at a time.
            await CardCmd.Exhaust(choiceContext, selected);
            remain--;
        }

        // 再从剩余的牌中随机抽取
        while (remain > 0 && normalCandidates.Any())
        {
            var selected = rng.NextItem(normalCandidates);
            if (selected == null)
                continue;

            normalCandidates.Remove(selected);
            await CardCmd.Exhaust(choiceContext, selected);
            remain--;
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 1. 力量损失 + 挫志
        if (cardPlay.Target != null)
        {
            // BaseValue is truncated to int; OnUpgrade adds 2 to it, so a base of 3 becomes 5.
            int strengthLoss = (int)this.DynamicVars["EVREVEL-Bsjs"].BaseValue;

            // A non-positive value skips both powers, so the Strength loss and Mlgwrh are applied
            // together with the same amount or not at all.
            if (strengthLoss > 0)
            {
                await PowerCmd.Apply<StrengthPower>(choiceContext, cardPlay.Target, -strengthLoss, Owner.Creature, this);
                await PowerCmd.Apply<Mlgwrh>(choiceContext, cardPlay.Target, strengthLoss, Owner.Creature, this);
            }
        }

        // 2. 从弃牌堆随机选择带该关键词的牌，生成副本进抽牌堆
        CardPile discardPile = PileType.Discard.GetPile(Owner);
        // Because && binds tighter than ||, a card qualifies if either its canonical keywords or
        // its current keywords contain Cspy, and each list is checked only when it is non-null.
        var candidates = discardPile.Cards
            .Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Any(k => k == MyKeywords.Cspy)
                     || c.Keywords != null && c.Keywords.Any(k => k == MyKeywords.Cspy))
            .ToList();

        if (candidates.Count > 0)
        {
            Rng rng = Owner.RunState.Rng.Shuffle;
            CardModel? selected = rng.NextItem(candidates);
            // Returning here also skips the hand-size exhaust step below, not only the copy.
            if (selected == null) return;

            for (int i = 0; i < copyCount; i++)
            {
                // Each copy is a fresh clone, added to the draw pile as a generated card and then
                // previewed; with copyCount 1, exactly one copy is made.
                CardModel clonedCard = selected.CreateClone();
                CardCmd.PreviewCardPileAdd(
                    await CardPileCmd.AddGeneratedCardToCombat(clonedCard, PileType.Draw, Owner),
                    1.5f
                );
            }
        }
        
        // Runs after the copy is added, so the new clone in the draw pile can itself be exhausted
        // by the next step.
        CardPile handPile = PileType.Hand.GetPile(Owner);
        int otherCardCount = handPile.Cards.Count(c => c != this);
        if (otherCardCount >= ruptureTriggerOtherHandCount)
        {
            // Exhausts at most two cards, taking Cszz cards first.
            await ExhaustRandomResolveCardsFromDrawAndDiscard(choiceContext, 2);
        }
    }
    
    // 升级时增加力量损失
    protected override void OnUpgrade()
    {
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(2); 
    }
}

/*
 * Implements a skill that discards up to EVREVEL-Bsjs chosen hand cards and draws 4. Unless one of
 * the discarded cards carried Cspy, it then exhausts random cards from the draw and discard piles,
 * with Cszz cards taken first. RefreshCost keeps the energy cost in step with the owner's Mlyq. It
 * runs when the card enters combat, whenever Mlyq changes, at the owner's turn start, and after
 * each other card the owner plays. GrantedFreeByCscsyj is a public flag that, while true, pins the
 * cost at 0 until played; OnPlay clears it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EVREVEL.Scripts.Timeline;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using Godot;
using MegaCrit.Sts2.Core.Helpers;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.DynamicVars;
using MegaCrit.Sts2.Core.Random;


namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Skill that discards up to EVREVEL-Bsjs chosen hand cards and then draws 4. If none of the discarded
/// cards carries Cspy, it exhausts up to 4 random cards from the draw and discard piles. Its cost
/// falls as the owner's Mlyq grows.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct3Epoch))]
public class Csqmtl(
) : ModCardTemplate(
    energyCost: energyCost,
    type: type,
    rarity: rarity,
    targetType: targetType,
    showInCardLibrary: shouldShowInCardLibrary
) {
    // 相关数据
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// OnPlay draws this const directly; CardsVar gets the same number only for display.
    /// </summary>
    private const int DrawCount = 4;
    /// <summary>
    /// Passed straight to the exhaust helper. EdbhVar is seeded with the same 4 for display, so
    /// changing one does not change the other.
    /// </summary>
    private const int ResolveExhaustTotalCount = 4;
    /// <summary>
    /// With a threshold of 1, a single discarded Cspy card is enough to skip the exhaust step.
    /// </summary>
    private const int ResolveRequiredCspyCount = 1;
    /// <summary>
    /// Checked first in RefreshCost, where it overrides the Mlyq-based cost.
    /// </summary>
    public bool GrantedFreeByCscsyj { get; set; } = false;

    // 补充图标数值
     protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[] { 
        new CardsVar(DrawCount), 
        new BsjsVar(2m),         
        new EdbhVar(ResolveExhaustTotalCount)
    };

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => Array.Empty<IHoverTip>();
    public override IEnumerable<CardKeyword> CanonicalKeywords => [
        MyKeywords.Cspy,
    ];

    // 可使用的卡图
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/csqmtl.png",
        PortraitTexture2DPath: null,
        FramePath: GetFramePathByType(),
        PortraitBorderPath: null,
        BundledPortraitPath: null,
        BundledPortraitTexture2DPath: null,
        LargePortraitPath: null,
        LargePortraitTexture2DPath: null,
        BannerTexturePath: null,
        FrameMaterialPath: null,
        OverlayMaterialPath: null
    );

    private string GetFramePathByType() {
        return type switch {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
       

    private void PlayCastSound() {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (sound == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = sound;
        player.Finished += () => player.QueueFree();

        var combatRoom = NCombatRoom.Instance;
        combatRoom?.AddChildSafely(player);
        player.Play();
    }


    /// <summary>
    /// Each 2 Mlyq lowers the cost by 1, using integer division. For example, 3 Mlyq gives 3/2 = 1
    /// and a cost of 1, while 5 Mlyq gives 2 and a cost of 0. The clamp keeps the result in 0..2,
    /// so a large stack cannot go below 0 and a negative amount cannot raise the cost above 2.
    /// </summary>
    private int GetCostByCurrentYq() {
        var yqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        var reduce = yqAmount / 2;
        var resultCost = energyCost - reduce;
        return Math.Clamp(resultCost, 0, energyCost);
    }

    private void RefreshCost() {
        // Hooks can fire while the card has no owner or creature; in that case the cost is left
        // unchanged.
        if (Owner == null || Owner.Creature == null) return;

        // 被免费化时：本回合或直到打出前保持0费
        if (GrantedFreeByCscsyj) {
            // This is the only branch that uses the until-played setter, so a free grant outlasts
            // the turn until the card is played.
            EnergyCost.SetThisTurnOrUntilPlayed(0);
            return;
        }
        // The value only lasts for the current turn, so AfterPlayerTurnStart has to reapply it
        // every turn.
        EnergyCost.SetThisTurn(GetCostByCurrentYq());
    }

    /// <summary>
    /// Gathers cards from the draw and discard piles, leaving out this card itself. Distinct drops
    /// any card that appears twice in the combined list.
    /// </summary>
    private async Task ExhaustRandomResolveCardsFromDrawAndDiscard(PlayerChoiceContext choiceContext, int totalCount) {
        var shuffleRng = Owner.RunState.Rng.Shuffle;

        var drawCards = PileType.Draw.GetPile(Owner).Cards;
        var discardCards = PileType.Discard.GetPile(Owner).Cards;

         var allCandidates = drawCards
                .Concat(discardCards)
                .Where(c => c != this)
                .Distinct()
                .ToList();

        if (!allCandidates.Any()) return;

        // 消耗的优先级：先随机消耗 Cszz 牌，不足时再随机消耗其他牌
        var cszzCandidates = allCandidates.Where(c => c is Cszz).ToList();
        var normalCandidates = allCandidates.Where(c => c is not Cszz).ToList();

        // Caps the exhaust count at the number of candidates. For example, with totalCount 4 and 3
        // candidates, exactly 3 cards are exhausted.
        var remain = Math.Min(totalCount, allCandidates.Count);

        // The first loop removes random Cszz cards until the quota is met or none remain. The
        // second loop fills whatever quota is left from the other cards.
        while (remain > 0 && cszzCandidates.Any()) {
            var selected = shuffleRng.NextItem(cszzCandidates);
            if (selected == null) continue;

            cszzCandidates.Remove(selected);
            normalCandidates.Remove(selected);
            await CardCmd.Exhaust(choiceContext, selected,causedByEthereal: false, causedByPlay: false);
            remain--;
        }
        while (remain > 0 && normalCandidates.Any()) {
            var selected = shuffleRng.NextItem(normalCandidates);
            if (selected == null) continue;

            normalCandidates.Remove(selected);
            await CardCmd.Exhaust(choiceContext, selected, causedByEthereal: false, causedByPlay: false);
            remain--;
        }
    }

   
    /// <summary>
    /// Sets the starting cost when this card enters combat, because the Mlyq hooks may not have
    /// fired yet.
    /// </summary>
    public override Task AfterCardEnteredCombat(CardModel card) {
        if (card != this) return Task.CompletedTask;

        RefreshCost();
        return Task.CompletedTask;
    }

   
    public override Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext,
        PowerModel power,
        decimal amount,
        Creature? applier,
        CardModel? cardSource) {
        // Any change to Mlyq triggers a refresh, but the new cost is always read from the owner's
        // own Mlyq amount.
        if (power is not Mlyq) return Task.CompletedTask;

        RefreshCost();
        return Task.CompletedTask;
    }

    
    /// <summary>
    /// At the start of the owner's turn, the per-turn cost that ran out is reapplied.
    /// </summary>
    public override Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player) {
        if (player != Owner) return Task.CompletedTask;

        RefreshCost();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Cards played by other players are ignored. After each of the owner's other cards, the cost
    /// is recomputed, which also reapplies the Mlyq cost or the free state.
    /// </summary>
    public override Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay) {
        if (cardPlay.Card.Owner != Owner) return Task.CompletedTask;
        if (cardPlay.Card == this) return Task.CompletedTask; // 本卡逻辑中会清除免费状态，避免本卡自身触发再刷新

        RefreshCost();
        return Task.CompletedTask;
    }


    // 卡牌效果

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {

        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay); //施法
        PlayCastSound();
        // Clearing the flag here, inside the card's own play, is why AfterCardPlayed skips this
        // card.
        GrantedFreeByCscsyj = false;


        var handPile = PileType.Hand.GetPile(Owner);
        // Bsjs starts at 2 and becomes 3 after the upgrade; the cast turns the decimal base value
        // into a whole number.
        var maxDiscardCount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue; // 最多选择的弃牌数量。（玩家可不选）
        // For example, with a max of 2 and only 1 card in hand, at most 1 card can be picked. With
        // an empty hand the prompt is skipped entirely and the count stays 0.
        var selectableCount = Math.Min(maxDiscardCount, handPile.Cards.Count);
        var discardedCspyCount = 0; // 用于判断是否满足“回盎”条件（必须至少弃掉 1 张词条牌）。

        if (selectableCount > 0) {

            // A minimum of 0 lets the player confirm without picking anything.
            var selectedCards = await CardSelectCmd.FromHandForDiscard(//弃牌
                choiceContext,
                Owner,
                new CardSelectorPrefs(CardSelectorPrefs.DiscardSelectionPrompt, 0, selectableCount),
                filter: null,
                source: this
            );

            foreach (var card in selectedCards) {
                // Both the canonical and the runtime keyword lists are checked, so cards that
                // gained Cspy during combat, such as through Cssysz's AddKeyword, also count.
                // Counting happens before the discard.
                var hasCanonicalKeyword = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Cspy);
                var hasRuntimeKeyword = card.Keywords != null && card.Keywords.Contains(MyKeywords.Cspy);

                if (hasCanonicalKeyword || hasRuntimeKeyword) {
                    discardedCspyCount++;
                }
            }

            if (selectedCards.Any()) {
                await CardCmd.Discard(choiceContext, selectedCards);
            }    
        }

      
        // The draw happens whether or not anything was discarded, and it uses the const DrawCount
        // of 4.
        await CardPileCmd.Draw(//抽牌
            choiceContext,
            DrawCount,
            Owner
        );

        // Passing with no cards selected also leaves the count at 0, so this exhaust runs in that
        // case too.
        if(discardedCspyCount < ResolveRequiredCspyCount){
            await ExhaustRandomResolveCardsFromDrawAndDiscard(
                choiceContext, 
                ResolveExhaustTotalCount
            );
        }
      
       
        
    }



    protected override void OnUpgrade() { //弃牌上限+1
        // Raises the discard cap from 2 to 3; the cost and the draw count stay the same.
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(1m);
    }
}

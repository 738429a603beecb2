/*
 * Implements a power card targeting its owner. After the cast animation and a sound, the player
 * picks a hand card that gains the Cspy keyword. Random cards from the draw and discard piles are
 * then exhausted, with Cszz cards taken first. The exhaust count is read from the EVREVEL-Edbh
 * var, which is seeded with 2. The exhaust helper follows the same steps as the one in Csqmtl: it
 * builds a candidate list, caps the count at that list's size, then works through Cszz cards
 * before any others.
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
/// Power card costing 1 energy, 0 once upgraded. It adds Cspy to one chosen hand card, then
/// exhausts EVREVEL-Edbh (2) random cards from the draw and discard piles.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct3Epoch))]
public class Cssysz(
) : ModCardTemplate(
    energyCost: energyCost,
    type: type,
    rarity: rarity,
    targetType: targetType,
    showInCardLibrary: shouldShowInCardLibrary
) {
    // 相关数据
    private const int energyCost = 1;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    // 补充图标数值
     protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[] { 
        new EdbhVar(2),
    };
    /// <summary>
    /// The card itself carries Cspy, so discarding it to Csqmtl counts toward that card's
    /// condition.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => [
        MyKeywords.Cspy,
    ];

    // 可使用的卡图
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/cssysz.png",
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
       

    /// <summary>
    /// Uses a different clip from the other cards. The node frees itself when playback finishes,
    /// and it is only attached when a combat room instance exists.
    /// </summary>
    private void PlayCastSound() {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlsjtz.mp3");
        if (sound == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = sound;
        player.Finished += () => player.QueueFree();

        var combatRoom = NCombatRoom.Instance;
        combatRoom?.AddChildSafely(player);
        player.Play();
    }


    /// <summary>
    /// Candidates are the draw and discard piles minus this card, with duplicates removed. For
    /// example, with Edbh at 2 and candidates made of 1 Cszz card plus 5 others, the Cszz card is
    /// exhausted first, then 1 random other card.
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

        // If fewer candidates exist than requested, only that many are exhausted, and an empty
        // candidate list returns before any random draw.
        var remain = Math.Min(totalCount, allCandidates.Count);

        while (remain > 0 && cszzCandidates.Any()) {
            var selected = shuffleRng.NextItem(cszzCandidates);
            if (selected == null) continue;

            cszzCandidates.Remove(selected);
            normalCandidates.Remove(selected);
            await CardCmd.Exhaust(choiceContext, selected, causedByEthereal: false, causedByPlay: false);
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
    

    // 卡牌效果

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {

        // The animation is awaited before the sound starts and before the selection prompt opens.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay); //施法

        PlayCastSound();

        // Prompts for one hand card using the enchant selection prompt.
        var selectedCards =  await CardSelectCmd.FromHand(//选择赋予特殊
            choiceContext,
            Owner,
            new CardSelectorPrefs(CardSelectorPrefs.EnchantSelectionPrompt, 1),
            filter: null,
            source: this
        );

        foreach (var card in selectedCards) {
            // The keyword is added at runtime, so it shows up in the card's Keywords list rather
            // than in its CanonicalKeywords.
            card.AddKeyword(MyKeywords.Cspy); //赋予词条
        }


        // The var's decimal base value is cast to int, which drops any fractional part before it
        // is used as the exhaust count.
        await ExhaustRandomResolveCardsFromDrawAndDiscard(
            choiceContext, 
            (int)DynamicVars["EVREVEL-Edbh"].BaseValue 
        );


    }



    protected override void OnUpgrade() //减少1费
    {
        // Lowers the cost from 1 to 0; the exhaust count from Edbh stays the same.
        EnergyCost.UpgradeBy(-1);
    }
}

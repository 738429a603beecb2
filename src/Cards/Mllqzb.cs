/*
 * Defines a self-targeted Skill card that lets the owner exhaust Status and Curse cards from hand
 * and turns their number into powers. After the cast animation and sound, it checks the hand for
 * eligible cards and opens a selection allowing zero up to three of them, or four when upgraded.
 * It exhausts the picks, gives the owner one Mlyq stack per card, and applies Mlmd to every
 * hittable enemy at 5 per card, doubled if the owner has Mlmllbnl. Upgrading also lowers the
 * energy cost from 2 to 1.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using System.Collections.Generic;
using System.Linq;
using Godot;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mllqzb : ModCardTemplate
{
    private const int energyCost = 2; // 2费
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>升级后最大可选牌数</summary>
    private const int UpgradedMaxSelectCount = 4;
    /// <summary>数值转换倍率，可自行调整</summary>
    private const int NumbnessMultiplier = 5;
    /// <summary>
    /// This is the displayed selection limit. OnUpgrade sets it and the MaxSelect variable to 4 so
    /// the card text matches what OnPlay allows.
    /// </summary>
    private int _maxSelectCount = 3;

    public Mllqzb() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("MaxSelect", _maxSelectCount),
        new DynamicVar("EVREVEL-MLLQZB-MANA-REWARD", decimal.Zero).WithSharedTooltip("EVREVEL-MLLQZB-EXTRA", "static_hover_tips"),
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [

        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile =>
        new(
            "res://EVREVEL/ui/cards/mllqzb.png",
            null,
            GetFramePathByType(),
            null,
            null,
            null,
            null,
            null,
            null
        );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://SlayTheAmethyst/ui/cards/frame_greygreen.png"
        };
    }
    
    /// <summary>
    /// Follows the same pattern as the other sound helpers: it is not awaited, and it is silently
    /// skipped when the asset fails to load.
    /// </summary>
    private void PlayCastSound()
    {
        // 加载音频文件
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (stream == null)
            return;
        
        // 创建播放器
        var player = new AudioStreamPlayer();
        player.Stream = stream;
        
        // 播放完成后自动销毁
        player.Finished += () => player.QueueFree();
        
        // 添加到场景树
        NCombatRoom.Instance?.AddChildSafely(player);
        
        player.Play();
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "Cast",
            Owner.Character.CastAnimDelay);
        PlayCastSound();
        IReadOnlyList<CardModel> handCards = PileType.Hand.GetPile(Owner).Cards;
        List<CardModel> candidates = handCards
            .Where(c => c.Type == CardType.Status || c.Type == CardType.Curse)
            .ToList();

        // With no Status or Curse card in hand the play ends here, after the animation and sound,
        // with nothing exhausted and no powers applied.
        if (candidates.Count == 0)
            return;

        // Uses IsUpgraded rather than the field. Both give 4 once upgraded, so the limit is 3
        // before the upgrade and 4 after.
        int maxSelect = IsUpgraded ? UpgradedMaxSelectCount : _maxSelectCount;
        // minSelect 0 lets the player confirm without picking anything, which leads to the early
        // return below.
        var prefs = new CardSelectorPrefs(
            new LocString("cards", "MLLQZB_SELECT_TITLE"),
            minSelect: 0,
            maxSelect: maxSelect);

        // The filter repeats the candidate test so only Status and Curse cards can be chosen.
        IEnumerable<CardModel> selectedCards = await CardSelectCmd.FromHand(
            choiceContext,
            Owner,
            prefs,
            c => c.Type == CardType.Status || c.Type == CardType.Curse,
            this);

        if (selectedCards == null || !selectedCards.Any())
            return;

        int consumedCount = selectedCards.Count();
        // Each selected card is exhausted in turn, and each exhaust is awaited before the next.
        foreach (CardModel card in selectedCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }
        if (consumedCount > 0)
        {
            // Mlyq is applied in one call with the full count, not once per card; exhausting 3
            // cards, for example, applies 3 stacks.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                consumedCount,
                Owner.Creature,
                this
            );
        }

        // Worked example: 3 picked cards give 3 × 5 = 15 Mlmd per enemy, or 30 with Mlmllbnl.
        int numbnessAmount = consumedCount * NumbnessMultiplier;
        bool hasManaReward = Owner.Creature.HasPower<Mlmllbnl>();
        if (hasManaReward)
        {
            numbnessAmount *= 2;
        }
        // Each hittable enemy gets the full amount; it is not split among them. When CombatState
        // is null this step is skipped, but the exhaust and Mlyq steps above have already run.
        if (numbnessAmount > 0 && CombatState != null)
        {
            foreach (Creature enemy in CombatState.HittableEnemies)
            {
                await PowerCmd.Apply<Mlmd>(
                    choiceContext,
                    enemy,
                    numbnessAmount,
                    Owner.Creature,
                    this
                );
            }
        }
    }

    /// <summary>
    /// Energy cost goes from 2 to 1 and the selection limit from 3 to 4.
    /// </summary>
    protected override void OnUpgrade()
    {
        EnergyCost.UpgradeBy(-1);
        _maxSelectCount = UpgradedMaxSelectCount;
        DynamicVars["MaxSelect"].BaseValue = _maxSelectCount;
    }
}

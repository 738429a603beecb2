/*
 * A zero-energy skill card whose real price is paid from the owner's Mlml power amount rather than
 * energy. Its cost starts at one and is reduced by the owner's Mlxhtz amount, with a floor of
 * zero. The computed "ManaCost" variable uses this formula for display, and GetActualManaCost uses
 * it for the play check and the payment. IsPlayable blocks the card unless Mlml covers that cost,
 * and OnPlay checks it again before spending. A play then moves up to three random exhausted cards
 * into the draw pile and draws the Cards variable's count.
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
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.TreasureRoomRelic;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Cshcmy : ModCardTemplate
{
    /// <summary>
    /// Energy cost stays 0 because the real price is taken from Mlml inside OnPlay.
    /// </summary>
    private const int energyCost = 0; // 卡牌本身费用为0
    private const CardType type = CardType.Skill; // 技能牌
    private const CardRarity rarity = CardRarity.Common; // 稀有度：普通
    private const TargetType targetType = TargetType.Self; // 作用于自身
    private const bool shouldShowInCardLibrary = true; // 是否在本局游戏卡库中展示

    private const int recycleCount = 3; // 消耗堆回收数量
    private const int drawCount = 2; // 抽牌数量

    private const int BaseManaCost = 1; // 实际支付费用：1 点魔力

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("Recycle", recycleCount), // 消耗堆回收数量
        new CardsVar(drawCount), // 抽牌数量
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, _) => // 实际消耗：1 费用（魔力足够时）
        {
            // Without a card or owning creature the display falls back to the base cost of 1.
            if (card == null) return BaseManaCost;
            var creature = card.Owner?.Creature;
            if (creature == null) return BaseManaCost;
            var mlxhtzPower = creature.GetPowerAmount<Mlxhtz>();
            // With Mlxhtz 1 the cost is max(0, 1 - 1) = 0, with Mlxhtz 3 it is max(0, -2) = 0, and
            // with no Mlxhtz it stays 1.
            return mlxhtzPower > 0 ? Math.Max(0, BaseManaCost - mlxhtzPower) : BaseManaCost;
        })
    ];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/cshcmy.png",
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

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    public Cshcmy() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    // 计算实际费用的方法（扣除幻叶效果）
    private int GetActualManaCost()
    {
        var mlxhtzPower = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return mlxhtzPower > 0 ? Math.Max(0, BaseManaCost - mlxhtzPower) : BaseManaCost;
    }
    
    /// <summary>
    /// Each call makes a new player that queues itself for freeing when the sound finishes, so
    /// repeated casts do not share one player.
    /// </summary>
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

    // 🔥 核心：无论费用是不是0都强制重写判定，不拦截！
    protected override bool IsPlayable
    {
        get
        {
            // The base check runs first, so the Mlml condition can only narrow when the card is
            // playable.
            if (!base.IsPlayable) return false;
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // For example, with 0 Mlml and 1 Mlxhtz the cost is 0, so the card is still playable.
            return currentMana >= GetActualManaCost();
        }
    }
    
    /// <summary>
    /// 卡牌效果：播放施法动画 + 音效，消耗 1 点魔力，从消耗堆回收 3 张牌到抽牌堆，抽牌 2 张
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation, sound and VFX run before the cost check at resolution, so they play even
        // if the card stops there.
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            attackAnimState: "Cast",
            delay: Owner.Character.CastAnimDelay);

        PlayCastSound();
        
        var creature = Owner.Creature;
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(creature);
        if (creatureNode != null)
        {
            // A pink shiv VFX is thrown from the creature to itself at half scale, and only when
            // its combat node exists.
            var vfx = NShivThrowVfx.Create(creature, creature, new Color("ff69b4"));
            if (vfx != null)
            {
                vfx.Scale = new Vector2(0.5f, 0.5f);
            }
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }

        var actualCost = GetActualManaCost();
        var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        // If Mlml no longer covers the cost at resolution, the play ends without paying, recycling
        // or drawing.
        if (currentMana < actualCost) return;

        // Payment is made by applying a negative amount of Mlml equal to the actual cost.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            -actualCost,
            Owner.Creature,
            this);

        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        var rng = Owner.RunState.Rng.Shuffle;

        // Copying the pile to a list lets picks be removed as they are made, so the same card is
        // never chosen twice.
        var exhaustedCards = exhaustPile.Cards.ToList();
        // With Recycle at 3 and only 2 exhausted cards, 2 are moved, and with an empty pile the
        // loop does not run.
        int recycleAmt = Math.Min((int)DynamicVars["Recycle"].BaseValue, exhaustedCards.Count);
        for (int i = 0; i < recycleAmt; i++)
        {
            var card = rng.NextItem(exhaustedCards);
            if (card == null) continue;
            exhaustedCards.Remove(card);
            // Each recycled card goes to a random position in the draw pile.
            await CardPileCmd.Add(card, PileType.Draw, CardPilePosition.Random);
        }

        // Draws 2 cards, or 3 after an upgrade.
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
    }

    protected override void OnUpgrade()
    {
        // Upgrading only raises the draw count, while the recycle count and cost stay the same.
        DynamicVars.Cards.UpgradeValueBy(1);
    }
}

/*
 * Defines a 2-energy rare skill that spends gold to make a chosen enemy escape combat, at a price
 * that falls as the enemy loses HP. The price formula appears twice: in the RequiredGold computed
 * variable, which gives the displayed value, and in OnPlay, which charges it. The two must change
 * together. If the owner has the Mlmllbnl power, the price is halved and rounded up. When the
 * owner cannot afford it, OnPlay stops without effect.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.Cards;
#pragma warning disable CA2007
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlhb : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;


    /// <summary>
    /// Upgraded price. The IsUpgraded branches use it directly, and OnUpgrade copies it into
    /// _baseBribeGold.
    /// </summary>
    private const int UpgradedBribeGold = 200;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLHB-EXTRA", 0m).WithSharedTooltip("EVREVEL-MLHB-EXTRA", "static_hover_tips"),
        ModCardVars.Computed("RequiredGold", 0m,
            (CardModel? card, Creature? target) =>
            {
                // The variable shows 0 until both a card and a target are supplied.
                if (card == null) return 0m;
                if (target == null) return 0m;

                var baseGold = card.IsUpgraded ? UpgradedBribeGold : _baseBribeGold;
                var hpRatio = (decimal)target.CurrentHp / target.MaxHp;
                var discount = 1 - hpRatio;
                // Casting to int truncates the discount, so the price rounds up. Example: base 300
                // and an enemy at 33/100 HP give 300 * 0.67 = 201 off and a price of 99. At full
                // HP the price is the whole 300.
                var goldDiscount = (int)(baseGold * discount);
                var finalGold = Math.Max(0, baseGold - goldDiscount);
                var player = card.Owner?.Creature;

                if (player != null && player.HasPower<Mlmllbnl>())
                {
                    // Halves with a ceiling: 99 becomes 50 and 120 becomes 60.
                    finalGold = (int)Math.Ceiling(finalGold / 2m);
                }

                return finalGold;
            })
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];



    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlhb.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType() => type switch
    {
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ => "res://EVREVEL/ui/kakuang/skill.png"
    };


    /// <summary>
    /// Unupgraded price of 300; OnUpgrade replaces it with UpgradedBribeGold.
    /// </summary>
    private int _baseBribeGold = 300;

    public Mlhb() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private void PlayCoinSound()
    {
        // Loads the clip on every call; if it fails to load, no sound plays.
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/coin.mp3");
        if (audioStream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = audioStream;
            // The player node frees itself once playback ends.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {

        // Throws if the play carries no target.
        var targetEnemy = cardPlay.Target ?? throw new ArgumentNullException("cardPlay.Target");


        var baseGold = IsUpgraded ? UpgradedBribeGold : _baseBribeGold;


        // Must match the RequiredGold formula so the charged price equals the one shown.
        var hpRatio = (decimal)targetEnemy.CurrentHp / targetEnemy.MaxHp;
        var discount = 1 - hpRatio;
        var goldDiscount = (int)(baseGold * discount);
        var finalGold = Math.Max(0, baseGold - goldDiscount);


        if (Owner.Creature.HasPower<Mlmllbnl>())
        {
            finalGold = (int)Math.Ceiling(finalGold / 2m);
        }


        int currentGold = Owner.Gold;
        // A price equal to the owner's gold is accepted. Below it, no gold is spent and the enemy
        // stays.
        if (currentGold >= finalGold)
        {

            // Gold is taken by gaining a negative amount.
            await PlayerCmd.GainGold(-finalGold, Owner);
            PlayCoinSound();
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(targetEnemy);
            if (creatureNode != null)
            {
                var yellowVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FFD700"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(yellowVfx);
            }

            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            // The escape comes last, after the gold is taken and the sound, burst and animation
            // have run.
            await CreatureCmd.Escape(targetEnemy, true);
        }
    }

    protected override void OnUpgrade()
    {
        // Keeps _baseBribeGold in line with the IsUpgraded branch of both price calculations.
        _baseBribeGold = UpgradedBribeGold;
    }
}
#pragma warning restore CA2007

/*
 * A common self-targeted skill that applies Mlxhtz to the owner, 1 stack or 2 once upgraded, and
 * Mlxzdj subtracts that amount from its Mlml mana cost. It cannot be played while the hand holds
 * any card whose canonical keywords include Mlcf. The cast animation and sound run when the play
 * is queued, ahead of OnPlay.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlyc : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Instance state shared by the var, OnPlay and OnUpgrade; it is the amount of Mlxhtz applied
    /// on each play.
    /// </summary>
    private int _reduceAmount = 1;

    /// <summary>
    /// MlxhVar receives the field's value at the moment this list is built, which is why OnUpgrade
    /// also writes the new amount into the var.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new MlxhVar(_reduceAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx,
        MyKeywords.Mljx
    ];

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            // Counts Mlcf cards in the owner's hand, and a single one blocks the play; this card's
            // own keywords lack Mlcf, so it never blocks itself.
            var mlcfCardCount = PileType.Hand.GetPile(Owner).Cards.Count(card =>
                card.CanonicalKeywords != null &&
                card.CanonicalKeywords.Contains(MyKeywords.Mlcf)
            );
            return mlcfCardCount == 0;
        }
    }

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlyc.png",
        BigPortraitPath: null,
        FramePath: GetFramePathByType(),
        BannerPath: null,
        FrameMaterialPath: null,
        BigFramePath: null,
        BigBannerPath: null,
        PowerPath: null,
        EnergyIconPath: null
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => ""
        };
    }

    public Mlyc() : base(
        energyCost, type, rarity, targetType, shouldShowInCardLibrary
    )
    {
    }

    /// <summary>
    /// Loads a fixed mp3, and the player frees itself once playback finishes.
    /// </summary>
    private void PlayCastSound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmfrh.mp3");
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    /// <summary>
    /// Runs at enqueue time rather than in OnPlay, and the sound starts once the animation call
    /// returns.
    /// </summary>
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        PlayCastSound();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await PowerCmd.Apply<Mlxhtz>(
            choiceContext, Owner.Creature, _reduceAmount, Owner.Creature, this
        );
    }

    protected override void OnUpgrade()
    {
        // Raises the Mlxhtz amount from 1 to 2 and pushes it to the var under the EVREVEL-Mlxh key
        // so the text matches, then cuts the energy cost from 1 to 0.
        _reduceAmount = 2;
        
        DynamicVars["EVREVEL-Mlxh"].BaseValue = _reduceAmount;
        
        EnergyCost.UpgradeBy(-1);
    }
}

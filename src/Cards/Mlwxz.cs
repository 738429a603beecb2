/*
 * Defines an uncommon one-cost attack card that hits a chosen enemy and then applies the Mllxnl
 * that enemy already carried a second time. OnPlay plays a sound, records the target's Mllxnl
 * amount, throws a red shiv effect and deals the card's damage. Only if the target survived and
 * had some Mllxnl does it show a red vignette and splash and apply that recorded amount again.
 * OnUpgrade raises the damage var that OnPlay reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Commands;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 79情缘毒锣伞 - Attack card.
/// Deal 7 damage. Apply poison equal to mark value.
/// +3 damage.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwxz : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl];
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [HoverTipFactory.FromPower<Mllxnl>()];

    private const int BaseDamage = 7;
    private const int UpgradedDamage = 10;

    /// <summary>
    /// The damage var starts at BaseDamage, and OnPlay reads its BaseValue, so an upgrade through
    /// OnUpgrade changes the hit without any change to OnPlay.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [new DamageVar(BaseDamage, DamageProps.card)];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlwxz.png",
        FramePath: GetFramePathByType());

    private string GetFramePathByType()
    {
        var type = CardType.Attack;
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    public Mlwxz() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Play the attack sound effect at combat scene
    /// </summary>
    private void PlayAttackSound()
    {
        // If the sound resource fails to load, the card plays silently and the rest of OnPlay
        // still runs.
        var soundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlwxz.mp3");
        if (soundStream == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = soundStream;
        // The player frees itself once the clip ends, so repeated plays don't leave idle audio
        // nodes in the combat room.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A target is required because the Mllxnl read, the damage and the follow-up application
        // all use it.
        ArgumentNullException.ThrowIfNull(cardPlay.Target);

        // Play attack sound effect at the very beginning
        PlayAttackSound();

        // Store value before death
        var bleedAmount = cardPlay.Target.GetPowerAmount<Mllxnl>();

        // Create visual effect before dealing damage
        var shivVfx = NShivThrowVfx.Create(Owner.Creature, cardPlay.Target, new Color("ff4444"));
        // The shiv effect is only added when a combat room instance exists, but the damage below
        // runs either way.
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(shivVfx);

        // Deal 7 damage
        await DamageCmd
            .Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash", "ff8844")
            .Execute(choiceContext);

        // Apply poison equal to mark value (if mark > 0)
        if (cardPlay.Target.IsAlive && bleedAmount > 0)
        {
            var vignette = NSmokyVignetteVfx.Create(new Color("ff4444"), new Color("ff4444"));
            if (vignette != null)
            {
                NRun.Instance?.GlobalUi.AddChildSafely(vignette);
            }

            // The splash is placed at the creature node's effect spawn point, so it is skipped
            // when no node is found for the target.
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(cardPlay.Target);
            if (creatureNode != null)
            {
                var splashVfx = NSplashVfx.Create(creatureNode.VfxSpawnPosition, new Color("ff4444"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(splashVfx);
            }

            // This uses the amount read before the hit. For example, a target with 4 Mllxnl that
            // survives gets another 4 applied, while a target with none, or one killed by the hit,
            // gets nothing.
            await PowerCmd.Apply<Mllxnl>(choiceContext, cardPlay.Target, bleedAmount, Owner.Creature, this);
        }
    }

    protected override void OnUpgrade()
    {
        // Adds the difference, 10 − 7 = 3, to the damage var, so an upgraded copy deals 10.
        DynamicVars.Damage.UpgradeValueBy(UpgradedDamage - BaseDamage);
    }
}

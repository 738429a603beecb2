/*
 * Defines a one-cost Attack card aimed at a single enemy. On play it starts a sound and a
 * thrown-blade effect toward the target, then deals damage from the Damage var. Once the hit
 * resolves, it applies Mllxnl stacks taken from the Bsjs var.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Attack card that hits one enemy and then applies Mllxnl stacks to it, taking the amount from the
/// EVREVEL-Bsjs var.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mldjlx() : ModCardTemplate(
    canonicalEnergyCost: energyCost,
    canonicalType: type,
    canonicalRarity: rarity,
    canonicalTargetType: targetType,
    shouldShowInCardLibrary: shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Base values are 7 damage and 3 Bsjs; OnUpgrade raises them to 10 and 5.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(7, ValueProp.Move),
        new BsjsVar(3) 
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [MyKeywords.Mlfl];
    
    /// <summary>
    /// The frame path comes from GetFramePathByType, which is fixed to the attack frame.
    /// </summary>
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mldjlx.png",
        FramePath: GetFramePathByType());

    private string GetFramePathByType()
    {
        const CardType type = CardType.Attack;
        
        // Switches on a local constant, so it always returns the attack frame path.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/Default.png"
        };
    }

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mllxnl>()
    ];
    
    private void PlayAttackSound()
    {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mldjlx.mp3");
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            // The player frees itself when the clip ends, so each play leaves no leftover node.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }
    
    /// <summary>
    /// Only the owner's attack animation plays here; the sound is started in OnPlay instead.
    /// </summary>
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(
            Owner.Creature, 
            "Attack", 
            Owner.Character.CastAnimDelay);
    }

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext, 
        CardPlay cardPlay)
    {
        // The target type is AnyEnemy, so a play without a target throws instead of silently
        // hitting nothing.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        // Both values are cast from decimal to int, which drops any fraction.
        int damageAmount = (int)DynamicVars.Damage.BaseValue;
        int lxnlAmount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
        
        PlayAttackSound();
        
        // The projectile effect is added to the vfx container without being awaited, so it runs
        // alongside the damage command.
        var slashVfx = NShivThrowVfx.Create(
            Owner.Creature, 
            cardPlay.Target, 
            new Color("ff4444"));
        
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(slashVfx);
        
        // Uses the same hex color as the projectile, so the thrown blade and the hit flash match.
        await DamageCmd.Attack(damageAmount)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash", "ff4444")
            .Execute(choiceContext);
        
        // Awaited after the attack, so the stacks land only after the damage has resolved. The
        // owner is the applier and this card is the source.
        await PowerCmd.Apply<Mllxnl>(
            choiceContext, 
            cardPlay.Target,  
            lxnlAmount,       
            Owner.Creature, 
            this);
    }
    
    protected override void OnUpgrade()
    {
        // 伤害+3
        DynamicVars.Damage.UpgradeValueBy(3m);
        // The "EVREVEL-Bsjs" key has to match the name BsjsVar registers, or this lookup fails.
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(2m);
    }
}

/*
 * Defines a 2-cost Ancient attack that consumes part of an enemy's Mlmd stacks and then hits it
 * repeatedly for a share of its current HP. OnPlay removes half the stacks, rounded up, or a
 * quarter, rounded down, once upgraded. It then calls TriggerNumbnessDamage with the remaining
 * count and shrinks that count by a quarter (at least 1) after each hit, stopping at zero or when
 * the target dies. The TotalDamagePreview var reruns the same arithmetic against a simulated HP so
 * the card can show the expected total. Each hit plays a scaled red ground-fire effect and a fire
 * sound.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Screens.ScreenContext;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Csyjel : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    
    /// <summary>
    /// Adds NGroundFireVfx's asset paths to this card's run assets, matching the effect that
    /// PlayFireEffect creates.
    /// </summary>
    protected override IEnumerable<string> ExtraRunAssetPaths => NGroundFireVfx.AssetPaths;

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmd>()
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx,
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed("TotalDamagePreview", 0m, (card, target) =>
        {
            if (card == null) return 0m;
            if (target == null) return 0m;
            // This mirrors OnPlay without touching the target, so the stack split and the hit loop
            // must stay identical to OnPlay for the preview to match. Example: 10 stacks and 100
            // HP, not upgraded, keep 5 stacks. The hits are 3, 2, 2, 1 and 1 while the stacks fall
            // 5→4→3→2→1→0, for a total of 9.
            int stacks = target.GetPowerAmount<Mlmd>();
            if (stacks <= 0) return 0m;
            bool isUpgraded = card.IsUpgraded;
            int totalStacks;
            if (isUpgraded)
            {
                // Upgraded keeps the stacks minus a floored quarter (10 → 8); unupgraded keeps
                // half rounded down (7 → 3). Both match the remainder OnPlay leaves.
                int removeAmount = stacks / 4;
                if (removeAmount < 0) removeAmount = 0;
                totalStacks = stacks - removeAmount;
                if (totalStacks < 0) totalStacks = 0;
            }
            else
            {
                totalStacks = stacks / 2;
            }
            int totalDamage = 0;
            int currentStacks = totalStacks;
            decimal currentHp = target.CurrentHp;
            while (currentStacks > 0 && currentHp > 0M)
            {
                // Each hit is currentHp × stacks / 200, rounded up and at least 1, so a 100 HP
                // target with 5 stacks takes 2.5 → 3.
                decimal damage = (currentHp * currentStacks) / 200M;
                damage = System.Math.Ceiling(damage);
                if (damage < 1M) damage = 1M;
                int damageInt = (int)damage;
                totalDamage += damageInt;
                currentHp -= damageInt;
                if (currentHp <= 0M)
                {
                    break;
                }
                // Stacks drop by a floored quarter but never by less than 1, which guarantees the
                // loop ends; 8 stacks go 8→6→5→4→3→2→1→0.
                int reduceAmount = System.Math.Max(1, (int)(currentStacks * 0.25M));
                currentStacks -= reduceAmount;
                if (currentStacks < 0) currentStacks = 0;
            }
            return totalDamage;
        })
    ];

    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/csyjel.png", null, GetFramePathByType());

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };

    public Csyjel() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }
    
    private void PlayCastSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlhyyx.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    private void PlayFireEffect(Creature target)
    {
        // Nothing is added and no sound plays if Create returns null; the effect is drawn at 1.5
        // times its size inside the combat VFX container.
        var fireVfx = NGroundFireVfx.Create(target, VfxColor.Red);
        if (fireVfx != null)
        {
            SfxCmd.Play("event:/sfx/characters/attack_fire", 1.0f);
            fireVfx.Scale = Vector2.One * 1.5f;
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fireVfx);
        }
    }

    protected override bool IsPlayable => base.IsPlayable;

    private async Task<int> TriggerNumbnessDamage(PlayerChoiceContext choiceContext, Creature target, int currentStacks)
    {
        if (currentStacks <= 0) return 0;

        if (target.IsDead) return 0;

        PlayFireEffect(target);

        // Damage uses the target's HP at the moment of this hit, so each later hit in OnPlay's
        // loop works from what the previous hit left.
        decimal health = target.CurrentHp;
        decimal damage = health * currentStacks / 200M;

        damage = System.Math.Ceiling(damage);

        if (damage < 1M) damage = 1M;

        int damageAmount = (int)damage;

        // The hit carries the Unblockable flag, which is why the preview ignores block.
        await CreatureCmd.Damage(
            choiceContext,
            target,
            damageAmount,
            ValueProp.Unblockable | ValueProp.Unpowered,
            this
        );

        return damageAmount;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Without a target the card does nothing, not even the animation. With zero Mlmd stacks
        // the animation and sound still play, but no stacks are removed and no damage is dealt.
        if (cardPlay.Target == null) return;
        
        var target = cardPlay.Target;
        
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        
        PlayCastSound();
        
        int currentStacks = target.GetPowerAmount<Mlmd>();
        
        if (currentStacks <= 0)
        {
            return;
        }
        
        int remainingStacks;
        
        // Stacks are removed by applying a negative Mlmd amount before any damage. The damage loop
        // then uses the local remainder, not the power's new amount.
        if (IsUpgraded)
        {
            int removeAmount = currentStacks / 4;
            if (removeAmount > 0)
            {
                await PowerCmd.Apply<Mlmd>(
                    choiceContext,
                    target,
                    -removeAmount,
                    Owner.Creature,
                    this
                );
            }
            remainingStacks = currentStacks - removeAmount;
            if (remainingStacks < 0) remainingStacks = 0;
        }
        else
        {
            int halfStacks = currentStacks / 2;
            // This removes the larger half: 7 stacks remove 4 and keep 3.
            int removeAmount = currentStacks - halfStacks;
            if (removeAmount > 0)
            {
                await PowerCmd.Apply<Mlmd>(
                    choiceContext,
                    target,
                    -removeAmount,
                    Owner.Creature,
                    this
                );
            }
            remainingStacks = halfStacks;
        }

        int currentDamageStacks = remainingStacks;
        
        // The loop also stops once the target dies, so any leftover stacks deal nothing.
        while (currentDamageStacks > 0 && target.IsAlive)
        {
            await TriggerNumbnessDamage(choiceContext, target, currentDamageStacks);
            
            int reduceAmount = System.Math.Max(1, (int)(currentDamageStacks * 0.25M));
            currentDamageStacks -= reduceAmount;
            
            if (currentDamageStacks < 0) currentDamageStacks = 0;
        }
    }
    
    /// <summary>
    /// No stats change here; the upgrade takes effect through IsUpgraded in OnPlay and in the
    /// preview.
    /// </summary>
    protected override void OnUpgrade()
    {
    }
}

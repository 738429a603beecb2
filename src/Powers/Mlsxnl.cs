/*
 * Applies a stacking shrink debuff. Each change in stacks rescales the owner's max HP by 0.9 per
 * stack gained, or by its inverse per stack lost, while keeping the HP ratio. It also tweens the
 * creature's node to a scale based on total stacks and plays a sound. At the end of the owner's
 * side turn the stack count is halved. While stacks remain, the owner's powered attacks are
 * multiplied by 0.9 once per stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Cards;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlsxnl : ModPowerTemplate
{
    /// <summary>
    /// Per-stack factor for the on-screen scale, applied once per current stack.
    /// </summary>
    private const float ShrinkVisualScale = 0.948683f;
    /// <summary>
    /// Per-stack factor for max HP changes and for the owner's outgoing powered attack damage.
    /// </summary>
    private static readonly decimal ShrinkStatScale = 0.9m;

    public override STS2RitsuLib.Scaffolding.Content.PowerAssetProfile? AssetProfile =>
        new STS2RitsuLib.Scaffolding.Content.PowerAssetProfile(
            "res://EVREVEL/ui/powers/mlsxnl.png",
            "res://EVREVEL/ui/powers/mlsxnl.png"
        );
    
    public override PowerType Type => PowerType.Debuff;
    
    public override PowerStackType StackType => PowerStackType.Counter;
    
    /// <summary>
    /// Only .mp3 and .wav paths are loaded; any other extension plays nothing. The player frees
    /// itself when playback finishes, and is freed at once if no combat room exists to attach it
    /// to.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream? stream = null;
        if (soundPath.EndsWith(".mp3"))
        {
            stream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            stream = GD.Load<AudioStreamWav>(soundPath);
        }
        
        if (stream != null)
        {
            var sfx = new AudioStreamPlayer();
            sfx.Stream = stream;
            sfx.Finished += () => sfx.QueueFree();
            var combatRoom = NCombatRoom.Instance;
            if (combatRoom == null)
            {
                sfx.Free();
                return;
            }
            combatRoom.AddChildSafely(sfx);
            sfx.Play();
        }
    }
    
    public override async Task AfterPowerAmountChanged(
        PlayerChoiceContext choiceContext,
        PowerModel power,
        decimal amount,
        Creature? applier,
        CardModel? cardSource)
    {
        if (power == this)
        {
            PlaySound("res://EVREVEL/sounds/mlsx.mp3");
            
            // amount is treated as the change in stacks, not the new total. The sound above plays
            // even when that change is zero.
            int delta = (int)amount;
            if (delta == 0) return;

            // The HP ratio is taken before max HP changes, so current HP can be rescaled to match
            // it.
            float hpPercent = (float)Owner.CurrentHp / Owner.MaxHp;

            decimal multiplier = 1m;
            int absDelta = Math.Abs(delta);
            // Max HP 50, current 25, delta +2: multiplier 0.81, new max floor(40.5) = 40, current
            // ceil(40 × 0.5) = 20. Reversing with delta −2: 40 × 1.2345… = 49.38…, ceiled to 50.
            for (int i = 0; i < absDelta; i++)
            {
                multiplier *= (delta > 0 ? ShrinkStatScale : 1m / ShrinkStatScale);
            }

            int newMaxHp;
            if (delta > 0)
            {
                newMaxHp = (int)Math.Floor(Owner.MaxHp * multiplier);
            }
            else
            {
                newMaxHp = (int)Math.Ceiling(Owner.MaxHp * multiplier);
            }

            // Max HP never drops below 1, and the scaled current HP is capped at the new maximum.
            if (newMaxHp < 1) newMaxHp = 1;
            int newCurrentHp = (int)Math.Ceiling(newMaxHp * hpPercent);
            if (newCurrentHp > newMaxHp) newCurrentHp = newMaxHp;

            if (newMaxHp != Owner.MaxHp)
            {
                int maxHpDiff = newMaxHp - Owner.MaxHp;
                if (maxHpDiff > 0)
                {
                    await CreatureCmd.GainMaxHp(Owner, maxHpDiff);
                }
                else if (maxHpDiff < 0)
                {
                    await CreatureCmd.LoseMaxHp(new ThrowingPlayerChoiceContext(), Owner, -maxHpDiff, false);
                }
            }

            // Owner.CurrentHp is read again after the max HP change, so the difference is measured
            // from whatever value that change left.
            if (newCurrentHp != Owner.CurrentHp)
            {
                int currentHpDiff = newCurrentHp - Owner.CurrentHp;
                if (currentHpDiff > 0)
                {
                    await CreatureCmd.Heal(Owner, currentHpDiff, true);
                }
                else if (currentHpDiff < 0)
                {
                    await CreatureCmd.Damage(
                        new ThrowingPlayerChoiceContext(),
                        Owner,
                        -currentHpDiff,
                        ValueProp.Unblockable | ValueProp.Unpowered,
                        null,
                        null);
                }
            }

            // Unlike the HP change, the node scale uses the total stack count; two stacks give
            // 0.948683 squared, about 0.90.
            int newStacks = base.Amount;
            float visualScale = 1.0f;
            for (int i = 0; i < newStacks; i++)
            {
                visualScale *= ShrinkVisualScale;
            }
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner);
            if (creatureNode != null)
            {
                creatureNode.ScaleTo(visualScale, 0.75);
            }
        }
    }
    
    public override async Task AfterSideTurnEnd(
        PlayerChoiceContext choiceContext,
        CombatSide side,
        IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;
        
        if (base.Amount > 0)
        {
            int currentStacks = base.Amount;
            // Integer division halves the count, rounding down: 5 becomes 2 by applying −3, and 1
            // becomes 0 by applying −1.
            int newStacks = currentStacks / 2;
            if (newStacks < currentStacks)
            {
                int decreaseAmount = currentStacks - newStacks;
                await PowerCmd.Apply<Scripts.Powers.Mlsxnl>(choiceContext, Owner, -decreaseAmount, Applier, null, false);
            }
        }
    }
    
    public override decimal ModifyDamageMultiplicative(Creature? target, decimal amount, ValueProp props, Creature? dealer, CardModel? cardSource)
    {
        // Returns the neutral factor 1 for damage that is not dealt by the owner or is not a
        // powered attack. Otherwise, three stacks give 0.729.
        if (dealer != Owner) return 1m;
        if (!props.IsPoweredAttack()) return 1m;
        
        int stacks = base.Amount;
        decimal multiplier = 1m;
        for (int i = 0; i < stacks; i++)
        {
            multiplier *= ShrinkStatScale;
        }
        
        return multiplier;
    }
}

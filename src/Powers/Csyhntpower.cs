/*
 * A counter buff that, whenever its owner causes a positive change to an Mlyq power, applies Mlmd
 * to one random hittable enemy, with the owner as applier.
 */
using System.Linq;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Csyhntpower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/powers/csyhntpower.png", "res://EVREVEL/ui/powers/csyhntpower.png");

    public override async Task AfterPowerAmountChanged(PlayerChoiceContext choiceContext, PowerModel power, decimal amount, Creature? applier, CardModel? cardSource)
    {
        if (amount <= 0 || applier != Owner)
            return;

        if (power is not Mlyq)
            return;

        Player? ownerPlayer = Owner.Player;
        if (ownerPlayer == null)
            return;

        var enemies = CombatState.HittableEnemies.ToList();
        // Returns without effect when no enemy can be hit.
        if (enemies.Count == 0)
            return;
        
        // The Mlmd amount is the owner's current Mlyq total times this power's stacks, not the
        // size of the change. For example, 4 Mlyq and 2 stacks apply 8.
        var currentYq = Owner.GetPowerAmount<Mlyq>();
        var powerStacks = Amount;
        var yuhuoAmount = currentYq * powerStacks;
        
        if (yuhuoAmount <= 0)
            return;

        Flash();
        
        // The target is drawn from the run's combat-targets generator.
        var target = ownerPlayer.RunState.Rng.CombatTargets.NextItem(enemies);
        if (target == null) return;
        await PowerCmd.Apply<Mlmd>(choiceContext, target, yuhuoAmount, Owner, cardSource);
    }
}

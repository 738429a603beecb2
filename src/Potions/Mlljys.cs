/*
 * Defines a common potion, usable at any time and aimed at its owner, that lowers two values by up
 * to two each. It first lowers the counter on the owner's Mlyw relic through UpdateMlnl1Counter,
 * then removes Mlnl1 stacks from the owner's creature by applying a negative amount. The two steps
 * are independent of each other, so a missing relic skips only the first step.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;
using MegaCrit.Sts2.Core.Commands;
using System.Linq;
using MegaCrit.Sts2.Core.Models.Powers;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlljys : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Common;
    public override PotionUsage Usage => PotionUsage.AnyTime;
    public override TargetType TargetType => TargetType.Self;
    
    public override PotionAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/potions/mlljys.png",
        "res://EVREVEL/ui/potions/mlljys.png");

    /// <summary>
    /// Both constants govern both steps: each value drops by ReduceAmount at most, and neither step
    /// takes a value below MinAmount.
    /// </summary>
    private const int ReduceAmount = 2;
    private const int MinAmount = 1;

    protected override IEnumerable<DynamicVar> CanonicalVars => System.Array.Empty<DynamicVar>();
    
    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        // 降低遗物的计数器
        var player = Owner;
        if (player != null)
        {
            var relic = player.GetRelic<Mlyw>();
            if (relic != null)
            {
            int currentCounter = relic.DisplayAmount;
            // The counter is read from DisplayAmount and clamped. For example, 5 becomes 3, while
            // 2 would become 0 and is raised to MinAmount, giving 1.
            int newCounter = currentCounter - ReduceAmount;
            
            // 确保计数器不会小于最小值
            if (newCounter < MinAmount) newCounter = MinAmount;
            
            relic.UpdateMlnl1Counter(newCounter);
            }
        }
        
        // 降低Mlnl1的层数（至少保留1层）
        var creature = Owner!.Creature;
        int currentMlnl1 = creature.GetPowerAmount<Mlnl1>();
        if (currentMlnl1 > 1)
        {
            // One stack is always kept. With 5 stacks toReduce is 2, leaving 3; with 2 stacks it
            // is 1, leaving 1. With 1 or 0 stacks the outer check skips the step entirely.
            int toReduce = Math.Min(ReduceAmount, currentMlnl1 - 1);
            if (toReduce > 0)
            {
                // Stacks are taken away by applying a negative amount, with the owner's creature
                // as both source and target.
                await PowerCmd.Apply<Mlnl1>(
                    choiceContext,
                    creature,
                    -toReduce,
                    target: creature,
                    cardSource: null
                );
            }
        }
    }
}

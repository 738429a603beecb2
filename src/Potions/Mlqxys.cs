/*
 * Defines a common potion, usable only in combat, that removes up to 10 Mlyq stacks from the
 * owner's creature by applying a negative amount.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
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
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;
using MegaCrit.Sts2.Core.Commands;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlqxys : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Common;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.Self;
    
    public override PotionAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/potions/mlqxys.png",
        "res://EVREVEL/ui/potions/mlqxys.png");

    private const int CurseReduce = 10;

    protected override IEnumerable<DynamicVar> CanonicalVars => System.Array.Empty<DynamicVar>();
    
    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        int currentCurse = Owner!.Creature.GetPowerAmount<Mlyq>();
        // Clamping to the current amount keeps the removal from going past zero. For example, 14
        // stacks lose 10 and leave 4, while 6 stacks lose all 6.
        int toReduce = Math.Min(CurseReduce, currentCurse);
        
        // When the creature has no Mlyq, toReduce is 0 and no apply call is made.
        if (toReduce > 0)
        {
            // The owner's creature is both the source and the target, and no card source is
            // linked.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner!.Creature,
                -toReduce,
                target: Owner!.Creature,
                cardSource: null
            );
        }
    }
}

/*
 * Defines a common potion, usable only in combat, that heals the owner's creature and then applies
 * 10 Mlml and 7 Mlyq to that same creature. The steps run in that order, and each is awaited
 * before the next one starts.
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
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;
using MegaCrit.Sts2.Core.Commands;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlmy : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Common;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.Self;
    
    public override PotionAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/potions/mlmy.png",
        "res://EVREVEL/ui/potions/mlmy.png");

    /// <summary>
    /// The heal of 30 is stored as a HealVar, and OnUse reads it through
    /// DynamicVars.Heal.BaseValue. The two power amounts are literals in OnUse and are not among
    /// these variables.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new HealVar(30),
    ];
    
    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        await CreatureCmd.Heal(Owner!.Creature, DynamicVars.Heal.BaseValue, true);
        // The owner's creature is both the source and the target of each power, and no card is
        // linked to either application.
        await PowerCmd.Apply<Mlml>(
            choiceContext, 
            Owner!.Creature, 
            10, 
            target: Owner!.Creature, 
            cardSource: null
        );
        await PowerCmd.Apply<Mlyq>(
            choiceContext, 
            Owner!.Creature, 
            7, 
            target: Owner!.Creature, 
            cardSource: null
        );
    }
}

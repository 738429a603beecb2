/*
 * Defines an uncommon potion, usable only in combat, that deals 20 damage to each living enemy and
 * then applies 6 stacks of Mllxnl to it. Enemies are handled one at a time. For each enemy, two
 * blue effects are spawned at its on-screen node when one exists, then the damage is dealt and the
 * power applied before the loop moves to the next enemy. The two constants feed both the dynamic
 * variables and the actual calls, so changing a constant changes both.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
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
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Content;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlppsl : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Uncommon;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.AllEnemies;
    
    public override PotionAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/potions/mlppsl.png",
        "res://EVREVEL/ui/potions/mlppsl.png");

    /// <summary>
    /// Used both in CanonicalVars and in OnUse, which keeps the shown values and the real effect
    /// equal.
    /// </summary>
    private const int DamageAmount = 20;
    private const int BleedAmount = 6;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(DamageAmount, ValueProp.Move),
        new PowerVar<Mllxnl>(BleedAmount)
    ];

    /// <summary>
    /// Adds a hover tip for Mllxnl next to the potion's own text.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mllxnl>()
    ];
    
    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        var combatState = Owner!.Creature.CombatState;
        // Without a combat state there are no creatures to list, so the potion does nothing.
        if (combatState == null) return;
        
        // Only enemies that are alive are visited. The target argument is not used, so the set of
        // enemies comes from the combat state alone.
        var enemies = combatState.Creatures.Where(c => c.Side == CombatSide.Enemy && c.IsAlive);
        foreach (var enemy in enemies)
        {
            // The node is used only for visuals. If the combat room or the node is missing, both
            // effects are skipped, but the damage and the power are still applied.
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(enemy);
            if (creatureNode != null)
            {
                var splashVfx = NSplashVfx.Create(creatureNode.VfxSpawnPosition, new Color("4488ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(splashVfx);
            }
            
            if (creatureNode != null)
            {
                var impactVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("4488ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impactVfx);
            }
            
            // The damage uses the Move value prop, and the owner's creature is the dealer.
            await CreatureCmd.Damage(
                choiceContext,
                enemy,
                DamageAmount,
                ValueProp.Move,
                Owner!.Creature,
                cardSource: null
            );
            
            // Applied only after the damage call has finished, with the owner's creature as the
            // source and no card source.
            await PowerCmd.Apply<Mllxnl>(
                choiceContext,
                enemy,
                BleedAmount,
                Owner!.Creature,
                null
            );
        }
    }
}

/*
 * Defines a counter-stacked buff that acts after a player's turn starts. If it has any stacks, it
 * lowers its owner's Strength by that many, shows a red effect on the owner, stuns the owner and
 * then removes itself. The player argument is never compared with the owner, so the buff acts on
 * every call.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;
using MegaCrit.Sts2.Core.Models.Cards;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Mlzytxnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/powers/mlzytxnl.png",
        "res://EVREVEL/ui/powers/mlzytxnl.png");

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        int stacks = Amount;
        // A power with zero or fewer stacks stays in place and does nothing.
        if (stacks > 0)
        {
            // Strength is lowered by applying a negative amount, so 3 stacks give -3 Strength.
            // Both the source and the card source are null.
            await PowerCmd.Apply<StrengthPower>(
                choiceContext,
                Owner,
                -stacks,
                null,
                null
            );
            
            // The effect needs the combat room and the owner's node. The stun and the removal
            // happen either way.
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner);
            if (creatureNode != null)
            {
                var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ff4444"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
            }
            await CreatureCmd.Stun(Owner);
            // Removal comes last, after the stun, so Amount has already been read into stacks before
            // the power goes away.
            await PowerCmd.Remove(this);
        }
    }
}

/*
 * Defines a blessing card whose whole effect is to strip the owner's current block. OnChosen plays
 * a hurt animation, reads the block value, and removes exactly that amount. When there is no
 * block, it calls nothing after the animation. The card otherwise shares the hidden Status setup
 * of the other choices.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Context;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Models.Monsters;
using EVREVEL.Scripts.Pools;


namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 神秘深井的虚无：清除所有格挡。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwb04 : ModCardTemplate, KnowledgeDemon.IChoosable
{
    /// <summary>
    /// With no upgrades and no in-combat generation, this card only exists as a copy made by the
    /// picker.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    protected override IEnumerable<DynamicVar> CanonicalVars => [];
    public override CardAssetProfile AssetProfile => new CardAssetProfile("res://EVREVEL/ui/cards/mlwb04.png", null, "res://EVREVEL/ui/kakuang/wbk.png");
    public Mlwb04() : base(
        canonicalEnergyCost: -1,
        type: CardType.Status,
        rarity: CardRarity.Status,
        targetType: TargetType.None,
        shouldShowInCardLibrary:false)
    {
    }
    public async Task OnChosen()
    {
        await CreatureCmd.TriggerAnim(base.Owner.Creature, "hurt", base.Owner.Character.CastAnimDelay);
        // The block is read once, after the animation, and that amount is what gets removed.
        int currentBlock = base.Owner.Creature.Block;
        // Zero block skips the LoseBlock call entirely, so no zero-amount loss is issued.
        if (currentBlock > 0)
        {
            await CreatureCmd.LoseBlock(base.Owner.Creature, currentBlock);
        }
    }
}

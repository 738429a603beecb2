/*
 * Defines a blessing card that is only offered through the choose screen. It is a Status card with
 * cost −1, hidden from the library, with no upgrades and not generated in combat. OnChosen plays
 * an animation, heals a random 10–25 percent of current max HP rounded up, and then adds 3 max HP.
 * Because the heal is computed first, the percentage uses max HP from before the gain.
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
using MegaCrit.Sts2.Core.Random;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 楔子灵草的末日：获得10%到25%最大生命值(向上取整)的治疗并永久增长3最大生命。
/// 楔子灵草离体后3秒即凋零，需要尽快将其烹饪为食。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwb01 : ModCardTemplate, KnowledgeDemon.IChoosable
{
    /// <summary>
    /// An upgrade level cap of 0 keeps this choice card from being upgraded.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    protected override IEnumerable<DynamicVar> CanonicalVars => [];
    public override CardAssetProfile AssetProfile => new CardAssetProfile("res://EVREVEL/ui/cards/mlwb01.png", null, "res://EVREVEL/ui/kakuang/wbk.png");

    // 构造函数
    public Mlwb01() : base(
        canonicalEnergyCost: -1,
        type: CardType.Status,
        rarity: CardRarity.Status,
        targetType: TargetType.None,
        shouldShowInCardLibrary:false)
    {
    }

    public async Task OnChosen()
    {
        await CreatureCmd.TriggerAnim(base.Owner.Creature, "jsbuff", base.Owner.Character.CastAnimDelay);

        decimal maxHealth = Owner.Creature.MaxHp;
        Rng rng = base.Owner.RunState.Rng.Shuffle;
        // The bounds 10 and 26 give a percent of at most 25, matching the summary's range. The
        // draw comes from the same shuffle RNG used by the picker.
        int randomPercent = rng.NextInt(10, 26);
        double percentage = randomPercent / 100.0;
        decimal scaledHealth = maxHealth * (decimal)percentage;
        // Example: with 80 max HP and a roll of 13, 80 × 0.13 = 10.4, which rounds up to a heal of
        // 11.
        int healAmount = (int)Math.Ceiling(scaledHealth);

        await CreatureCmd.Heal(Owner.Creature, healAmount, true);
        // Gaining max HP after the heal means the 3 extra points do not enlarge this heal.
        await CreatureCmd.GainMaxHp(Owner.Creature, 3M);
    }
}

/*
 * A rare skill that strips every Mlmd stack from the enemies that can be hit and heals the owner
 * for the total, doubled when the owner has Mlmllbnl. The HealAmount var runs the same sum and
 * doubling over the live combat state, so the card text shows the heal before the card is played.
 * OnPlay gathers the stacks enemy by enemy, removes each power, and heals only after the loop.
 * Upgrading lowers the energy cost by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using Godot;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxqjh : ModCardTemplate
{
    /// <summary>
    /// These constants feed the base constructor, and type also chooses the frame in
    /// GetFramePathByType.
    /// </summary>
    private const int energyCost = 3;
    private const int upgradedEnergyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// MANA-REWARD starts at 0 and only carries the shared tooltip from the static_hover_tips
    /// table; nothing in this class changes its value.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLXQJH-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLXQJH-EXTRA", "static_hover_tips"),

        ModCardVars.Computed("HealAmount", 0m, (card, target) =>
        {
            // Each missing link (card, owner creature, player, combat state) makes the preview 0
            // instead of throwing.
            if (card == null) return 0;
            var owner = card.Owner?.Creature;
            if (owner == null) return 0;
            var player = owner.Player;
            if (player == null) return 0;
            int multiplier = owner.HasPower<Mlmllbnl>() ? 2 : 1;
            var combatState = card.CombatState;
            if (combatState == null) return 0;
            int totalStacks = 0;
            foreach (var enemy in combatState.HittableEnemies)
            {
                var power = enemy.GetPower<Mlmd>();
                if (power != null)
                    totalStacks += power.Amount;
            }
            // Example: enemies holding 3 and 4 Mlmd, with Mlmllbnl on the owner, preview 7 × 2 =
            // 14.
            return totalStacks * multiplier;
        }),
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmd>(),
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlxqjh.png",
        BigPortraitPath: null,
        FramePath: GetFramePathByType(),
        BannerPath: null,
        FrameMaterialPath: null,
        BigFramePath: null,
        BigBannerPath: null,
        PowerPath: null,
        EnergyIconPath: null
    );

    /// <summary>
    /// Since type is the constant Skill, this returns the skill frame; the other arms matter only
    /// if that constant changes.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => ""
        };
    }

    public Mlxqjh() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The multiplier is read before any power is removed and uses the same rule as the
        // HealAmount preview.
        var hasMlmllbnl = Owner.Creature.HasPower<Mlmllbnl>();
        int multiplier = hasMlmllbnl ? 2 : 1;

        // Without a combat state nothing is removed or healed, but the cast animation at the end
        // still plays.
        if (CombatState != null)
        {
            // ToList copies the enemies up front, so the loop walks a fixed set while it awaits
            // each removal.
            var allEnemies = CombatState.HittableEnemies.ToList();
            int totalStacks = 0;

            // 创建特效
            var effect = NSmokyVignetteVfx.Create(
                new Color("ff4444"),
                new Color("ff4444")
            );
            if (effect != null)
            {
                NRun.Instance?.GlobalUi.AddChildSafely(effect);
            }

            // 逐个处理敌人：触发特效 → 移除debuff
            foreach (var enemy in allEnemies)
            {
                var power = enemy.GetPower<Mlmd>();
                if (power != null)
                {
                    // Stacks are read before PowerCmd.Remove so the count is kept; an enemy
                    // without Mlmd gets neither the gas effect nor a removal.
                    int stacks = power.Amount;
                    totalStacks += stacks;
                    
                    // 在敌人位置触发气体冲击特效
                    var enemyNode = NCombatRoom.Instance?.GetCreatureNode(enemy);
                    if (enemyNode != null)
                    {
                        var gasEffect = NGaseousImpactVfx.Create(
                            enemyNode.VfxSpawnPosition,
                            new Color("ff69b4")
                        );
                        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gasEffect);
                    }
                    
                    await PowerCmd.Remove(power);
                }
            }

            // With zero stacks Heal is never called; with 3 + 4 stacks and Mlmllbnl the owner
            // heals 14.
            if (totalStacks > 0)
            {
                int totalHeal = totalStacks * multiplier;
                await CreatureCmd.Heal(Owner.Creature, totalHeal);
            }
        }

        // The animation runs after any heal, whether or not a combat state existed.
        await CreatureCmd.TriggerAnim(Owner.Creature, "gaochao", Owner.Character.CastAnimDelay);
    }

    protected override void OnUpgrade()
    {
        // Takes the cost from 3 to 2.
        EnergyCost.UpgradeBy(-1);
    }
}

/*
 * Starter relic in the mod's relic pool. At the start of its owner's turn it flashes, applies Mlml
 * stacks from its dynamic var, then gains block equal to the owner's total Mlml stacks. The player
 * check limits the effect to the holder in multiplayer.
 */
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Keywords;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Godot;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RegisterTouchOfOrobasRefinement(typeof(Mfsnfzsj))]
public class Mfsnfz : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Starter;
    /// <summary>
    /// The turn-start hook reads this var by the key "Mlml" and uses its base value of 2.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [new PowerVar<Mlml>(2m)];
    public override RelicAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/relics/mfsnfz.png",
        "res://EVREVEL/ui/relics/mfsnfz.png",
        "res://EVREVEL/ui/relics/mfsnfz.png"
    );
    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // 确保是玩家的回合，且遗物持有者是当前玩家 (处理多人模式)
        if (player == Owner)
        {
            Flash(); // 遗物发光动画
            // Stacks build up over turns unless something else removes them. For example, 0 → 2 on
            // the first turn and 2 → 4 on the next.
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, DynamicVars["Mlml"].BaseValue, Owner.Creature, null);
            // 获取当前魔力能力的等级
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();

            // 如果魔力大于等于 1，给玩家添加护盾
            if (currentMana > 0)
            {
                // 创建护盾数值包，数值等于当前魔力，类型使用卡牌/能力效果产生的护盾
                var blockVar = new BlockVar(currentMana, ValueProp.Move);
                // Block follows the total after applying, not the 2 just added. With 4 stacks the
                // owner gains 4 block.
                await CreatureCmd.GainBlock(Owner.Creature, blockVar, null, false);
            }
        }
    }
}

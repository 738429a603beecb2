/*
 * Defines an uncommon potion, usable only in combat, that grants Mlml based on how much Mlml and
 * Mlyq the owner's creature already has. With no Mlyq it adds three times the current Mlml. With 1
 * to 4 Mlyq it adds the current Mlml once more. With more than 4 Mlyq it adds nothing.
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
public class Mlqcys : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Uncommon;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.Self;
    
    public override PotionAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/potions/mlqcys.png",
        "res://EVREVEL/ui/potions/mlqcys.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => System.Array.Empty<DynamicVar>();
    
    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        int curseAmount = Owner!.Creature.GetPowerAmount<Mlyq>();
        int currentMana = Owner!.Creature.GetPowerAmount<Mlml>();
        
        // With no Mlml there is nothing to scale, so the potion has no effect whatever the Mlyq
        // count is.
        if (currentMana > 0)
        {
            // gainAmount stays 0 when Mlyq is above 4. For example, 5 Mlml with 0 Mlyq gains 15
            // for a total of 20; with 3 Mlyq it gains 5 for a total of 10; with 6 Mlyq it gains
            // nothing.
            int gainAmount = 0;
            if (curseAmount == 0)
            {
                // 诅咒为0，获得当前层数3倍的Mlml
                gainAmount = currentMana * 3;
            }
            else if (curseAmount <= 4)
            {
                // 诅咒大于0且不超过4，获得相同层数的Mlml
                gainAmount = currentMana;
            }
            
            // When no gain was chosen, no apply call is made.
            if (gainAmount > 0)
            {
                await PowerCmd.Apply<Mlml>(
                    choiceContext,
                    Owner!.Creature,
                    gainAmount,
                    target: Owner!.Creature,
                    cardSource: null
                );
            }
        }
    }
}

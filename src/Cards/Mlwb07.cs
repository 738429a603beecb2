/*
 * A status card with no upgrade that the game will not create mid-combat. Its effect runs only
 * through OnChosen, the KnowledgeDemon.IChoosable hook, not from being played. When chosen it
 * plays the owner's hurt animation, rolls a random combat potion from the run's
 * CombatPotionGeneration stream and tries to procure it, then adds one Mlcsyq2 to the owner's
 * hand.
 */
using Godot;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Models.Potions;
using MegaCrit.Sts2.Core.ValueProps;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 状态牌，不可升级
/// 被选择时：随机获得一个药水，将1张【Mlcsyq2】加入手牌
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwb07 : ModCardTemplate, KnowledgeDemon.IChoosable
{
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    
    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();
    
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlwb07.png",
        null,
        "res://EVREVEL/ui/kakuang/wbk.png"
    );
    
    public Mlwb07() : base(
        -1,
        CardType.Status,
        CardRarity.Status,
        TargetType.None,
        false
    ) { }
    
    public async Task OnChosen()
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
        // The factory may return null; the potion step is then skipped, but the Mlcsyq2 below is
        // still added.
        PotionModel? randomPotion = PotionFactory.CreateRandomPotionInCombat(
            Owner, 
            Owner.RunState.Rng.CombatPotionGeneration,
            null
        );
        if (randomPotion != null)
        {
            var choiceContext = new ThrowingPlayerChoiceContext();
            await PotionCmd.TryToProcure(randomPotion.ToMutable(), Owner);
        };
        

        // Runs after the potion step whatever its outcome, and places exactly one card in Hand for
        // this owner.
        await CardPileCmd.AddToCombatAndPreview<Mlcsyq2>(
            new[] { Owner.Creature }, 
            PileType.Hand, 
            1, 
            Owner
        );
    }
}

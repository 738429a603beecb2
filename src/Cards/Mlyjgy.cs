/*
 * Plays as a card that applies Weak to every hittable enemy and then grants gold scaled by how
 * many enemies there were. The GoldCount variable starts at 10 per enemy, adds 9 when the owner
 * holds the Mltnlf relic, and doubles when the owner has Mlmllbnl. OnPlay reads that variable's
 * base value and multiplies it by the enemy count. The Weak amount lives in a field that the
 * upgrade raises and copies into the WeakAmount variable.
 */
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.TestSupport;
using System.Linq;
using MegaCrit.Sts2.Core.Entities.Powers;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlyjgy : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseGoldPerEnemy = 10;
    private const int MltnlfBonusGold = 9;
    
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLYJGY-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLYJGY-EXTRA", "static_hover_tips"),
        new IntVar("WeakAmount", _baseWeakAmount),
        ModCardVars.Computed(
            "GoldCount",
            new decimal(BaseGoldPerEnemy),
            (card, target) =>
            {
                if (card == null) return new decimal(BaseGoldPerEnemy);
                var owner = card.Owner?.Creature;
                if (owner == null) return new decimal(BaseGoldPerEnemy);
                
                int baseGold = BaseGoldPerEnemy;
                // Example: with the relic, 10 + 9 = 19 per enemy; with Mlmllbnl as well, 38.
                if (owner.Player != null && owner.Player.GetRelic<Mltnlf>() != null)
                {
                    baseGold += MltnlfBonusGold;
                }
                if (owner.HasPower<Mlmllbnl>())
                {
                    baseGold *= 2;
                }
                
                return baseGold;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips
    {
        get
        {
            return
            [
                HoverTipFactory.FromPower<WeakPower>(),
                HoverTipFactory.FromPower<Mlmllbnl>()
            ];
        }
    }
    
    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/mlyjgy.png", null, GetFramePathByType());

    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ when type == CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => ""
    };
    
    /// <summary>
    /// Starts at 2 and feeds both the WeakAmount variable and each Weak application in OnPlay;
    /// OnUpgrade keeps the two in step.
    /// </summary>
    private int _baseWeakAmount = 2;

    public Mlyjgy() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        private bool HasMltnlfRelic()
    {
        return Owner.GetRelic<Mltnlf>() != null;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int weakAmount = _baseWeakAmount;

        // Without a combat state nothing happens, not even the cast animation.
        if (CombatState == null) return;

        // The list is copied first, so the gold count is based on the enemies present at play
        // time.
        var enemies = CombatState.HittableEnemies.ToList();
        int enemyCount = enemies.Count;

        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        foreach (var enemy in enemies)
        {
            await PowerCmd.Apply<WeakPower>(
                choiceContext,
                enemy,
                weakAmount,
                Owner.Creature,
                this);
        }

        // With no hittable enemies no gold is granted and no sound plays.
        if (enemyCount > 0)
        {
            // Total is the variable's base value times the enemy count, for example a base value
            // of 10 against 3 enemies gives 30 gold.
            int goldPerEnemy = (int)DynamicVars["GoldCount"].BaseValue;
            int totalGold = goldPerEnemy * enemyCount;

            // The gold sound is played only outside test mode; the gold itself is granted either
            // way.
            if (TestMode.IsOff)
            {
                SfxCmd.Play("event:/sfx/ui/gain_gold");
            }

            await PlayerCmd.GainGold(totalGold, Owner);
        }
    }

    protected override void OnUpgrade()
    {
        // Upgrading sets Weak to 3 and writes it into WeakAmount so the displayed value matches
        // what OnPlay applies.
        _baseWeakAmount = 3;
        DynamicVars["WeakAmount"].BaseValue = _baseWeakAmount;
    }
}

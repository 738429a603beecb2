/*
 * Zero-energy attack paid for in Mlml stacks: the price is 1 less any Mlxhtz stacks, never below
 * 0, and the card is playable only while Mlml covers it. On play it spends that price, plays the
 * cast animation and sound, then picks a random target. A roll below 0.15 picks the owner itself,
 * and any other roll picks a random hittable enemy. Damage comes from CalculatedDamage, whose
 * multiplier scales the base value by Mlml stacks divided by 10; upgrading raises that base from 8
 * to 12.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Cards.DynamicVars;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwxmq : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseDamage = 8;

    private const int UpgradedDamage = 12;


    private const int ManaCost = 1;

    private int _baseDamage = BaseDamage;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CalculationBaseVar(_baseDamage),


        new ExtraDamageVar(1),


        new CalculatedDamageVar(ValueProp.Move)
            .WithMultiplier((card, target) =>
            {
                if (card == null) return 0m;
                var owner = card.Owner?.Creature;
                if (owner == null) return 0m;


                var manaPower = owner.GetPowerAmount<Mlml>();


                // The cast truncates only the base value; the division is decimal, so fractions
                // survive. Example: base 8 with 25 Mlml gives 8 × 2.5 = 20, with 7 Mlml it gives
                // 5.6, and with zero Mlml it gives 0.
                return (int)card.DynamicVars.CalculationBase.BaseValue * (manaPower / 10m);
            }),


        ModCardVars.Computed("ManaCost", ManaCost, (card, _) =>
        {
            // Shows the same price GetActualManaCost charges, and falls back to the plain cost of
            // 1 when there is no card or owner. Example: 3 Mlxhtz gives max(0, 1 − 3) = 0.
            if (card == null) return ManaCost;
            var owner = card.Owner?.Creature;
            if (owner == null) return ManaCost;

            int reducePower = owner.GetPowerAmount<Mlxhtz>();
            return reducePower > 0
                ? Math.Max(0, ManaCost - reducePower)
                : ManaCost;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx,
        MyKeywords.Cspy
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlwxmq.png",
        BackgroundPaths: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png"
        };
    }

    private int GetActualManaCost()
    {

        var reducePower = Owner.Creature.GetPowerAmount<Mlxhtz>();

        return reducePower > 0
            ? Math.Max(0, ManaCost - reducePower)
            : ManaCost;
    }

    /// <summary>
    /// The base rules are checked first; the extra test compares current Mlml with the reduced
    /// price, so a price of 0 leaves the card playable with no Mlml.
    /// </summary>
    protected override bool IsPlayable
    {
        get
        {

            if (!base.IsPlayable)
                return false;


            int actualCost = GetActualManaCost();
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();


            return currentMana >= actualCost;
        }
    }

    public Mlwxmq() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }


    private void PlayAttackSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledgx.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            audioPlayer.Finished += () => audioPlayer.QueueFree();

            var combatRoom = NCombatRoom.Instance;
            combatRoom?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }


    /// <summary>
    /// Picks the visual by target: a tinted gaseous burst at the owner's node when the card hits
    /// its owner, or else a tinted bolas thrown from owner to enemy. Each is added only if a combat
    /// room exists.
    /// </summary>
    private void PlayEffect(Creature target)
    {

        if (target == Owner.Creature)
        {

            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
            if (creatureNode != null)
            {

                var gaseousVfx = NGaseousImpactVfx.Create(
                    creatureNode.VfxSpawnPosition,
                    new Color("aa44ff")
                );
                var combatRoom = NCombatRoom.Instance;
                combatRoom?.CombatVfxContainer.AddChildSafely(gaseousVfx);
            }
        }
        else
        {

            var bolasVfx = NBolasVfx.Create(
                Owner.Creature,
                target
            );
            if (bolasVfx != null)
            {
                bolasVfx.Modulate = new Color("aa44ff");
                var combatRoom = NCombatRoom.Instance;
                combatRoom?.CombatVfxContainer.AddChildSafely(bolasVfx);
            }
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {

        int actualCost = GetActualManaCost();
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();


        // Repeats the IsPlayable check, so nothing is spent or hit if Mlml no longer covers the
        // price.
        if (currentMana < actualCost)
            return;


        // The price is removed as a negative Mlml amount before the target is chosen.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            Owner.Creature,
            -actualCost,
            Owner.Creature,
            this,
            false
        );


        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);


        PlayAttackSound();


        // Both the self-hit roll and the enemy pick draw from the run's CombatTargets stream, in
        // that order.
        var rng = Owner.RunState.Rng.CombatTargets;


        float roll = rng.NextFloat(1.0f);
        bool isSelfTarget = roll < 0.15f;

        Creature target;
        if (isSelfTarget)
        {

            target = Owner.Creature;
        }
        else
        {

            // With no hittable enemy, or a null pick, the card ends without hitting anyone; by
            // then the Mlml price has already been spent.
            var enemies = CombatState?.HittableEnemies.ToList();
            if (enemies == null || enemies.Count == 0)
                return;


            var randomTarget = rng.NextItem(enemies);
            if (randomTarget == null)
                return;
            target = randomTarget;
        }


        PlayEffect(target);


        // Because the target may be the owner, this attack can damage the player who played it.
        await DamageCmd.Attack(DynamicVars.CalculatedDamage)//使用计算后的伤害变量
            .FromCard(this)
            .Targeting(target)
            .WithHitFx("vfx/vfx_starry_impact")
            .Execute(choiceContext);
    }

    /// <summary>
    /// Only the base value changes; the multiplier lambda reads CalculationBase.BaseValue, so the
    /// preview and the hit scale from 12 after upgrading.
    /// </summary>
    protected override void OnUpgrade()
    {
        _baseDamage = UpgradedDamage;
        DynamicVars.CalculationBase.BaseValue = _baseDamage;
    }
}

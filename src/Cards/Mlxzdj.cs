/*
 * An uncommon attack that also spends Mlml as a mana cost: it can be played only while the owner
 * holds at least that many Mlml, and each play subtracts them before dealing damage. The damage
 * var scales with the attack damage the chosen enemy intends on its next move, and half again as
 * much once upgraded. The mana cost starts at 2 and drops by the owner's Mlxhtz amount, down to 0.
 * The ManaCost var, GetActualManaCost, IsPlayable and OnPlay all use that same rule. Upgrading
 * lowers the energy cost by one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxzdj : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseManaCost = 2;

    /// <summary>
    /// CalculatedDamage is built from these three vars, and its multiplier callback supplies the
    /// per-target amount from the enemy's intents.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CalculationBaseVar(0m),
        new ExtraDamageVar(1m),
        new CalculatedDamageVar(ValueProp.Move)
            .WithMultiplier((card, target) =>
            {
                // With no target the multiplier is 0; a monster with no next move, or with only
                // non-attack intents, also gives 0.
                if (target == null) return 0;
                int totalMoveDamage = 0;
                
                var moveState = target.Monster?.NextMove;
                if (moveState != null)
                {
                    foreach (var intent in moveState.Intents)
                    {
                        // Only AttackIntent entries add damage, and all other intent kinds are
                        // skipped.
                        if (intent is AttackIntent attackIntent)
                        {
                            totalMoveDamage += attackIntent.GetTotalDamage(
                                [card.Owner.Creature], 
                                target
                            );
                        }
                    }
                }
                
                // When upgraded the total is multiplied by 1.5 and the int cast truncates it: 12
                // becomes 18 and 7 becomes 10.
                if (card.IsUpgraded)
                    return (int)(totalMoveDamage * 1.5m);
                else
                    return totalMoveDamage;
            }),
        ModCardVars.Computed("ManaCost", BaseManaCost, (card, target) =>
        {
            // Falls back to the base cost of 2 when the owner is missing. A positive Mlxhtz amount
            // lowers the cost with a floor of 0 (Mlxhtz 1 gives 1, Mlxhtz 3 gives 0), while zero
            // or negative amounts leave it at 2.
            if (card == null) return BaseManaCost;
            var owner = card.Owner?.Creature;
            if (owner == null) return BaseManaCost;
            
            int reduce = owner.GetPowerAmount<Mlxhtz>();
            return reduce > 0 ? System.Math.Max(0, BaseManaCost - reduce) : BaseManaCost;
        }),
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlml>()
    ];

    /// <summary>
    /// Same rule as the ManaCost var but read straight from the owner; both must change together,
    /// or the shown cost and the enforced cost will drift apart.
    /// </summary>
    private int GetActualManaCost()
    {
        int reduce = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return reduce > 0 ? System.Math.Max(0, BaseManaCost - reduce) : BaseManaCost;
    }

    protected override bool IsPlayable
    {
        get
        {
            // On top of the base checks, the owner needs at least the reduced mana cost in Mlml;
            // with a cost of 2 and Mlml 1 the card stays unplayable.
            if (!base.IsPlayable) return false;

            int mlmlCount = Owner.Creature.GetPowerAmount<Mlml>();
            int actualCost = GetActualManaCost();

            return mlmlCount >= actualCost;
        }
    }

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlxzdj.png",
        BigPortraitPath: null,
        FramePath: GetFramePathByType(),
        BannerPath: null,
        FrameMaterialPath: null,
        BigFramePath: null,
        BigBannerPath: null,
        PowerPath: null,
        EnergyIconPath: null
    );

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

    public Mlxzdj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Loads only .mp3 or .wav paths, and any other extension plays nothing. The player is added to
    /// the combat room and frees itself when playback finishes.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream? sound = null;
        
        if (soundPath.EndsWith(".mp3"))
        {
            sound = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            sound = GD.Load<AudioStreamWav>(soundPath);
        }
        
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // OnPlay repeats the Mlml check, so a shortfall at resolution ends the play with no Mlml
        // spent and no damage dealt.
        if (cardPlay.Target == null) return;

        int actualCost = GetActualManaCost();
        int currentMlml = Owner.Creature.GetPowerAmount<Mlml>();
        if (currentMlml < actualCost)
        {
            return;
        }

        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        PlaySound("res://EVREVEL/sounds/castyx.mp3");
        // Applying a negative amount of Mlml spends the mana cost, and this happens before the
        // attack resolves.
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualCost, Owner.Creature, this);
        await DamageCmd.Attack(DynamicVars.CalculatedDamage)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_hyperbeam_impact")
            .Execute(choiceContext);
    }

    protected override void OnUpgrade()
    {
        // Takes the energy cost from 2 to 1; the 1.5 damage scaling comes from IsUpgraded in the
        // multiplier, not from this method.
        EnergyCost.UpgradeBy(-1);
    }
}

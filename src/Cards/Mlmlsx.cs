/*
 * Implements an attack card that spends a stack-based resource, the owner's Mlml power amount,
 * before dealing damage. The resource cost is 2, lowered by the owner's Mlxhtz amount but never
 * below 0. One formula for it feeds the card text, the play check and the actual payment. When the
 * owner holds the Mlzssj relic and more than one enemy can be hit, the damage chains from enemy to
 * enemy instead of striking once. Every resolved play then shuffles Cszz cards into the draw pile.
 */
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Cards.DynamicVars;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlmlsx : ModCardTemplate
    {
        private const int energyCost = 1;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Common;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;
        private const int damageAmount = 9;
        private const int BaseAddCount = 2;
        private const int UpgradedAddCount = 3;
        private const int BaseManaCost = 2;

        /// <summary>
        /// ManaCost is 2 minus the owner's Mlxhtz amount, floored at 0: Mlxhtz 1 gives 1, and
        /// Mlxhtz 3 gives max(0, -1) = 0. With no card, owner or creature it falls back to 2, so
        /// the text can still render outside combat.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => [
            new DamageVar(damageAmount, DamageProps.card),
            new CardsVar(BaseAddCount),
            ModCardVars.Computed(
                "ManaCost",
                BaseManaCost,
                (card, _) =>
                {
                    if (card == null) return BaseManaCost;
                    int baseCost = BaseManaCost;
                    var creature = card.Owner?.Creature;
                    if (creature == null) return baseCost;
                    int reduceAmount = creature.GetPowerAmount<Mlxhtz>();
                    return reduceAmount > 0 ? Math.Max(0, baseCost - reduceAmount) : baseCost;
                })
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Mltx,
            MyKeywords.Cspy
        ];

        public override CardAssetProfile AssetProfile =>
            new(
                PortraitPath: "res://EVREVEL/ui/cards/mlmlsx.png",
                FramePath: GetFramePathByType(),
                FrameMaterialPath: null
            );

        /// <summary>
        /// type is the constant Attack, so this always returns the attack frame; the other arms
        /// only matter if that constant changes.
        /// </summary>
        private static string GetFramePathByType()
        {
            return type switch
            {
                CardType.Skill     => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Attack    => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Power     => "res://EVREVEL/ui/kakuang/power.png",
                CardType.Curse     => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Status    => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Quest     => "res://EVREVEL/ui/kakuang/skill.png",
                _                   => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }

        public Mlmlsx() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
            HoverTipFactory.FromCard<Cszz>()
        ];

        /// <summary>
        /// Uses the same formula as the ManaCost variable, so the shown cost and the enforced cost
        /// agree. It reads Owner.Creature with no null fallback, so it needs an owner with a
        /// creature.
        /// </summary>
        private new int GetActualManaCost()
        {
            int baseCost = BaseManaCost;
            int reduceAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
            return reduceAmount > 0 ? Math.Max(0, baseCost - reduceAmount) : baseCost;
        }

        private int GetAddCount()
        {
            return IsUpgraded ? UpgradedAddCount : BaseAddCount;
        }

        /// <summary>
        /// The card needs both the base conditions and enough Mlml stacks. For example, with Mlml 1
        /// and Mlxhtz 1 the cost is 1, so the card is playable; with Mlml 1 and no Mlxhtz the cost
        /// is 2, so it is not.
        /// </summary>
        protected override bool IsPlayable
        {
            get
            {
                if (!base.IsPlayable) return false;
                int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
                int actualCost = GetActualManaCost();
                return currentMana >= actualCost;
            }
        }

        private bool HasMlzssjRelic()
        {
            return Owner.GetRelic<Mlzssj>() != null;
        }

        /// <summary>
        /// Each call makes its own player, which frees itself when done, so the sounds from chained
        /// hits can overlap.
        /// </summary>
        private void PlayAttackSound()
        {
            var sfxStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledgx.mp3");
            if (sfxStream != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = sfxStream;
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        /// <summary>
        /// The tint and the 0.3 vertical scale give a flattened purple streak from one creature to
        /// the other.
        /// </summary>
        private static void PlayShivVfx(Creature from, Creature to)
        {
            var vfx = NShivThrowVfx.Create(from, to, new Godot.Color("cc66ff"));
            if (vfx != null)
            {
                vfx.Scale = new Godot.Vector2(1f, 0.3f);
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The card targets AnyEnemy, so a play without a target is treated as an error.
            ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

            int actualCost = GetActualManaCost();
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // The cost is checked again when the card resolves. If the owner is short, nothing
            // happens: no stacks are spent and no cards are added.
            if (currentMana < actualCost) return;

            // The cost is paid by applying a negative amount of the same power that IsPlayable
            // reads.
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                -actualCost,
                Owner.Creature,
                this
            );
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

            // This point comes after the payment, so a missing combat state still costs the stacks
            // but skips the damage and the added cards.
            if (CombatState == null) return;

            var allEnemies = CombatState.HittableEnemies.ToList();
            var primaryTarget = cardPlay.Target;
            bool hasRelic = HasMlzssjRelic();

            // Without the relic, or with at most one hittable enemy, the card makes one hit on the
            // chosen target.
            if (!hasRelic || allEnemies.Count <= 1)
            {
                PlayShivVfx(Owner.Creature, primaryTarget);
                PlayAttackSound();
                await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                    .FromCard(this)
                    .Targeting(primaryTarget)
                    .WithHitFx("vfx/vfx_starry_impact")
                    .Execute(choiceContext);
            }
            else
            {
                // The chosen target is hit first, then every other hittable enemy in list order,
                // each hit once.
                var targetsToAttack = new List<Creature> { primaryTarget };
                foreach (var enemy in allEnemies)
                {
                    if (enemy != primaryTarget)
                        targetsToAttack.Add(enemy);
                }

                // Each shiv starts at the previous victim. With enemies A (chosen), B and C, the
                // path is owner to A, A to B, then B to C.
                Creature previousSource = Owner.Creature;
                for (int i = 0; i < targetsToAttack.Count; i++)
                {
                    var currentTarget = targetsToAttack[i];
                    PlayShivVfx(previousSource, currentTarget);
                    PlayAttackSound();
                    
                    await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
                        .FromCard(this)
                        .Targeting(currentTarget)
                        .WithHitFx("vfx/vfx_starry_impact")
                        .Execute(choiceContext);
                    
                    // A 100 ms pause separates the hits so each effect can be seen.
                    await Task.Delay(100);
                    previousSource = currentTarget;
                }
            }

            // Adds 2 Cszz cards, or 3 when upgraded, after either damage path.
            int count = GetAddCount();
            await CardPileCmd.AddToCombatAndPreview<Cszz>(
                new[] { Owner.Creature },
                PileType.Draw,
                count,
                Owner
            );
        }

        protected override void OnUpgrade()
        {
            // Damage goes from 9 to 13. The Cards variable goes from 2 to 3, which keeps the text
            // in line with GetAddCount.
            DynamicVars.Damage.UpgradeValueBy(4m);
            DynamicVars.Cards.UpgradeValueBy(1m);
        }
    }
}

/*
 * A rare three-energy attack card that hits every enemy and also charges a mana cost. On play it
 * works out the mana cost as 15 minus the owner's Mlxhtz stacks, never below 0. It spends Mlml
 * stacks toward that cost first and takes any remainder as self-damage. It then plays sound and
 * fire effects, attacks all enemies, and exhausts Mlcf-keyword and Status cards gathered from the
 * draw and discard piles. If any HP was paid, it also applies 3 Vulnerable, Frail and Weak to its
 * own creature. The computed "ManaCost" var uses the same formula so the card text can show the
 * reduced cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Helpers;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAct1Epoch))]
    public class Mlcj : ModCardTemplate
    {
        private const int energyCost = 3;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.AllEnemies;
        private const bool shouldShowInCardLibrary = true;
        /// <summary>
        /// Unreduced mana cost, shared by the computed display var and GetActualManaCost, so both
        /// stay in step.
        /// </summary>
        private const int BaseManaCost = 15;

        /// <summary>
        /// The mana-reward var starts at 0 and only carries a shared tooltip; damage starts at 66
        /// and becomes 99 after upgrade.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            .. new[]{
                new DynamicVar("EVREVEL-MLCJ-MANA-REWARD", 0m)
                    .WithSharedTooltip("EVREVEL-MLCJ-EXTRA", "static_hover_tips"),
                new DamageVar(66m, ValueProp.Move),
                ModCardVars.Computed("ManaCost", BaseManaCost,
                    static (card, _) =>
                    {
                        // With no card, owner or creature to read stacks from, the text falls back
                        // to the full cost of 15.
                        if (card == null) return BaseManaCost;
                        var ownerCreature = card.Owner?.Creature;
                        if (ownerCreature == null) return BaseManaCost;
                        int powerLevel = ownerCreature.GetPowerAmount<Mlxhtz>();
                        // Example: 4 Mlxhtz stacks give 15 - 4 = 11; 20 stacks would give -5,
                        // which Math.Max clamps to 0.
                        return powerLevel > 0 ? Math.Max(0, BaseManaCost - powerLevel) : BaseManaCost;
                    })
            }
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            CardKeyword.Exhaust,
            MyKeywords.Mltx
        ];

        protected override IEnumerable<string> ExtraRunAssetPaths => NGroundFireVfx.AssetPaths;

        // ==================== 核心：单独处理费用减免逻辑 ====================
        // 获取实际费用（基础费用15-魔力消耗叠层）
        private int GetActualManaCost()
        {
            // Same formula as the computed var but without null guards, so Owner.Creature must
            // exist; it is only called from OnPlay.
            int powerLevel = Owner.Creature.GetPowerAmount<Mlxhtz>();
            return powerLevel > 0 ? Math.Max(0, BaseManaCost - powerLevel) : BaseManaCost;
        }

        // ==================== 卡图 + 框体配置 ====================
        public override CardAssetProfile AssetProfile =>
            new(
                PortraitPath: $"res://EVREVEL/ui/cards/mlcj.png",
                FramePath: GetFramePathByType()
            );

        private string GetFramePathByType()
        {
            // The type constant is Attack, so this card always gets the attack frame; the other
            // arms cannot be reached here.
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/mlcj.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/attack.png"
            };
        }

        public Mlcj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        { }

        // 施法音效（播放后自动删除）
        private void PlayCastSound()
        {
            var castSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
            if (castSound != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = castSound;
                // Frees the player node once the sound ends, so repeated plays do not leave idle
                // audio nodes behind.
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        // 攻击特效 + 音效
        private void PlayAttackEffect()
        {
            var attackSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlcj.mp3");
            if (attackSound != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = attackSound;
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
            // The same orange is used for both vignette colours.
            Color vignetteColor = new Color("#FF8C00");
            var vfx = NSmokyVignetteVfx.Create(vignetteColor, vignetteColor);
            if (vfx != null)
            {
                NRun.Instance?.GlobalUi.AddChildSafely(vfx);
            }
            VfxCmd.PlayFullScreenInCombat("vfx/vfx_dramatic_entrance_fullscreen", Owner.Creature);
        }
        // ==================== 出牌逻辑 ====================
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            PlayCastSound();

            // 使用独立方法获取实际费用（叠层后最小0）
            int actualManaCost = GetActualManaCost();
            int mlmlLevel = Owner.Creature.GetPowerAmount<Mlml>();
            // Mlml stacks pay first. Example: cost 15 with 10 Mlml spends 10 stacks and loses 5
            // HP; with 20 Mlml it spends 15 stacks and loses no HP.
            int mlmlStackUsed = Math.Min(mlmlLevel, actualManaCost);
            int requiredHpLoss = actualManaCost - mlmlStackUsed;

            if (mlmlStackUsed > 0)
            {
                // A negative amount removes the spent Mlml stacks.
                await PowerCmd.Apply<Mlml>(
                    choiceContext,
                    Owner.Creature,
                    -mlmlStackUsed,
                    Owner.Creature,
                    this);
            }
            // Records whether Mlml fell short, because the self-debuffs at the end depend on it.
            bool paidWithHp = requiredHpLoss > 0;
            if (paidWithHp)
            {
                VfxCmd.PlayOnCreatureCenter(Owner.Creature, "vfx/vfx_bloody_impact");
                // The self-damage equals the unpaid remainder and is marked Unblockable, so block
                // does not absorb it.
                await CreatureCmd.Damage(
                    choiceContext,
                    Owner.Creature,
                    requiredHpLoss,
                    ValueProp.Unblockable | ValueProp.Unpowered | ValueProp.Move,
                    this);
            }

            var sourceDrawPile = PileType.Draw.GetPile(Owner).Cards;
            var sourceDiscardPile = PileType.Discard.GetPile(Owner).Cards;
            var cardsToProcess = new List<CardModel>();
            // The list is built before the attack, so cards that reach these piles during the
            // attack are not exhausted. The card itself is left out of the draw-pile search.
            cardsToProcess.AddRange(sourceDrawPile.Where(card => card != this && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
            cardsToProcess.AddRange(sourceDiscardPile.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
            cardsToProcess.AddRange(sourceDrawPile.Where(card => card != null && card.Type == CardType.Status));
            cardsToProcess.AddRange(sourceDiscardPile.Where(card => card != null && card.Type == CardType.Status));
            // Distinct keeps a card that is both Mlcf and Status from being exhausted twice.
            cardsToProcess = cardsToProcess.Distinct().ToList();

            PlayAttackEffect();

            // Fire effects are only visual, one per hittable enemy; the damage is dealt separately
            // by the attack command below.
            var allOpponents = CombatState?.HittableEnemies?.ToList();
            if (allOpponents != null)
            {
                foreach (var enemy in allOpponents)
                {
                    var flameVfx = NGroundFireVfx.Create(enemy, VfxColor.Orange);
                    if (flameVfx == null) continue;
                    SfxCmd.Play("event:/sfx/characters/attack_fire", 1f);
                    flameVfx.Scale = Vector2.One * 1.5f;
                    var combatRoom = NCombatRoom.Instance;
                    combatRoom?.CombatVfxContainer.AddChildSafely(flameVfx);
                }
            }

            // Without a combat state the cost has already been paid and the effects shown, but no
            // damage, exhaust or self-debuff happens.
            if (CombatState == null)
            {
                return;
            }

            // Deals the Damage var's base value (66, or 99 upgraded) to every opponent in the
            // combat state.
            await DamageCmd
                .Attack(DynamicVars.Damage.BaseValue)
                .FromCard(this)
                .TargetingAllOpponents(CombatState)
                .Execute(choiceContext);

            // Exhausting comes after the attack, so these cards stay in their piles until the
            // damage has resolved.
            foreach (var card in cardsToProcess)
            {
                await CardCmd.Exhaust(choiceContext, card);
            }

            if (paidWithHp)
            {
                // Applied only when HP was paid; each debuff is 3 stacks on the player's own
                // creature.
                await PowerCmd.Apply<VulnerablePower>(choiceContext, Owner.Creature, 3m, Owner.Creature, this);
                await PowerCmd.Apply<FrailPower>(choiceContext, Owner.Creature, 3m, Owner.Creature, this);
                await PowerCmd.Apply<WeakPower>(choiceContext, Owner.Creature, 3m, Owner.Creature, this);
            }
        }

        protected override void OnUpgrade()
        {
            // Raises damage from 66 to 99; the mana cost is not changed by upgrading.
            DynamicVars.Damage.UpgradeValueBy(33m);
        }
    }
}

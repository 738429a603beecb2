/*
 * Defines a rare attack card that costs 3 energy and targets one enemy, dealing unblockable damage
 * that grows with the target's Mllxnl power stacks. Stacks feed a triangular multiplier in the
 * calculated damage value. Playing the card strips the target's block, lands the hit, gives the
 * block back if the target survives, and then removes the Mllxnl power. Red visual effects are
 * added only when the target had stacks. Upgrading raises the base damage and lowers the cost.
 */
using System;
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.LocalizationExtensions;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Logging.DebugLogFilter;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Players;
using STS2RitsuLib.Interop.AutoRegistration;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using System.Threading.Tasks;
using EVREVEL.Scripts.Keywords;
using CalculationBaseVar = MegaCrit.Sts2.Core.Localization.DynamicVars.CalculationBaseVar;
using ExtraDamageVar = MegaCrit.Sts2.Core.Localization.DynamicVars.ExtraDamageVar;
using CalculatedDamageVar = MegaCrit.Sts2.Core.Localization.DynamicVars.CalculatedDamageVar;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAct2Epoch))]
    public class Mlqzzs : ModCardTemplate
    {
        /// <summary>
        /// These constants are passed unchanged to the base constructor, and type also selects the
        /// frame.
        /// </summary>
        private const int energyCost = 3;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;
        private const int BaseDamage = 22;

        protected override IEnumerable<DynamicVar> CanonicalVars
        {
            get
            {
                return
                [
                    new CalculationBaseVar(BaseDamage),
                    new ExtraDamageVar(1m),
                    new CalculatedDamageVar(ValueProp.Unblockable | ValueProp.Move)
                        .WithMultiplier((card, target) =>
                        {
                            // With no target, the multiplier is 0.
                            if (target == null)
                                return 0m;
                            var bleed = target.GetPower<Mllxnl>();
                            int bleedAmount = bleed?.Amount ?? 0;
                            // The multiplier is the triangular number of the stacks: 4 stacks give
                            // 4*5/2 = 10. n(n+1) is always even, so the integer division never
                            // truncates.
                            return bleedAmount * (bleedAmount + 1) / 2;
                        })
                ];
            }
        }

        public override IEnumerable<CardKeyword> CanonicalKeywords
        {
            get { return [MyKeywords.Mlfl]; }
        }

        // 使用和卡库一样的方式获取卡面和卡框
        public override CardAssetProfile AssetProfile
        {
            get => new(
                PortraitPath: "res://EVREVEL/ui/cards/mlqzzs.png", // 覆盖卡面
                FramePath: GetFramePathByType()                  // 按卡牌类型选择卡框
            );
        }

        private string GetFramePathByType()
        {
            // type is the constant Attack and both arms return the same path, so the frame never
            // varies.
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                _ => "res://EVREVEL/ui/kakuang/attack.png"
            };
        }

        public Mlqzzs() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        private void PlayAttackSound()
        {
            // The stream is loaded on every play, and the player node is built only if the load
            // returns a stream.
            var attackSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlqzzs.mp3");
            
            if (attackSound != null)
            {
                var audioPlayer = new AudioStreamPlayer();
                audioPlayer.Stream = attackSound;
                
                // Subscribing before Play frees the node once the sound ends, so repeated plays do
                // not pile up players.
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                
                NCombatRoom.Instance?.AddChildSafely(audioPlayer);
                
                audioPlayer.Play();
            }
        }

        // 统一使用 OnEnqueuePlayVfx 播放攻击动画，但不播放音效
        // 音效在 OnPlay 中单独播放，确保无论是否打出动画都能响
        public override async Task OnEnqueuePlayVfx(Creature? target)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "Attack", Owner.Character.CastAnimDelay);
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The target is required because the multiplier, the block and the power are all read
            // from it.
            ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

            var target = cardPlay.Target;
            // The block is captured before any command runs, so the later restore uses the
            // pre-attack amount.
            bool hadBlock = target.Block > 0;
            int blockBeforeAttack = target.Block;
            
            PlayAttackSound();
            
            var bleedBefore = target.GetPower<Mllxnl>();
            // The stack count is read before the attack. hadBleed decides whether the extra
            // effects play, both before and after the hit.
            int bleedAmountBefore = bleedBefore?.Amount ?? 0;
            bool hadBleed = bleedAmountBefore > 0;
            
            var shivVfx = NShivThrowVfx.Create(Owner.Creature, target, new Color("ff4444"));
            if (shivVfx != null)
            {
                shivVfx.Scale = new Vector2(2f, 2f);
            }
            
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(shivVfx);
            
            if (hadBleed)
            {
                var smokyVfx = NSmokyVignetteVfx.Create(new Color("ff4444"), new Color("ff4444"));
                if (smokyVfx != null)
                {
                    NRun.Instance?.GlobalUi.AddChildSafely(smokyVfx);
                }
                
                var targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
                if (targetNode != null)
                {
                    var impactVfx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("ff4444"));
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impactVfx);
                }
                
                VfxCmd.PlayOnCreatureCenter(target, "vfx/missile/vfx_missile_sky_flare");
            }
            
            if (hadBlock)
            {
                // All block is removed before the hit so the damage reaches HP. Example: 12 block
                // is lost here and 12 is regained after the attack.
                await CreatureCmd.LoseBlock(target, blockBeforeAttack);
            }
            // The Mllxnl power is still on the target at this point, so the multiplier sees its
            // stacks. Removing the power earlier would make the multiplier 0.
            await DamageCmd.Attack(DynamicVars.CalculatedDamage)
                .FromCard(this)
                .Targeting(target)
                .WithHitFx("vfx/vfx_attack_slash", "ff4444")
                .Execute(choiceContext);
            
            if (hadBlock && target.IsAlive)
            {
                // Block comes back only if the target is still alive, at exactly the amount it had
                // before the attack.
                await CreatureCmd.GainBlock(target, blockBeforeAttack, ValueProp.Unpowered, cardPlay);
            }
            
            if (hadBleed && target.IsAlive)
            {
                var targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
                if (targetNode != null)
                {
                    var splashVfx = NSplashVfx.Create(targetNode.VfxSpawnPosition, new Color("ff4444"));
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(splashVfx);
                }
            }
            
            // This reuses the power instance fetched before the attack and checks its amount as it
            // stands now. The power is removed whether or not the target survived.
            if (bleedBefore != null && bleedBefore.Amount > 0)
            {
                await PowerCmd.Remove(bleedBefore);
            }
        }

        protected override void OnUpgrade()
        {
            // On upgrade, base damage goes from 22 to 30 and the cost from 3 to 2.
            DynamicVars.CalculationBase.UpgradeValueBy(8m);
            EnergyCost.UpgradeBy(-1);
        }
    }
}

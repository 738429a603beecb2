/*
 * Defines an uncommon one-cost skill card, playable only in multiplayer, that targets an ally.
 * When played on another creature, it plays a cast animation, a sound and a gold effect. It then
 * rolls the combat card-generation RNG: a roll under ReverseChancePercent gives Covered to the
 * player and Intercept plus Mlmmtz to the target. Otherwise Intercept and Mlmmtz go to the player
 * and Covered goes to the target. Choosing the player's own creature ends the play before any of
 * these effects, and OnUpgrade lowers the shared _mlmmtzAmount.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Soltadex03 : ModCardTemplate
    {
        private const int energyCost = 1;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.AnyAlly;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// This constraint keeps the card out of single-player runs.
        /// </summary>
        public override CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.MultiplayerOnly;
        
        /// <summary>
        /// A percentage out of 100 that OnPlay compares against its roll; it also feeds BsjsVar so
        /// the card text shows the same figure.
        /// </summary>
        private const int ReverseChancePercent = 20; // 概率

        /// <summary>
        /// Not a constant because OnUpgrade changes it from 90 to 75, and the same field sets the
        /// Mlmmtz amount on both branches of OnPlay.
        /// </summary>
        private int _mlmmtzAmount = 90;
        
        // 整合DynamicVars
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new BsjsVar(ReverseChancePercent), 
            new MlxhVar(_mlmmtzAmount)
        ];
        
        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Yqtx,
        ];
        
        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlmmtz>()
        ];
        
        protected override bool IsPlayable
        {
            get
            {
                // Adds no condition of its own, so the result is exactly base.IsPlayable.
                if (!base.IsPlayable) return false;
                return true;
            }
        }

        public Soltadex03() : base(
            energyCost,
            type,
            rarity,
            targetType,
            shouldShowInCardLibrary
        )
        {
        }
        
        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            PortraitPath: "res://EVREVEL/ui/cards/soltadex03.png",
            FramePath: GetFramePathByType()
        );
    
        /// <summary>
        /// The switch has only a discard arm, so the local type is never consulted and the skill
        /// frame path is always returned.
        /// </summary>
        private string GetFramePathByType()
        {
            var type = CardType.Skill; 
            return type switch
            {
                _ => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }
        
        // 播放释放音效
        private void PlayCastSound()
        {
            // If the resource fails to load, the method returns without playing a sound and the
            // card play carries on.
            var castSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
            if (castSound != null)
            {
                // Each call creates a new player node, and the Finished handler frees it once the
                // clip ends so repeated plays do not pile up nodes.
                var player = new AudioStreamPlayer();
                player.Stream = castSound;
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }
        
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
            var target = cardPlay.Target;
            var isSelf = target == Owner.Creature;
            
            // Targeting the player's own creature ends OnPlay here, before the animation, the
            // sound and every power.
            if (isSelf) return;
            // The animation, sound and gold effect all happen before the roll, so they appear on
            // both branches.
            await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
            // 卡牌释放音效
            PlayCastSound();
            // 释放特效
            var targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
            if (targetNode != null)
            {
                var impactVfx1 = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("FFD700"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impactVfx1);
            }
            
            // 判断是否触发逆转反魔华丽（20%）
            var rng = Owner.RunState.Rng.CombatCardGeneration;
            // The roll comes from the run state's CombatCardGeneration stream; with
            // ReverseChancePercent at 20, a roll of 19 takes the reversed branch and a roll of 20
            // does not.
            var isReverse = rng.NextInt(100) < ReverseChancePercent;
            // The reversed branch swaps the recipients so that Covered goes to the player while
            // Intercept and Mlmmtz go to the target, and the return keeps the normal effects below
            // from also applying.
            if (isReverse)
            {
                // 【20%概率】施加：护盾1 + 截击1 + 马尔欣需亚庆农 (来源同自己，卡牌来源为此牌）
                await PowerCmd.Apply<CoveredPower>(choiceContext, Owner.Creature, 1, Owner.Creature, this);
                await PowerCmd.Apply<InterceptPower>(choiceContext, target, 1, Owner.Creature, this);
                await PowerCmd.Apply<Mlmmtz>(choiceContext, target, _mlmmtzAmount, Owner.Creature, this);
                
                // 反向后的施放特效（魔能印记）
                if (targetNode != null)
                {
                    var impactVfx3 = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("FF69B4"));
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impactVfx3);
                }
                return;
            }
            
            // 未触发反转：【正常卡面效果】
            // 施加截击
            await PowerCmd.Apply<InterceptPower>(
                choiceContext, 
                Owner.Creature, 
                1, 
                Owner.Creature, 
                this
            );
            
            await PowerCmd.Apply<Mlmmtz>(
                choiceContext, 
                Owner.Creature, 
                _mlmmtzAmount, 
                Owner.Creature, 
                this
            );
            // On the normal branch the chosen ally gets Covered after the player has taken
            // Intercept and Mlmmtz, and a blue effect follows instead of the pink one.
            await PowerCmd.Apply<CoveredPower>(choiceContext, target, 1, Owner.Creature, this);
                
            if (targetNode != null)
            {
                var impactVfx2 = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("4488ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impactVfx2);
            }
        }
        
        protected override void OnUpgrade()
        {
            // Upgrading lowers the Mlmmtz amount from 90 to 75 and writes it to the EVREVEL-Mlxh
            // variable so the text matches; the cost and the 20 percent chance stay the same.
            _mlmmtzAmount = 75; 
            DynamicVars["EVREVEL-Mlxh"].BaseValue = _mlmmtzAmount;
        }
    }
}

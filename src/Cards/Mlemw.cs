/*
 * Defines an uncommon two-cost skill card that targets one enemy and is registered into
 * EvrevelCardPool. Playing it first applies Mlml to the player's own creature. It then reads the
 * target's Mlmd stacks and, if there are any, adds twice that amount with a pink impact effect.
 * Next it stuns the target when the player holds Mlmllbnl, and it finishes with the cast
 * animation. The _manaGain field is shared between the Mlml amount applied in OnPlay and the
 * MlxhVar shown on the card, and OnUpgrade raises it and lowers the cost.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Highlight;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Cards.DynamicVars;
using System;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlemw : ModCardTemplate
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.AnyEnemy;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Not a constant because OnUpgrade changes it from 3 to 5, and both OnPlay and the MlxhVar
        /// read this field.
        /// </summary>
        private int _manaGain = 3;

        /// <summary>
        /// The first variable holds a fixed value of 0 and only carries the shared tooltip, while
        /// the second takes its value from _manaGain.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            // 魔能回复数值 
            new DynamicVar("EVREVEL-MLEMW-MANA-REWARD", 0m)
                .WithSharedTooltip("EVREVEL-MLEMW-EXTRA", "static_hover_tips"),
            new MlxhVar(_manaGain)
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Yqtx,
        ];

        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromPower<Mlmd>(),
            HoverTipFactory.Static(StaticHoverTip.Stun)
        ];

        public Mlemw() : base(
            energyCost,
            type,
            rarity,
            targetType,
            shouldShowInCardLibrary
        )
        {
        }
        
        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            PortraitPath: "res://EVREVEL/ui/cards/mlemw.png",
            FramePath: GetFramePathByType()
        );
    
        /// <summary>
        /// The switch has only a discard arm, so the local type is never consulted and the skill
        /// frame path is returned every time.
        /// </summary>
        private string GetFramePathByType()
        {
            var type = CardType.Skill; 
            return type switch
            {
                _ => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }
        
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // 施加魔能
            ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
            // The self-buff comes first, so it is applied even when the target has no Mlmd stacks
            // and the player holds no Mlmllbnl.
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, _manaGain, Owner.Creature, this);
            
            // 处理目标的魔能枯竭
            var manaDepletion = cardPlay.Target.GetPowerAmount<Mlmd>();
            // Only a target that already has Mlmd gets more of it; for example, a target with 3
            // stacks gives depletionToAdd 6 and receives another 6.
            if (manaDepletion > 0)
            {
                var depletionToAdd = manaDepletion * 2;
                // The visual effect is skipped when there is no combat room or no node for the
                // target, but the Mlmd application below still runs.
                var creatureNode = NCombatRoom.Instance?.GetCreatureNode(cardPlay.Target);
                if (creatureNode != null)
                {
                    var impactVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ff69b4"));
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impactVfx);
                }
                // 再施加当前层数两倍的魔能枯竭
                await PowerCmd.Apply<Mlmd>(choiceContext, cardPlay.Target, depletionToAdd, Owner.Creature, this);
            }
            
            // 魔能枯竭眩晕特化效果：施放方如果有魔能模拟，则造成眩晕
            var hasMlmllbnl = Owner.Creature.HasPower<Mlmllbnl>();
            // This is checked on the player rather than the target and does not depend on the Mlmd
            // branch, so the stun can land on a target that has no Mlmd.
            if (hasMlmllbnl)
            {
                // 目标眩晕
                await CreatureCmd.Stun(cardPlay.Target);
            }
            
            // 施放动画
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        }

        protected override void OnUpgrade()
        {
            // Upgrading sets the gain to 5 directly and copies it into the EVREVEL-Mlxh variable
            // so the card text matches what OnPlay applies; the cost also drops by one, from 2 to
            // 1.
            _manaGain = 5;
            DynamicVars["EVREVEL-Mlxh"].BaseValue = _manaGain;
            EnergyCost.UpgradeBy(-1);
        }
    }
}

/*
 * Defines a zero-cost token Skill that plays a cast animation, a sound and a visual effect, then
 * gives its owner energy from _energyGain and 10 block. After that it counts the draw-pile cards
 * whose exact type is Cscsyt. If there are at least triggerCount of them, it exhausts every one
 * and puts a newly generated Cscskc into the hand. Because that count runs after the energy and
 * block are granted, both are gained whether or not the group triggers.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Cscsyt : ModCardTemplate
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Token;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = false;
        private const int blockAmount = 10;

        /// <summary>
        /// Threshold for the group effect: with 4 matching copies in the draw pile nothing happens,
        /// with 5 or more all of them are exhausted.
        /// </summary>
        private const int triggerCount = 5;

        protected override HashSet<CardTag> CanonicalTags
        {
            get { return new HashSet<CardTag> { CardTag.Defend, }; }
        }

        /// <summary>
        /// The block var is what OnPlay reads through DynamicVars.Block, while the energy amount is
        /// read from the _energyGain field directly.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars
        {
            get
            {
                return new DynamicVar[]
                {
                    // 1. 能量变量
                    new EnergyVar(_energyGain),
                    
                    new BlockVar(blockAmount, ValueProp.Move)
                };
            }
        }

        public override IEnumerable<CardKeyword> CanonicalKeywords
        {
            get
            {
                return new CardKeyword[]
                {
                    MyKeywords.Cspy,
                };
            }
        }

        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            PortraitPath: "res://EVREVEL/ui/cards/cscsyt.png",
            FramePath: GetFramePathByType()
        );

        /// <summary>
        /// Because type is the constant Skill, this switch always returns the skill frame here.
        /// </summary>
        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }

        public Cscsyt() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        /// <summary>
        /// Instance field initializers run before the base constructor, so this field already holds
        /// 1 while the object is being constructed.
        /// </summary>
        private int _energyGain = 1;

        /// <summary>
        /// Shows the card this one can produce, so its text is visible on hover.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips
        {
            get
            {
                return new IHoverTip[] { HoverTipFactory.FromCard<Cscskc>() };
            }
        }

        // 2. 防御格挡音效辅助方法
        private void PlayDefendSound()
        {
            // The stream is loaded on every play, and when it comes back null no sound is played.
            var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
            if (audioStream != null)
            {
                var audioPlayer = new AudioStreamPlayer();
                audioPlayer.Stream = audioStream;
                // The player removes itself once playback ends, so repeated plays do not pile up
                // audio nodes in the combat room.
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(audioPlayer);
                audioPlayer.Play();
            }
        }

        /// <summary>
        /// Order: animation, sound, effect, energy, block, then the draw-pile check, with each
        /// awaited command finishing before the next starts.
        /// </summary>
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // 播放角色施放动画
            await CreatureCmd.TriggerAnim(base.Owner.Creature, "mfpz", base.Owner.Character.CastAnimDelay);
            
            // --- 3. 调用音效函数 ---
            PlayDefendSound();
            
            // --- 4. 添加防御特效 ---
            NCreature creatureNode = NCombatRoom.Instance?.GetCreatureNode(base.Owner.Creature);
            // The effect is skipped when there is no combat room or no node for the owner's
            // creature.
            if (creatureNode != null)
            {
                var visualEffect = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ff69b4"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(visualEffect);
            }
            

            await PlayerCmd.GainEnergy(this._energyGain, Owner);
            
            await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, cardPlay, false);
    
            // Only the draw pile is searched, and GetType equality excludes subclasses.
            CardPile drawPile = PileType.Draw.GetPile(Owner);
            var cscsytCardsInPile = drawPile.Cards
                .Where(c => c.GetType() == typeof(Cscsyt))
                .ToList();
            
            if (cscsytCardsInPile.Count >= triggerCount)
            {
                foreach (var targetCard in cscsytCardsInPile)
                {
                    // Cards are exhausted one at a time, each exhaust awaited before the next.
                    await CardCmd.Exhaust(choiceContext, targetCard);
                }
                
                // The exhaust above has already happened even when this check fails and no card is
                // generated.
                if (CombatState != null)
                {
                    var cscskcCard = CombatState.CreateCard<Cscskc>(Owner);
                    await CardPileCmd.AddGeneratedCardToCombat(cscskcCard, PileType.Hand, Owner);
                    await Cmd.Wait(0.5f);
                }
            }
        }

        /// <summary>
        /// Upgrading leaves this card's values and behaviour unchanged.
        /// </summary>
        protected override void OnUpgrade()
        {
        }
    }
}

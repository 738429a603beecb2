/*
 * Implements a rare power card that puts one stack of Mlmpcn on its owner. It can only be played
 * while no card in hand has the Mlcf keyword. The cast animation and sound run from the enqueue
 * hook, apart from the effect in OnPlay. The hover tips show the Mlmpcn power and the Mlmpfs card
 * next to it. Upgrading lowers the energy cost from 3 to 2.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAct1Epoch))]
    public class Mlmp : ModCardTemplate
    {
        private const int energyCost = 3;
        private const CardType type = CardType.Power;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;

        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
        ];


        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Mltx,
            MyKeywords.Mljx
        ];

        /// <summary>
        /// Counts the hand cards whose canonical keywords include Mlcf. Even one such card blocks
        /// the play, and cards with null keyword lists are skipped instead of throwing.
        /// </summary>
        protected override bool IsPlayable
        {
            get
            {
                if (!base.IsPlayable) return false;
                
                var mlcfCardsInHand = PileType.Hand.GetPile(Owner).Cards
                    .Count(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                return mlcfCardsInHand == 0;
            }
        }

        protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
            HoverTipFactory.FromPower<Mlmpcn>(),
            HoverTipFactory.FromCard<Mlmpfs>()
        ];

        public override CardAssetProfile AssetProfile =>
            new(
                PortraitPath: "res://EVREVEL/ui/cards/mlmp.png",
                FramePath: GetFramePathByType(),
                FrameMaterialPath: null
            );

        private static string GetFramePathByType()
        {
            // type is the constant Power, so this always returns the power frame.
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

        public Mlmp() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        /// <summary>
        /// The player frees itself once it finishes. If the sound fails to load, the card plays
        /// silently.
        /// </summary>
        private void PlayCastSound()
        {
            var sfxStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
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
        /// The animation and sound are tied to enqueueing, so OnPlay carries only the game effect.
        /// </summary>
        public override async Task OnEnqueuePlayVfx(Creature target)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            PlayCastSound();
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The owner is both the receiver and the source of the single Mlmpcn stack.
            await PowerCmd.Apply<Mlmpcn>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
        }

        protected override void OnUpgrade()
        {
            // The energy cost drops by one, from 3 to 2, and nothing else changes.
            EnergyCost.UpgradeBy(-1);
        }
    }
}

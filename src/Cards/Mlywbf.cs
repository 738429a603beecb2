/*
 * A zero-cost skill that triggers the cast animation and a sound, grants energy equal to
 * _energyGain, and applies Mlyq to the owner in the amount held by the EVREVEL-Yqxh variable.
 * Upgrading raises the energy from 3 to 4 and lowers that variable from 9 to 8, keeping the
 * displayed values and the played effect in step.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Threading.Tasks;
using static MegaCrit.Sts2.Core.HoverTips.HoverTipFactory;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELVictoryEpoch))]
    public class Mlywbf : ModCardTemplate
    {
        const int energyCost = 0;
        const CardType type = CardType.Skill;
        const CardRarity rarity = CardRarity.Rare;
        const TargetType targetType = TargetType.Self;
        const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// EnergyVar is built from _energyGain, so OnUpgrade must also set DynamicVars.Energy for
        /// the card text to show the upgraded value.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new EnergyVar(_energyGain),
            new YqxhVar(9)
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Cspy,
            MyKeywords.Yqtx
        ];

        public override CardAssetProfile AssetProfile =>
                       new CardAssetProfile
                           (
                            PortraitPath: "res://EVREVEL/ui/cards/mlywbf.png",
                            FramePath: GetFramePathByType()
                           );

        /// <summary>
        /// Because type is the constant Skill, the skill frame is always chosen.
        /// </summary>
        private string GetFramePathByType()
        {
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                CardType.Status => "res://EVREVEL/ui/kakuang/status.png",
                CardType.Curse => "res://EVREVEL/ui/kakuang/curse.png",
                CardType.Quest => "res://EVREVEL/ui/kakuang/quest.png",
                _ => "res://EVREVEL/ui/kakuang/skill.png"
            };
        }
        /// <summary>
        /// OnPlay reads this field rather than the Energy variable, so the two must be changed
        /// together.
        /// </summary>
        int _energyGain = 3;
        public Mlywbf() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        private void PlayCastSound()
        {
            // Only an MP3 is loaded; if the load yields null, the card plays silently and the rest
            // of OnPlay is unaffected.
            var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
            if (audioStream != null)
            {
                var audioPlayer = new AudioStreamPlayer
                {
                    Stream = audioStream
                };
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(audioPlayer);
                audioPlayer.Play();
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
            PlayCastSound();

            // Energy is granted before Mlyq, whose amount comes from the base value of the Yqxh
            // variable rather than a constant.
            await PlayerCmd.GainEnergy(_energyGain, Owner);

            // 施加 Mlyq 层数（Yqxh 数值）
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, DynamicVars["EVREVEL-Yqxh"].BaseValue, Owner.Creature, this);
        }

        protected override void OnUpgrade()
        {
            _energyGain = 4;
            // Keeps the displayed energy in line with the field that OnPlay uses.
            DynamicVars.Energy.BaseValue = _energyGain;
            // Lowers the Mlyq applied on play from 9 to 8.
            DynamicVars["EVREVEL-Yqxh"].UpgradeValueBy(-1);
        }
    }
}

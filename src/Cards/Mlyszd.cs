/*
 * A quest skill that, when played, exhausts every card with the Mlcf keyword in the owner's hand
 * (other than itself), draw pile and discard pile. It then applies Mlyq, procures Mlmy potions,
 * and lowers or clears Mlnl1 depending on whether Mlcs07 or Mlcs08 cards were exhausted. The
 * PotionCount variable repeats the same count and threshold rule, so the card text previews the
 * potion number before play. OnPlay tallies Mlcs07 and Mlcs08 during the exhaust loop, and the
 * Mlnl1 steps afterwards depend on those tallies.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Potions;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Audio;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static MegaCrit.Sts2.Core.HoverTips.HoverTipFactory;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELBossEpoch))]
    public class Mlyszd : ModCardTemplate
    {
        const int energyCost = 3;
        const CardType type = CardType.Skill;
        const CardRarity rarity = CardRarity.Quest;
        const TargetType targetType = TargetType.Self;
        const bool shouldShowInCardLibrary = true;
        /// <summary>
        /// CurseGain feeds both the YqxhVar shown on the card and the Mlyq amount applied in
        /// OnPlay, so text and effect change together.
        /// </summary>
        const int CurseGain = 3;
        /// <summary>
        /// The comparison is strictly greater: five Mlcf cards leave the potion count alone, while
        /// six double it.
        /// </summary>
        const int DoubleThreshold = 5;
        /// <summary>
        /// Each exhausted Mlcs07 removes this many Mlnl1 stacks, capped at the amount currently
        /// held.
        /// </summary>
        const int Mlnl1ReducePerMlcs07 = 2;

        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DynamicVar("EVREVEL-MLYSZD-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLYSZD-EXTRA", "static_hover_tips"),
            new YqxhVar(CurseGain),
            ModCardVars.Computed("PotionCount", _potionCount, (card, target) =>
            {
                // With no owner there are no piles to scan, so the preview falls back to
                // _potionCount.
                var owner = card?.Owner;
                if (owner == null)
                    return _potionCount;

                var handCards = PileType.Hand.GetPile(owner).Cards;
                var drawCards = PileType.Draw.GetPile(owner).Cards;
                var discardCards = PileType.Discard.GetPile(owner).Cards;

                int mlcfCount = 0;
                // Only the hand filter skips this card, matching the collection in OnPlay, so the
                // card never counts itself.
                mlcfCount += handCards.Count(c => c != card && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                mlcfCount += drawCards.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                mlcfCount += discardCards.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));

                // Example: an upgraded card with six Mlcf cards in the piles gives 2, and 6 > 5
                // doubles it to 4; an unupgraded card with five gives 1.
                int count = card.IsUpgraded ? 2 : 1;
                if (mlcfCount > DoubleThreshold)
                    return count * 2;
                return count;
            }, null)
        ];
        public Mlyszd() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        /// <summary>
        /// Picks the loader by extension; a path ending in anything other than .mp3 or .wav yields
        /// no stream and plays nothing.
        /// </summary>
        private void PlaySound(string soundPath)
        {
            AudioStream? audioStream = null;
            if (soundPath.EndsWith(".mp3"))
            {
                audioStream = GD.Load<AudioStreamMP3>(soundPath);
            }
            else if (soundPath.EndsWith(".wav"))
            {
                audioStream = GD.Load<AudioStreamWav>(soundPath);
            }

            if (audioStream != null)
            {
                var audioPlayer = new AudioStreamPlayer
                {
                    Stream = audioStream
                };
                // The player frees itself once playback ends, so repeated plays leave no finished
                // nodes behind.
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                var combatRoom = NCombatRoom.Instance;
                combatRoom?.AddChildSafely(audioPlayer);
                audioPlayer.Play();
            }
        }


        protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
            [FromPotion<Mlmy>()];

        public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [
            MyKeywords.Yqtx
        ];

        /// <summary>
        /// Fallback potion count used by the preview when the card has no owner; OnUpgrade raises
        /// it to 2 to match the upgraded base.
        /// </summary>
        int _potionCount = 1;

        protected override bool IsPlayable => base.IsPlayable;

        public override CardAssetProfile AssetProfile =>
                       new CardAssetProfile
                           (
                            PortraitPath:"res://EVREVEL/ui/cards/mlyszd.png",
                            FramePath: GetFramePathByType()
                           );

        private string GetFramePathByType()
        {
            // Because type is the constant Skill, this always returns the skill frame.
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

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // 施放动画 + 音效
            await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

            PlaySound("res://EVREVEL/sounds/csdcyx.wav");
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
            if (creatureNode != null)
            {
                var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FFD700"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
            }

            // 1. 统计包含 Mlcf 关键词的牌数量（不包括自身）
            var handPile = PileType.Hand.GetPile(Owner).Cards;
            var drawPile = PileType.Draw.GetPile(Owner).Cards;
            var discardPile = PileType.Discard.GetPile(Owner).Cards;

            // Matches are copied into a list before any exhaust runs, so the loop and
            // exhaustedCount stay fixed even if exhausting changes the piles.
            var cardsToExhaust = new List<CardModel>();
            cardsToExhaust.AddRange(handPile.Where(card => card != this && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
            cardsToExhaust.AddRange(drawPile.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
            cardsToExhaust.AddRange(discardPile.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));

            // 耗尽前统计数量
            int exhaustedCount = cardsToExhaust.Count;
            int exhaustedMlcs07Count = 0;
            int exhaustedMlcs08Count = 0;

            // 2. 遍历并耗尽目标牌，同时记录 Mlcs07 和 Mlcs08 的数量
            foreach (var card in cardsToExhaust)
            {
                // Cards that are neither Mlcs07 nor Mlcs08 are still exhausted; the tallies only
                // drive the Mlnl1 steps below.
                if (card is Mlcs07)
                    exhaustedMlcs07Count++;
                else if (card is Mlcs08)
                    exhaustedMlcs08Count++;

                await CardCmd.Exhaust(choiceContext, card);
            }

            // 3. 施加 Mlyq 层数（基础 = Yqxh 数值）
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseGain, Owner.Creature, this);

            // 4. 计算药水获取次数（基础 1，升级 +1，若耗尽数量 >5 则翻倍）
            int potionCount = IsUpgraded ? 2 : 1;
            // Uses the count taken before exhausting, the same rule the PotionCount preview
            // applies to the current piles.
            if (exhaustedCount > DoubleThreshold)
                potionCount *= 2;

            // 5. 获取药水
            for (int i = 0; i < potionCount; i++)
            {
                await PotionCmd.TryToProcure<Mlmy>(Owner);
            }

            // 6. 处理 Mlnl1 减少：根据 Mlcs07 数量，每张减少 2 层，总减少量不超过现有数量
            if (exhaustedMlcs07Count > 0)
            {
                int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
                int targetReduce = exhaustedMlcs07Count * Mlnl1ReducePerMlcs07;
                // Example: three Mlcs07 ask for 6, but with 4 Mlnl1 held only 4 is removed, so the
                // negative amount never exceeds what the owner has.
                int actualReduce = Math.Min(targetReduce, currentMlnl1);
                if (actualReduce > 0)
                {
                    await PowerCmd.Apply<Mlnl1>(choiceContext, Owner.Creature, -actualReduce, Owner.Creature, this);
                }
            }

            // 7. 处理 Mlnl1 清除：若耗尽了 Mlcs08，则移除全部 Mlnl1
            if (exhaustedMlcs08Count > 0)
            {
                // Read again so any reduction from the Mlcs07 step is already counted; applying
                // the negative of what remains removes the rest.
                int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
                if (currentMlnl1 > 0)
                    await PowerCmd.Apply<Mlnl1>(choiceContext, Owner.Creature, -currentMlnl1, Owner.Creature, this);
            }
        }

        protected override void OnUpgrade()
        {
            // Only the preview fallback changes; OnPlay takes its potion count from IsUpgraded
            // directly.
            _potionCount = 2;
        }
    }
}

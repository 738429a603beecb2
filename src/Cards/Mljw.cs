/*
 * Defines a two-energy power card that trades stacks of the owner's Mlml power for stacks of
 * Mljwnl. The price is the Mlxh dynamic variable less any Mlxhtz stacks, floored at zero, and both
 * IsPlayable and OnPlay compute it through GetActualManaCost. The card is also unplayable while
 * any hand card carries the Mlcf keyword. Playing it runs an animation and a sound, removes the
 * price from Mlml, then adds the gain amount of Mljwnl. Upgrading raises the gain from 3 to 5 and
 * lowers the price from 3 to 2.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Orbs;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.DynamicVars;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AudioStreamMP3 = Godot.AudioStreamMP3;
using AudioStreamPlayer = Godot.AudioStreamPlayer;
using System;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Models.Assets;
using STS2RitsuLib.Scaffolding.Models.Stats;
using STS2RitsuLib.Settings.Pipeline.TypeResolvers.Registries;
using EVREVEL.Scripts.Timeline;

namespace EVREVEL.Scripts.Cards
{
    /// <summary>
    /// Besides pool registration, RequireEpoch ties the card to EVREVELAct2Epoch.
    /// </summary>
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAct2Epoch))] 
    public class Mljw() : ModCardTemplate(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
        private const int energyCost = 2;
        private const CardType type = CardType.Power;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        
        /// <summary>
        /// Both variables are built from the fields below; OnUpgrade later overwrites their base
        /// values by key rather than rebuilding them.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new BsjsVar(_gainAmount), // 苦心孤诣计数变量（3/5，随升级变化）
            new MlxhVar(_baseManaCost) // 魂力消耗变量（3/2，随升级变化）
        ];

        // 关键词和悬停提示
        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx, MyKeywords.Mljx];
        /// <summary>
        /// Adds the Mllxnl power's tooltip to the card's hover tips.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
            HoverTipFactory.FromPower<Mllxnl>() // 灵魂力量悬停提示
        ];

        // 资源路径
        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            PortraitPath: $"res://EVREVEL/ui/cards/mljw.png",
            FramePath: GetFramePathByType());

        private string GetFramePathByType()
        {
            CardType type = CardType.Power;
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => ""
            };
        }

        // ========== 灵活数值参数 ==========
        private int _gainAmount = 3;
        /// <summary>
        /// Both fields start at the unupgraded value 3, and OnUpgrade sets them to 5 and 2; only
        /// _gainAmount is read at play time, while the price comes from the Mlxh variable.
        /// </summary>
        private int _baseManaCost = 3;

        // ========== 使用神奇音效 ==========
        private void PlayCastSound()
        {
            var soundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mljw.mp3");
            // A missing sound file is not treated as an error; the card simply plays silently.
            if (soundStream == null)
            {
                return;
            }

            var player = new AudioStreamPlayer();
            player.Stream = soundStream;
            // The player frees itself when playback ends, so repeated casts do not pile up player
            // nodes.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }

        // ========== 计算实际需支付魂力 ==========
        private int GetActualManaCost()
        {
            // 获取变量魂力消耗值
            int baseCost = (int)base.DynamicVars["EVREVEL-Mlxh"].BaseValue;
            
            // 减魂力 
            int reduction = Owner.Creature.GetPowerAmount<Mlxhtz>();
            if (reduction > 0)
            {
                // Example: a price of 3 with 1 Mlxhtz stack becomes 2; with 5 stacks it becomes 0
                // instead of going negative.
                baseCost = Math.Max(0, baseCost - reduction);// max减少后的魂力消耗和0
            }
            
            return baseCost;
        }

        // ========== 条件限制 ==========
        protected override bool IsPlayable 
        {
            get
            {
                // Base playability is checked first, so the two extra conditions can only further
                // restrict it.
                if (!base.IsPlayable) return false;

                // 条件1：手牌不能有「苦心孤诣」
                if (Owner.GetPile(PileType.Hand).Cards.Count(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)) > 0)
                    return false;

                // 条件2：剩余魂力不少于实际需支付魂力
                int ownedMana = Owner.Creature.GetPowerAmount<Mlml>();
                int requiredMana = GetActualManaCost();
                // Equal stacks suffice: owning exactly the price makes the card playable, and
                // playing it spends Mlml down to zero.
                return ownedMana >= requiredMana;
            }
        }

        // ========== 使用逻辑 ==========
        protected override async Task OnPlay(
            PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // Price and current Mlml are read before any command runs; if Mlml falls short, the
            // method returns without animation, sound or power changes.
            int actualCost = GetActualManaCost();
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();

            // 校验：魂力足够才能使用
            if (currentMana < actualCost) return;

            // 角色动画
            await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff",
                Owner.Character.CastAnimDelay);

            // 播放神奇音效
            PlayCastSound();

            // 消耗实际魂力
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                -actualCost, // 负数=减少层数
                Owner.Creature,
                this
            );

            // 施加「灵魂厚积」
            await PowerCmd.Apply<Mljwnl>(
                choiceContext,
                Owner.Creature,
                _gainAmount,
                Owner.Creature,
                this
            );
        }

        // ========== 升级逻辑 ==========
        protected override void OnUpgrade()
        {
            // 升级后：苦心孤诣计数 +2
            _gainAmount = 5;
            base.DynamicVars["EVREVEL-Bsjs"].BaseValue = _gainAmount;

            // 升级后：灵量厚积魂力消耗变量同步减少 1
            _baseManaCost = 2;
            // GetActualManaCost reads this variable, not _baseManaCost, so writing the variable is
            // what lowers the price actually paid.
            base.DynamicVars["EVREVEL-Mlxh"].BaseValue = _baseManaCost;
        }
    }
}

/*
 * Defines an X-cost attack card that does nothing unless it is played with at least one energy.
 * With energy, it plays effects and hits every enemy once per energy spent. It then exhausts up to
 * twice that many Mlcf-keyword cards, taking them from the hand first and then from the draw pile.
 * Each exhausted Mlcs07 card strips two stacks of the owner's Mlnl1 power, capped at the stacks
 * present. If any Mlcs08 card was exhausted, whatever Mlnl1 remains is then removed entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Animation;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.Settings;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Models.Assets;
using STS2RitsuLib.Scaffolding.Models.Stats;
using STS2RitsuLib.Settings.Pipeline.TypeResolvers.Registries;

namespace EVREVEL.Scripts.Cards
{
    /// <summary>
    /// Registers the card in EvrevelCardPool; the primary constructor passes the private constants
    /// below to ModCardTemplate, so changing cost, type, rarity or targeting means editing those
    /// constants.
    /// </summary>
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mljrfb() : ModCardTemplate(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Attack;
        private const CardRarity rarity = CardRarity.Uncommon;
        /// <summary>
        /// AllEnemies matches the attack in OnPlay, which hits every opponent rather than a chosen
        /// one.
        /// </summary>
        private const TargetType targetType = TargetType.AllEnemies;
        private const bool shouldShowInCardLibrary = true;

        /// <summary>
        /// Base per-hit damage; OnUpgrade adds 2, bringing it to 5 per hit.
        /// </summary>
        private const int BaseDamage = 3;
        private const int UpgradedDamage = 5;
        /// <summary>
        /// Used twice: as the number of cards exhausted per energy and as the Mlnl1 stacks removed
        /// per exhausted Mlcs07 card, so changing it alters both.
        /// </summary>
        private const int Mlnl1ReducePerMlcs07 = 2;
        /// <summary>
        /// Marks the card as X-cost: OnPlay reads the energy spent through ResolveEnergyXValue, and
        /// that value drives the hit count, the effect length and the exhaust cap.
        /// </summary>
        protected override bool HasEnergyCostX => true;

        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DamageVar(BaseDamage, ValueProp.Move)
        ];

        // 添加牌面关键词
        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl];

        public override CardAssetProfile AssetProfile => new CardAssetProfile(
            PortraitPath: $"res://EVREVEL/ui/cards/mljrfb.png",
            FramePath: GetFramePathByType());

        /// <summary>
        /// The switched value is fixed to Attack, so this always yields the attack frame path.
        /// </summary>
        private string GetFramePathByType()
        {
            CardType type = CardType.Attack;
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => ""
            };
        }

        private int GetActualDamage()
        {
            // Reads the damage variable's base value and truncates it to an int for
            // DamageCmd.Attack.
            return (int)DynamicVars.Damage.BaseValue;
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            int energy = ResolveEnergyXValue();
            // Zero energy skips the whole block, so nothing is shown, dealt, exhausted or removed.
            if (energy > 0)
            {
                Color color = new("FF8C00");
                double secondsPerEnergy = SaveManager.Instance.PrefsSave.FastMode == FastModeType.Fast ? 0.2 : 0.3;
                // Effect length grows with energy but counts at most 8 energy: with 3 energy it
                // lasts 0.8 + 3 × 0.3 = 1.7 seconds at normal speed or 1.4 seconds in fast mode,
                // and 12 energy lasts as long as 8.
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(NHorizontalLinesVfx.Create(color, 0.8 + Mathf.Min(8, energy) * secondsPerEnergy));
                SfxCmd.Play("event:/sfx/characters/ironclad/ironclad_whirlwind");
                NRun.Instance?.GlobalUi.AddChildSafely(NSmokyVignetteVfx.Create(color, color));
                // Awaited so the cast animation delay passes before any damage is dealt.
                await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

                int damage = GetActualDamage();
                // Without a combat state the effects and animation still run, but no damage,
                // exhausting or Mlnl1 change happens.
                if (CombatState != null)
                {
                    // One hit per energy point on all opponents: 3 energy at base damage gives
                    // three hits of 3 to every enemy.
                    await DamageCmd.Attack(damage)
                            .WithHitCount(energy).FromCard(this).TargetingAllOpponents(CombatState)
                            .WithHitFx("vfx/vfx_giant_horizontal_slash").Execute(choiceContext);
                    
                    // 1. 计算要消耗的牌数 = 能量 × 2
                    int maxCardsToExhaust = energy * Mlnl1ReducePerMlcs07;
                    
                    // 2. 数匹配到的手牌和抽牌堆牌
                    List<CardModel> handCards = Owner.GetPile(PileType.Hand).Cards.ToList();
                    List<CardModel> drawCards = Owner.GetPile(PileType.Draw).Cards.ToList();
                    
                    // Both piles were copied with ToList and matches go into this separate list,
                    // so exhausting cards during the loop does not change the sequence being
                    // walked.
                    List<CardModel> matchedCards = new List<CardModel>();
                    // Hand matches are added first and exclude this card itself; draw-pile matches
                    // follow, so under the cap hand cards are exhausted before any from the draw
                    // pile.
                    matchedCards.AddRange(handCards.Where(card => card != this && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
                    matchedCards.AddRange(drawCards.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
                    
                    // 3. 逐个消耗牌（按匹配顺序），直到消耗完maxCardsToExhaust数量的牌
                    int mlcs07Consumed = 0;    // Mlcs07类型消耗数量
                    int mlcs08Consumed = 0;    // Mlcs08类型消耗数量
                    int totalConsumed = 0;     // 总消耗数量
                    
                    // Example: with 2 energy the cap is 4; if 6 cards match, the first four in
                    // hand-then-draw order are exhausted and the other two stay where they are.
                    foreach (CardModel matchedCard in matchedCards)
                    {
                        if (totalConsumed >= maxCardsToExhaust)
                            break;
                        
                        // 统计类型消耗数量
                        if (matchedCard is Mlcs07)
                        {
                            // Only cards actually exhausted are counted, so Mlcs07 or Mlcs08 cards
                            // beyond the cap have no effect on Mlnl1.
                            mlcs07Consumed++;
                        }
                        else if (matchedCard is Mlcs08)
                        {
                            mlcs08Consumed++;
                        }
                        
                        // 消耗（exhaust）牌
                        await CardCmd.Exhaust(choiceContext, matchedCard);
                        totalConsumed++;
                    }
                    
                    // 4. Mlcs07减少Mlnl1
                    if (mlcs07Consumed > 0)
                    {
                        // 当前角色Mlnl1层数
                        int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
                        
                        // Mlcs07减少量 = mlcs07消耗数量 ×2
                        int mlcs07ReduceAmount = mlcs07Consumed * Mlnl1ReducePerMlcs07;
                        
                        // 实际减少值 = min(减少量, 当前Mlnl1)
                        int actualMlcs07Reduce = Math.Min(mlcs07ReduceAmount, currentMlnl1);
                        
                        // 减少Mlnl1（仅当实际减少值>0时执行）
                        if (actualMlcs07Reduce > 0)
                        {
                            // A negative amount through PowerCmd.Apply lowers the stacks; the min
                            // above keeps it within what the owner has, e.g. two Mlcs07 cards
                            // against 3 stacks remove 3, not 4.
                            await PowerCmd.Apply<Mlnl1>(
                                choiceContext,
                                Owner.Creature, // 目标：当前角色
                                -actualMlcs07Reduce,  // 负数=减少层数
                                Owner.Creature, // 来源：当前角色
                                this
                            );
                        }
                    }
                    
                    // 5. Mlcs08清空Mlnl1
                    if (mlcs08Consumed > 0)
                    {
                        // 重新读取当前角色的Mlnl1层数（已被Mlcs07减少后的实际值）
                        int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
                        
                        // 移除全部Mlnl1（仅当当前层数>0时执行）
                        if (currentMlnl1 > 0)
                        {
                            // Runs after the Mlcs07 reduction and uses the re-read count, so the
                            // negative amount equals exactly the remaining stacks; one Mlcs08 card
                            // or several give the same full removal.
                            await PowerCmd.Apply<Mlnl1>(
                                choiceContext,
                                Owner.Creature, // 目标：当前角色
                                -currentMlnl1,  // 负数=减少层数
                                Owner.Creature, // 来源：当前角色
                                this
                            );
                        }
                    }
                }
            }
        }

        // 升级逻辑：基础伤害 +2
        protected override void OnUpgrade()
        {
            DynamicVars.Damage.UpgradeValueBy(2);
        }
    }
}

/*
 * Defines a skill that spends Mlml mana and grants its owner block based on the damage the chosen
 * enemy currently intends to deal. The block var's multiplier walks the target monster's next move
 * and sums the total damage of every attack intent against the owner. It returns zero when there
 * is no target, monster or move. Mana cost follows the rule of 2 minus the owner's Mlxhtz amount,
 * floored at zero, which the ManaCost var, IsPlayable and OnPlay all share. OnPlay checks the
 * target and the mana, plays the cast animation and sound, and deducts the mana. It then computes
 * the block for that target and grants it only when the value is positive.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.DynamicVars;


namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlpz : ModCardTemplate
    {
        // ---- 数值常量 ----
        private const int energyCost = 2;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Common;

        // 指向任意1敌人（not self/none/all）
        private const TargetType targetType = TargetType.AnyEnemy;

        private const bool shouldShowInCardLibrary = true;

        // 数值
        private const int BaseManaCost = 2;
        protected override IEnumerable<DynamicVar> CanonicalVars =>
            new DynamicVar[]
            {
                // 费用：支持缩放
                ModCardVars.Computed(
                    varName: "ManaCost",
                    defaultBaseValue: BaseManaCost,
                    computeFn: (card, target) =>
                    {
                        if (card == null)
                            return BaseManaCost;
                        
                        // Example: a reduction of 1 gives a cost of 1, and a reduction of 3 gives
                        // 0 rather than -1.
                        int baseCost = BaseManaCost;
                        var owner = card.Owner?.Creature;
                        if (owner == null)
                            return baseCost;

                        int reduction = owner.GetPowerAmount<Mlxhtz>();
                        return reduction > 0 ? Math.Max(0, baseCost - reduction) : baseCost;
                    }),

                new CalculationBaseVar(0m),
                new CalculationExtraVar(1m),
                new CalculatedBlockVar(ValueProp.Move)
                    .WithMultiplier((card, target) => 
                    {
                        if (target == null)
                            return 0m;
                        
                        int totalEnemyDamage = 0;
                        
                        var monster = target.Monster;
                        if (monster == null)
                            return 0m;
                        
                        var moveState = monster.NextMove;
                        if (moveState == null)
                            return 0m;

                        foreach (var intent in moveState.Intents)
                        {
                            // Non-attack intents add nothing, so an enemy with no attack intent
                            // yields zero block.
                            if (intent is AttackIntent attackIntent)
                            {
                                // With no owner creature, every attack intent is skipped and the
                                // total stays 0.
                                if (card.Owner?.Creature == null)
                                    continue;
                                
                                // Damage is asked for against the owner alone. Example: two attack
                                // intents totaling 8 and 5 give 13.
                                totalEnemyDamage += attackIntent.GetTotalDamage(
                                    new[] { card.Owner.Creature },
                                    target
                                );
                            }
                        }

                        return totalEnemyDamage;
                    })
            };
            public override IEnumerable<CardKeyword> CanonicalKeywords => new CardKeyword[]
    {
        MyKeywords.Mltx, 
    };
        /// <summary>
        /// Uses the same formula as the ManaCost var. This version reads Owner directly and assumes
        /// it is set.
        /// </summary>
        private int GetActualManaCost()
        {
            var owner = Owner.Creature;
            int reduction = owner.GetPowerAmount<Mlxhtz>();
            return reduction > 0 ? Math.Max(0, BaseManaCost - reduction) : BaseManaCost;
        }
        /// <summary>
        /// Only mana is checked here; a missing target is handled in OnPlay.
        /// </summary>
        protected override bool IsPlayable
        {
            get
            {
                if (!base.IsPlayable)
                    return false;
                
                int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
                int actualCost = GetActualManaCost();
                
                return currentMana >= actualCost;
            }
        }

        public override CardAssetProfile AssetProfile => new CardAssetProfile(FramePath: GetFramePathByType(),PortraitPath: "res://EVREVEL/ui/cards/mlpz.png"); 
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
        public Mlpz() : base(
            energyCost,
            type,
            rarity,
            targetType,
            shouldShowInCardLibrary
        )
        {
        }
        
        private void PlayCastSound()
{
    var sound = GD.Load<AudioStreamMP3>(path: "res://EVREVEL/sounds/mlfangyu.mp3");
    if (sound != null)
    {
        var player = new AudioStreamPlayer();
        player.Stream = sound;
        // The player frees itself once playback ends, so repeated casts leave no audio nodes
        // behind.
        player.Finished += () => player.QueueFree();
        MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }
}
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
{
    // With no target, the method returns before any mana is spent or any animation is played.
    if (cardPlay.Target == null)
        return;

    int actualCost = GetActualManaCost();
    int currentMana = Owner.Creature.GetPowerAmount<Mlml>();

    // Mana is checked again when the card resolves. A shortfall ends the play without spending
    // mana.
    if (currentMana < actualCost)
        return;
    await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
    PlayCastSound();

    // Mana is deducted as a negative Mlml amount before the block is computed.
    await PowerCmd.Apply<Mlml>(
        choiceContext,
        Owner.Creature,
        -actualCost,
        Owner.Creature,
        this
    );
    // The block is evaluated against the played target, so it reflects that enemy's intents at the
    // moment the card resolves.
    decimal calculatedBlock = base.DynamicVars.CalculatedBlock.Calculate(cardPlay.Target);

    // A result of zero, such as against an enemy with no attack intent, skips GainBlock entirely.
    if (calculatedBlock > 0m)
    {
        // A fresh BlockVar carries the computed value. The cast to int drops any fraction, so 12.5
        // becomes 12.
        var blockVar = new BlockVar((int)calculatedBlock, ValueProp.Move);
        
        await CreatureCmd.GainBlock(
            Owner.Creature,
            blockVar,
            cardPlay,
            false
        );
    }
}
        /// <summary>
        /// Only the energy cost changes on upgrade; the mana cost and the block calculation stay
        /// the same.
        /// </summary>
        protected override void OnUpgrade()
        {
            // 升级：费用 2 -> 1
            EnergyCost.UpgradeBy(-1);
        }
    }
}

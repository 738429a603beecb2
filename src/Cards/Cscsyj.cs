/*
 * A two-cost rare skill with two stages. If the owner's draw pile holds at least three cards of
 * exactly type Cszz, it exhausts three of them at random, creates a Cscsyt in the hand and pauses
 * for half a second. It then generates distinct unlocked cards from the owner's character pool
 * that carry Cspy, one by default and two when upgraded. Each generated card is made free and
 * added to the hand. Cscslz and Csqmtl are made free through their GrantedFreeByCscsyj flag,
 * because Cscslz's own refresh sets its cost back to 2.
 */
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAscensionOneEpoch))]
    public class Cscsyj : ModCardTemplate
    {
        // 常量定义
        private const int energyCost = 2;
        private const CardType type = CardType.Skill;       // 类型
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        /// <summary>
        /// The number of Cszz cards the first stage needs and exhausts; with fewer, nothing is
        /// exhausted and no Cscsyt is made.
        /// </summary>
        private const int triggerCount = 3;

        // 常量默认赋值
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new BsjsVar(1m)
        };

        public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
        {
            MyKeywords.Cspy
        };

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/cscsyj.png",
            PackedPortraitPath: null,
            FramePath: GetFramePathByType(),
            FrameMaterialPath: null,
            BannerTexturePath: null,
            BannerMaterialPath: null,
            EnergyIconPath: null,
            TextEnergyIconPath: null,
            OverlayPath: null,
            CustomFrameMaterial: null,
            HoloMaterial: null);

        // 根据 typeof 判断类型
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

        protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
        {
            HoverTipFactory.FromCard<Cscsyt>()
        };

        public Cscsyj() : base(
            canonicalEnergyCost: energyCost,
            type: type,
            rarity: rarity,
            targetType: targetType,
            shouldShowInCardLibrary: shouldShowInCardLibrary)
        {
        }

        /// <summary>
        /// True if the keyword is in either the canonical or the current list; a null list counts
        /// as not containing it.
        /// </summary>
        private static bool HasKeyword(CardModel card, CardKeyword keyword)
        {
            return card.CanonicalKeywords?.Contains(keyword) == true || card.Keywords?.Contains(keyword) == true;
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            var drawPile = PileTypeExtensions.GetPile(PileType.Draw, Owner);
            // Matches on the exact type, so subclasses of Cszz are neither counted nor exhausted.
            var cszzCards = drawPile.Cards
                .Where(c => c.GetType() == typeof(Cszz))
                .ToList();

            if (cszzCards.Count >= triggerCount)
            {
                var rng = Owner.RunState.Rng.Shuffle;
                // A separate list, so picks can be removed without touching cszzCards; removal
                // keeps the three exhausted cards distinct.
                var candidates = cszzCards.ToList();
                for (int i = 0; i < triggerCount; i++)
                {
                    var selected = rng.NextItem(candidates);
                    if (selected == null)
                    {
                        break;
                    }

                    candidates.Remove(selected);
                    await CardCmd.Exhaust(choiceContext, selected);
                }

                // These early returns leave OnPlay entirely, so the generation stage below is
                // skipped too.
                if (CombatState == null)
                {
                    return;
                }

                // 生成牌
                var cscsyt = CombatState.CreateCard<Cscsyt>(Owner);
                if (cscsyt == null)
                {
                    return;
                }

                // 添加到战斗（手牌）
                await CardPileCmd.AddGeneratedCardToCombat(cscsyt, PileType.Hand, Owner);

                // Pause after the Cscsyt appears, before the generated cards follow.
                await Cmd.Wait(0.5f);
            }
            // How many cards to generate: 1, or 2 after upgrade.
            var gainCount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
            // Picks distinct cards with the combat card generation RNG. The candidates are the
            // unlocked cards of the owner's character pool, under the run's multiplayer
            // constraint, filtered to those with Cspy.
            var generatedCards = CardFactory.GetDistinctForCombat(
                    Owner,
                    Owner.Character.CardPool.GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint)
                        .Where(c => HasKeyword(c, MyKeywords.Cspy)),
                    gainCount,
                    Owner.RunState.Rng.CombatCardGeneration)
                .ToList();

            foreach (var generated in generatedCards)
            {
                switch (generated)
                {
                    // Cscslz's refresh calls SetThisTurn(2), so it is made free through the flag,
                    // which the refresh honours until the card is played.
                    case Cscslz cscslz:
                        cscslz.GrantedFreeByCscsyj = true;
                        break;
                    case Csqmtl csqmtl:
                        csqmtl.GrantedFreeByCscsyj = true;
                        break;
                    default:
                        // Every other generated card is free for this turn only.
                        generated.SetToFreeThisTurn();
                        break;
                }

                // Added only after its cost or flag is set, so Cscslz's enter-combat refresh sees
                // the flag.
                await CardPileCmd.AddGeneratedCardToCombat(generated, PileType.Hand, Owner);
            }
        }

        protected override void OnUpgrade()
        {
            // Raises the generated count from 1 to 2.
            DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(1m);
        }
    }
}

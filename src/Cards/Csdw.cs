/*
 * Defines a zero-cost Common Skill that pulls cards carrying the Mlcf keyword from the draw pile
 * into the hand. If no draw-pile card has the keyword, nothing happens. If every draw-pile card
 * has it, all of them go to the hand. Otherwise a random count between 1 and maxAddCount (capped
 * by how many match) is picked, and that many distinct cards are chosen, all using the run's
 * Shuffle generator. Upgrading adds Retain.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Localization.Helpers;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Csdw : ModCardTemplate
    {
        private const int energyCost = 0;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Common;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        /// <summary>
        /// Caps the random pick only; the all-matching case in OnPlay can add more than this.
        /// </summary>
        private const int maxAddCount = 3;

        public override IEnumerable<CardKeyword> CanonicalKeywords => new CardKeyword[] { };

        public override CardAssetProfile AssetProfile => new CardAssetProfile(
           PortraitPath: "res://EVREVEL/ui/cards/csdw.png",
           FramePath: GetFramePathByType()
       );

        /// <summary>
        /// type is the constant Skill, so the skill frame is always returned.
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

        public Csdw() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        /// <summary>
        /// A card counts if the keyword is in either its canonical set or its current keywords; a
        /// null collection counts as not containing it.
        /// </summary>
        private static bool HasKeyword(CardModel card, CardKeyword keyword)
        {
            return card.CanonicalKeywords?.Contains(keyword) == true ||
                   card.Keywords?.Contains(keyword) == true;
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            CardPile drawPile = PileType.Draw.GetPile(Owner);

            List<CardModel> mlcfCards = drawPile.Cards
                .Where(c => HasKeyword(c, MyKeywords.Mlcf))
                .ToList();

            // With no matching cards there is nothing to move, and the random bounds below would
            // be meaningless.
            if (mlcfCards.Count == 0) return;

            // Example: a draw pile of 6 cards that all have Mlcf sends all 6 to the hand,
            // bypassing the limit of 3.
            bool allAreMlcf = drawPile.Cards.Count > 0 && mlcfCards.Count == drawPile.Cards.Count;
            List<CardModel> selectedCards = new();

            if (allAreMlcf)
            {
                selectedCards.AddRange(mlcfCards);
            }
            else
            {
                // Example: with 5 matching cards the bound is min(3, 5) = 3; with 2 it is 2.
                int upperBound = Math.Min(maxAddCount, mlcfCards.Count);
                int addCount = Owner.RunState.Rng.Shuffle.NextInt(1, upperBound + 1);

                for (int i = 0; i < addCount; i++)
                {
                    // Removing each pick from the pool stops the same card from being chosen
                    // twice.
                    CardModel? selected = Owner.RunState.Rng.Shuffle.NextItem(mlcfCards);
                    if (selected == null) continue;

                    mlcfCards.Remove(selected);
                    selectedCards.Add(selected);
                }
            }
            // The selected cards are added to the top of the hand together in one call.
            if (selectedCards.Count > 0)
            {
                await CardPileCmd.Add(selectedCards, PileType.Hand, CardPilePosition.Top);
            }
        }

        protected override void OnUpgrade()
        {
            // Retain is added by upgrading, so the upgraded card also keeps that keyword.
            AddKeyword(CardKeyword.Retain);
        }
    }
}

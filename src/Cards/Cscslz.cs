/*
 * A two-cost skill that draws cards and gives the owner one Cszzpower on every play. From its
 * second play in a turn it also exhausts random cards from the draw and discard piles, taking Cszz
 * cards first. OnPlay and ShouldRupture both count this turn's finished plays of this card type by
 * the same owner, so the gold glow marks a play that will not exhaust. RefreshCostFromCurrentRules
 * recomputes the cost from the AfterCardEnteredCombat and AfterCardPlayed hooks. The cost is zero
 * if Cscsyj flagged the card or the owner's last card this turn carried Cspy, and two otherwise.
 */
using Godot;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Combat.History.Entries;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    [RequireEpoch(typeof(EVREVELAct3Epoch))]
    public class Cscslz : ModCardTemplate
    {
        // 常量定义
        private const int energyCost = 2;
        private const CardType type = CardType.Skill;       // 类型
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        private const int DrawCount = 3;
        /// <summary>
        /// Play number in the turn from which the exhaust step fires: the first copy played in a
        /// turn only draws and grants power, and the second and later also exhaust.
        /// </summary>
        private const int ResolveTriggerPlayCount = 2;
        /// <summary>
        /// Exhaust count before upgrade; it seeds the EdbhVar, and OnUpgrade subtracts 2 from it to
        /// reach 4.
        /// </summary>
        private const int BaseRuptureAmount = 6;
        private const int UpgradedRuptureAmount = 4;
        private const int GrantedCszzpowerAmount = 1;

        /// <summary>
        /// OnPlay and OnUpgrade reach the second var through the key "EVREVEL-Edbh".
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new CardsVar(DrawCount),
            new EdbhVar(BaseRuptureAmount)
        };

        protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
        {
            HoverTipFactory.FromPower<Cszzpower>()
        };

        public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
        {
            MyKeywords.Cspy
        };

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/cscslz.png",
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

        public Cscslz() : base(
            canonicalEnergyCost: energyCost,
            type: type,
            rarity: rarity,
            targetType: targetType,
            shouldShowInCardLibrary: shouldShowInCardLibrary)
        {
        }

        /// <summary>
        /// Cscsyj sets this before adding a generated copy to the hand. While it is true, the
        /// refresh keeps the cost at 0 whatever was played last, and OnPlay clears it, so the grant
        /// covers one play.
        /// </summary>
        public bool GrantedFreeByCscsyj { get; set; } = false;

        private bool ShouldRupture
        {
            get
            {
                // Matches exactly this card type, so subclasses do not count. For example, one
                // earlier copy this turn gives count 1 and play index 2, so the next play
                // exhausts.
                var count = CombatManager.Instance.History.CardPlaysFinished.Count(e =>
                    e.CardPlay.Card.GetType() == GetType() &&
                    e.CardPlay.Card.Owner == Owner &&
                    e.HappenedThisTurn(CombatState));
                var currentPlayIndex = count + 1;
                return currentPlayIndex >= ResolveTriggerPlayCount;
            }
        }

        /// <summary>
        /// Glows only while the next play would be the first of its kind this turn, that is, while
        /// it would not exhaust.
        /// </summary>
        protected override bool ShouldGlowGoldInternal => !ShouldRupture;

        /// <summary>
        /// Exhausts up to totalCount random cards from the owner's draw and discard piles,
        /// excluding this card. All Cszz candidates are picked before any other card.
        /// </summary>
        private async Task ExhaustRandomResolveCardsFromDrawAndDiscard(PlayerChoiceContext choiceContext, int totalCount)
        {
            var rng = Owner.RunState.Rng.Shuffle;
            var drawCards = PileType.Draw.GetPile(Owner).Cards;
            var discardCards = PileType.Discard.GetPile(Owner).Cards;
            // Materialised as a list so exhausting cards does not alter the collection being
            // picked from; Distinct drops a card met twice.
            var allCandidates = drawCards.Concat(discardCards)
                .Where(c => c != this)
                .Distinct()
                .ToList();

            if (!allCandidates.Any())
            {
                return;
            }

            var cszzCandidates = allCandidates.Where(c => c is Cszz).ToList();
            var normalCandidates = allCandidates.Where(c => c is not Cszz).ToList();

            // Capped at the candidate count. With 6 requested, 2 Cszz and 10 other cards, both
            // Cszz go and then 4 others; with only 3 candidates in total, just 3 go.
            var remain = Math.Min(totalCount, allCandidates.Count);
            while (remain > 0 && cszzCandidates.Any())
            {
                var selected = rng.NextItem(cszzCandidates);
                if (selected == null)
                {
                    break;
                }

                // Removing each pick keeps it from being chosen twice; the remaining count carries
                // over into the second loop.
                cszzCandidates.Remove(selected);
                normalCandidates.Remove(selected);
                await CardCmd.Exhaust(choiceContext, selected);
                remain--;
            }

            while (remain > 0 && normalCandidates.Any())
            {
                var selected = rng.NextItem(normalCandidates);
                if (selected == null)
                {
                    break;
                }

                normalCandidates.Remove(selected);
                await CardCmd.Exhaust(choiceContext, selected);
                remain--;
            }
        }

        /// <summary>
        /// Recomputes the cost from scratch: first reset to 2 for this turn, then dropped to 0 if
        /// the owner's latest finished play this turn had Cspy. Playing Cscspy makes this card
        /// free, and a following card without Cspy puts it back to 2.
        /// </summary>
        private void RefreshCostFromCurrentRules()
        {
            if (GrantedFreeByCscsyj)
            {
                EnergyCost.SetThisTurnOrUntilPlayed(0);
                return;
            }

            EnergyCost.SetThisTurn(energyCost);
            var lastCardPlay = CombatManager.Instance.History.CardPlaysFinished
                .LastOrDefault(e => e.CardPlay.Card.Owner == Owner && e.HappenedThisTurn(CombatState));
            // Checks both the canonical and the current keyword lists; with no play this turn or a
            // null list, the result is false.
            var hasCanonicalCspy =
                lastCardPlay?.CardPlay.Card.CanonicalKeywords?.Contains(MyKeywords.Cspy) == true;
            var hasKeywordCspy =
                lastCardPlay?.CardPlay.Card.Keywords?.Contains(MyKeywords.Cspy) == true;
            if (hasCanonicalCspy || hasKeywordCspy)
            {
                EnergyCost.SetThisTurnOrUntilPlayed(0);
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // 重新计算费用
            GrantedFreeByCscsyj = false;
            // Counted before the draw and the power, so the exhaust decision is fixed at the start
            // of this play.
            var playedCountThisTurn = CombatManager.Instance.History.CardPlaysFinished.Count(e =>
                e.CardPlay.Card.GetType() == GetType() &&
                e.CardPlay.Card.Owner == Owner &&
                e.HappenedThisTurn(CombatState));
            var currentPlayIndex = playedCountThisTurn + 1;

            // 抽牌
            await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner, false);

            await PowerCmd.Apply<Cszzpower>(choiceContext, Owner.Creature, GrantedCszzpowerAmount, Owner.Creature, this);

            if (currentPlayIndex >= ResolveTriggerPlayCount)
            {

                // Read at play time, so an upgraded copy exhausts 4 instead of 6.
                var ruptureAmount = (int)DynamicVars["EVREVEL-Edbh"].BaseValue;
                await ExhaustRandomResolveCardsFromDrawAndDiscard(choiceContext, ruptureAmount);

            }


        }

        /// <summary>
        /// Reacts only to this card itself entering combat, so an added copy gets its cost,
        /// including the Cscsyj grant, right away.
        /// </summary>
        public override Task AfterCardEnteredCombat(CardModel card)
        {
            if (card != this)
            {
                return Task.CompletedTask;
            }

            RefreshCostFromCurrentRules();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ignores other players' cards and this card's own plays. Any other card the owner plays
        /// triggers a refresh, which is how the cost follows the latest play.
        /// </summary>
        public override Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
        {
            if (cardPlay.Card.Owner != Owner)
            {
                return Task.CompletedTask;
            }

            if (cardPlay.Card == this)
            {
                return Task.CompletedTask;
            }

            RefreshCostFromCurrentRules();
            return Task.CompletedTask;
        }

        protected override void OnUpgrade()
        {
            // Exhaust count goes from 6 to 4; the draw count and energy cost stay the same.
            DynamicVars["EVREVEL-Edbh"].UpgradeValueBy(-2);
        }

    }
}

/*
 * Plays as a card that applies Mlmd to every hittable enemy once for each Mlcf-keyworded card in
 * the owner's deck (not counting itself) and discard pile. Each application is the owner's Mlyq
 * amount, doubled when the owner has Mlmllbnl. The NumbnessAmount variable repeats the same count
 * and doubling to give a preview value, so the two places must be changed together. When the count
 * or the Mlyq amount is zero, play shows only the vignette and applies nothing.
 */
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Characters;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Orbs;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Platform;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Nodes.Screens.Capstones;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Content;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELBossEpoch))]
public class Mlyd : ModCardTemplate
{
    private const int energyCost = 3;
    private const int upgradedEnergyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    
    /// <summary>
    /// The first variable only carries a shared tooltip at value 0; NumbnessAmount is computed from
    /// live pile and power state each time it is read.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLLQZB-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLLQZB-EXTRA", "static_hover_tips"),
        ModCardVars.Computed(
            "NumbnessAmount", 
            0m,
            (card, target) =>
            {
                // Each missing link (no card, no owning creature, no player) yields 0 rather than
                // throwing, so the preview stays readable outside combat.
                if (card == null) return 0m;
                var owner = card.Owner?.Creature;
                if (owner == null) return 0m;

                var player = owner.Player;
                if (player == null) return 0m;

                var mlyqAmount = owner.GetPowerAmount<Mlyq>();
                
                var deckPile = PileType.Deck.GetPile(player);
                var deckCards = deckPile.Cards;
                var discardPile = PileType.Discard.GetPile(player);
                var discardCards = discardPile.Cards;

                int mlcfCount = 0;
                // Only the deck count excludes this card itself; a copy of the card sitting in the
                // discard pile is counted if it carries Mlcf.
                mlcfCount += deckCards.Count(c => c != card && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                mlcfCount += discardCards.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                
                // The preview is the total across repeated applications: Mlyq 3 with 2 Mlcf cards
                // gives 6, or 12 with Mlmllbnl.
                int baseNumbness = mlyqAmount * mlcfCount;
                if (owner.HasPower<Mlmllbnl>())
                {
                    baseNumbness *= 2;
                }
                
                return baseNumbness;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips
    {
        get
        {
            return
            [
                HoverTipFactory.FromPower<Mlmd>(),
                HoverTipFactory.FromPower<Mlmllbnl>()
            ];
        }
    }
    
    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/mlyd.png", null, GetFramePathByType());

    /// <summary>
    /// The frame is chosen from the constant card type, so this card always resolves to the skill
    /// frame.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ when type == CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => ""
    };

    private bool IsOtherMlcfCard(CardModel c) => c != this && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf);
    public Mlyd() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The vignette is shown before any checks, so it appears even when nothing is applied.
        var extraBurst = NSmokyVignetteVfx.Create(new Color("ff69b4"),  new Color("ff69b4"));
        if (extraBurst != null)
        {
            NRun.Instance?.GlobalUi.AddChildSafely(extraBurst);
        }
        
        var player = Owner;
        if (player != null)
        {
            var mlyqAmount = this.Owner.Creature.GetPowerAmount<Mlyq>();
            
            var deckPile = PileType.Deck.GetPile(player);
            var deckCards = deckPile.Cards;
            var discardPile = PileType.Discard.GetPile(player);
            var discardCards = discardPile.Cards;

            int mlcfCount = 0;
            mlcfCount += deckCards.Count(c => c != this && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            mlcfCount += discardCards.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));

            // Both the card count and the Mlyq amount must be positive; otherwise the animation
            // and all applications are skipped.
            if (mlcfCount > 0 && mlyqAmount > 0)
            {
                // Each application carries the Mlyq amount alone; the per-count product comes from
                // repeating the application in the loop below.
                int finalNumbnessPerTarget = mlyqAmount;
                
                bool hasMlmllbnl = this.Owner.Creature.HasPower<Mlmllbnl>();
                if (hasMlmllbnl)
                {
                    finalNumbnessPerTarget *= 2;
                }

                await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

                if (CombatState != null)
                {
                    // Example: Mlyq 3, two Mlcf cards, two enemies gives each enemy two separate
                    // applications of 3, or two of 6 with Mlmllbnl.
                    foreach (var target in CombatState.HittableEnemies)
                    {
                        for(int i = 0; i < mlcfCount; i++)
                        {
                            await PowerCmd.Apply<Mlmd>(choiceContext, target, finalNumbnessPerTarget, this.Owner.Creature, this);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Upgrading lowers the cost by one, from 3 to 2.
    /// </summary>
    protected override void OnUpgrade()
    {
        EnergyCost.UpgradeBy(-1);
    }
}

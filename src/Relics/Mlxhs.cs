/*
 * Grants a one-time boost at the owner's first turn in each combat. Entering a combat room arms a
 * saved counter to 1. The next turn-start hook for the owner spends it. That hook applies Mlyq to
 * the owner, then picks cards with the Yqtx keyword from the character's unlocked card pool. The
 * picked cards are made free for this combat and shuffled into the draw pile.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using Godot;
using STS2RitsuLib.Scaffolding.Content;
using Color = Godot.Color;
using Vector2 = Godot.Vector2;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlxhs : ModRelicTemplate
{
    /// <summary>
    /// Stacks of Mlyq applied to the owner each time the relic fires.
    /// </summary>
    private const int MlyqIncrease = 3;
    private const int CardsToGenerate = 3;
    public override RelicRarity Rarity => RelicRarity.Uncommon;


    /// <summary>
    /// Left empty; both amounts are plain constants above, not dynamic vars.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [];


    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlxhs.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlxhs.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlxhs.png"
    );

    /// <summary>
    /// Holds 1 from combat entry until the first owner turn start, and 0 after that. It is a saved
    /// property, so the armed or spent state is kept with the run.
    /// </summary>
    [SavedProperty]
    private int EVREVEL_triggerCounter = 0;

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        if (room is CombatRoom)
        {
            // Assigned rather than incremented, so the counter never goes above 1, however many
            // rooms are entered.
            EVREVEL_triggerCounter = 1;
        }

        await Task.CompletedTask;
    }

    public override async Task AfterPlayerTurnStart(PlayerChoiceContext choiceContext, Player player)
    {
        // The hook runs for every player's turn start; only the owner's turn counts.
        if (player != Owner)
            return;


        // Already spent this combat, or the last room entered was not a combat room.
        if (EVREVEL_triggerCounter < 1)
            return;

        // Spent before any awaited command, so the relic cannot fire twice in one combat.
        EVREVEL_triggerCounter--;

        Flash();

        await PowerCmd.Apply<Mlyq>(
            choiceContext,
            Owner.Creature,
            MlyqIncrease,
            Owner.Creature,
            null!
        );

        // Cards with a null keyword list are skipped. Only cards carrying Yqtx remain.
        var availableCards = Owner.Character.CardPool.GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint)
            .Where(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Yqtx))
            .ToList();

        // Picks three cards using the run's combat card generation RNG stream.
        var generatedCards = CardFactory.GetForCombat(
            Owner,
            availableCards,
            CardsToGenerate,
            Owner.RunState.Rng.CombatCardGeneration
        );

        foreach (var card in generatedCards)
        {
            // The zero cost lasts only for the rest of this combat.
            card.SetToFreeThisCombat();
            // Cards go into the draw pile, not the hand. Each add result feeds the pile-add
            // preview.
            var addResult = await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, Owner);
            CardCmd.PreviewCardPileAdd(addResult);
        }
    }
}

/*
 * This relic counts cards played by the owner that carry keyword Mltx, and on every fifth one it
 * applies 7 Mlml to the owner. The count is a saved property that is never reset here, so the
 * position in the cycle is the count modulo 5. BeforeCardPlayed calls NotifyCardPlayed, which
 * increments the count, starts the activation without awaiting it, and refreshes the counter.
 * IsActivating controls the counter and status while the activation task runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Audio;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Audio.Debug;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlmfs : ModRelicTemplate
{
    private const int CardsThreshold = 5;
    private const int ManaGain = 7;

    private bool _isActivating = false;

    [SavedProperty]
    public int EVREVEL_CardsPlayed { get; set; }

    public override RelicRarity Rarity => RelicRarity.Uncommon;
    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlmfs.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlmfs.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlmfs.png");

    public override bool ShowCounter => true;
    /// <summary>
    /// While activating, the counter shows 5. Otherwise it shows progress through the cycle: for
    /// example, 7 cards played shows 2.
    /// </summary>
    public override int DisplayAmount => IsActivating ? CardsThreshold : (EVREVEL_CardsPlayed % CardsThreshold);

    private bool IsActivating
    {
        get => _isActivating;
        // Every change to the flag goes through AssertMutable and refreshes the counter and
        // status.
        set
        {
            AssertMutable();
            _isActivating = value;
            UpdateDisplay();
        }
    }
    
    private void UpdateDisplay()
    {
        // The status is Active while activating, or when the next qualifying card will trigger,
        // that is at counts 4, 9 and 14.
        Status = (IsActivating || EVREVEL_CardsPlayed % CardsThreshold == CardsThreshold - 1) 
            ? RelicStatus.Active
            : RelicStatus.Normal;
            
        InvokeDisplayAmountChanged();
    }
    
    public void NotifyCardPlayed(PlayerChoiceContext choiceContext)
    {
        EVREVEL_CardsPlayed++;
            
        // Counts 5, 10 and so on trigger. The task is run through RunSafely without being awaited,
        // so the card play goes on while the mana is applied.
        if (EVREVEL_CardsPlayed % CardsThreshold == 0)
        {
            TaskHelper.RunSafely(DoActivateVisualsAndGainMana(choiceContext));
        }
        
        // The async method sets IsActivating before its first await, so by the time this line runs
        // on a triggering card the counter already shows 5.
        UpdateDisplay();
    }

    public override Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner) return Task.CompletedTask;

        if (cardPlay.Card.CanonicalKeywords?.Contains(MyKeywords.Mltx) == true)
        {
            // BeforeCardPlayed receives no choice context, so a new one is created for the mana
            // application.
            var choiceContext = new ThrowingPlayerChoiceContext();

            NotifyCardPlayed(choiceContext);
        }
        
        return Task.CompletedTask;
    }

    private async Task DoActivateVisualsAndGainMana(PlayerChoiceContext choiceContext)
    {
        IsActivating = true;

        Flash();
        
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, ManaGain, Owner.Creature, null);
        
        // IsActivating stays true during this wait, which keeps the counter at 5 and the status
        // Active for one second before it resets.
        await Cmd.Wait(1f);
        
        IsActivating = false;
    }
}

/*
 * Starter relic that carries the owner's Mlnl1 amount from one combat to the next, and shows it as
 * the relic counter. On combat entry it applies the stored amount, tops up to 1 if the owner has
 * none, and grants 1 Mlyq. At combat end it overwrites the store with the amount left. Owner cards
 * with the Cspy keyword have a 30% chance to be exhausted after play, rolled on the run's shuffle
 * RNG. Mlewhh stacks drive extra turns. Two or more grant one, each extra turn spends a stack, and
 * a single stack is cleared at the end of the owner's side turn.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Runs;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using Color = Godot.Color;
using Vector2 = Godot.Vector2;
using MegaCrit.Sts2.Core.Entities.Powers;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;


namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlyw : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Starter;

    public override bool ShowCounter => true;

    /// <summary>
    /// The counter always mirrors the stored amount, not the live power on the creature.
    /// </summary>
    public override int DisplayAmount => EVREVEL_StoredMlnl1;

    /// <summary>
    /// Saved with the run. It defaults to 2, so the first combat starts with 2 Mlnl1.
    /// </summary>
    [SavedProperty]
    public int EVREVEL_StoredMlnl1 { get; set; } = 2;

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new PowerVar<Mlnl1>(1), 
        new PowerVar<Mlyq>(1),  
    };

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlyw.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlyw.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlyw.png"
    );

    /// <summary>
    /// Lets other code change the stored amount. It raises the display event only on a real change,
    /// and it does not touch the power itself.
    /// </summary>
    public void UpdateMlnl1Counter(int newAmount)
    {
        if (EVREVEL_StoredMlnl1 != newAmount)
        {
            EVREVEL_StoredMlnl1 = newAmount;
            InvokeDisplayAmountChanged();
        }
    }

    public override async Task AfterCombatEnd(CombatRoom _)
    {
        int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
        // Stored even when 0. For example, ending a combat with 5 Mlnl1 makes the next combat
        // start with 5.
        EVREVEL_StoredMlnl1 = currentMlnl1;

        InvokeDisplayAmountChanged();
    }

    public override async Task AfterRoomEntered(AbstractRoom room)
    {
        if (room is CombatRoom)
        {
            // This hook has no choice context parameter, so one is created for the power commands
            // below.
            var choiceContext = new ThrowingPlayerChoiceContext();

            // A stored 0 is skipped here. The check below then gives 1 instead.
            if (EVREVEL_StoredMlnl1 > 0)
            {
                await PowerCmd.Apply<Mlnl1>(choiceContext, Owner.Creature, EVREVEL_StoredMlnl1, Owner.Creature, null!);
            }

            // The amount is read after the stored amount was applied. Stored 3 leaves 3, while
            // stored 0 with no existing power becomes 1.
            int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();

            if (currentMlnl1 == 0)
            {
                await PowerCmd.Apply<Mlnl1>(choiceContext, Owner.Creature, 1, Owner.Creature, null!);
            }
            
            // Granted once on every combat entry, whatever the Mlnl1 amount.
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, 1, Owner.Creature, null!);
        }
    }

    public override async Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner == Owner && cardPlay.Card.CanonicalKeywords != null && cardPlay.Card.CanonicalKeywords.Contains(MyKeywords.Cspy))
            {
                // The shuffle stream makes the roll follow the run's seeded RNG. NextDouble gives
                // a value in [0,1), so a roll below 0.30 is a 30% chance.
                var shuffleRng = Owner.RunState.Rng.Shuffle;
                var roll = shuffleRng.NextDouble();
                bool shouldTrigger = roll < 0.30;
                
                if (shouldTrigger)
                {
                    // The purple vignette is visual only. It is added only when it is created and
                    // a run UI instance exists.
                    var smokeColor = new Godot.Color("aa44ff");
                    var effectEmitter = NSmokyVignetteVfx.Create(smokeColor, smokeColor);
                    if (effectEmitter != null)
                        NRun.Instance?.GlobalUi.AddChildSafely(effectEmitter);
                    
                    // The card that was just played is the one exhausted.
                    await CardCmd.Exhaust(context, cardPlay.Card);
                }
            }
        }

    public override bool ShouldTakeExtraTurn(Player player)
    {
        // Two or more Mlewhh stacks grant an extra turn; AfterTakingExtraTurn spends one stack.
        if (player == Owner && player.Creature != null)
        {
            int currentStacks = player.Creature.GetPowerAmount<EVREVEL.Scripts.Powers.Mlewhh>();
            if (currentStacks >= 2)
            {
                return true;
            }
        }
        return false;
    }

    public override async Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        // Only the owner's side ending matters; enemy side ends are ignored.
        if (side != Owner.Creature.Side)
            return;

        int currentStacks = Owner.Creature.GetPowerAmount<Mlewhh>();
        
        // Only a lone stack is removed at side end. Two or more are left for the extra turn to
        // consume.
        if (currentStacks == 1)
        {
            // A negative apply removes one stack, taking 1 to 0.
            await PowerCmd.Apply<Mlewhh>(choiceContext, Owner.Creature, -1, Owner.Creature, null!);
        }
    }

    public override async Task AfterTakingExtraTurn(Player player)
    {
        if (player != Owner)
            return;

        var choiceContext = new ThrowingPlayerChoiceContext();
        // Each extra turn spends one stack. For example, 3 stacks become 2, which still passes the
        // threshold. At 1, ShouldTakeExtraTurn fails and BeforeSideTurnEnd removes the last stack.
        await PowerCmd.Apply<Mlewhh>(choiceContext, Owner.Creature, -1, Owner.Creature, null!);
    }
}

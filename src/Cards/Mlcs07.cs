/*
 * A curse card with the Unplayable, Exhaust and Mlcf keywords that punishes its owner at the end
 * of each turn while it is in hand. It can be played only when the owner has at least
 * GetActualManaReduce() stacks of Mlml, and playing it spends that many stacks. At turn end, an
 * owner without an Mlrhj relic gets one Frail, one Weak and 10 unpowered self-damage. In every
 * case the owner then gains 8 Mlyq, and one Mljy card goes into the Deck pile. When this card is
 * exhausted, it removes up to 2 Mlnl1. Sound helpers attach a Godot player to the combat room that
 * frees itself when done.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Random;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcs07 : ModCardTemplate
{
    /// <summary>
    /// These five values are passed to the base constructor unchanged.
    /// </summary>
    private const int energyCost = 1;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;
    
    /// <summary>
    /// This single constant is both the base Mlml cost and the fixed self-damage dealt at turn end.
    /// </summary>
    private const int BaseManaReduce = 10;
    /// <summary>
    /// This is the largest number of Mlnl1 stacks removed when the card exhausts.
    /// </summary>
    private const int Mlnl1Reduce = 2;
    private const int CurseIncrease = 8;
    
    public override int MaxUpgradeLevel => 0;
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Unplayable,
        CardKeyword.Exhaust,
        MyKeywords.Mlcf
    ];
    
    public override bool HasTurnEndInHandEffect => true;
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<FrailPower>(),
        HoverTipFactory.FromPower<WeakPower>()
    ];
    
    /// <summary>
    /// The reward var is fixed at 0 and carries only the shared tooltip. The other two vars show
    /// the base constants, not the Mlxhtz-adjusted cost.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLCS07-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLCS07-EXTRA", "static_hover_tips"),
        new MlxhVar(BaseManaReduce),
        new YqxhVar(CurseIncrease)
    ];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        CardImagePath: "res://EVREVEL/ui/cards/mlcs07.png",
        FramePath: "res://EVREVEL/ui/kakuang/cscfk.png",
        PortraitPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",
        AtlasFramePath: "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    public Mlcs07() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    private static readonly string[] RandomSounds = new[]
    {
        "res://EVREVEL/sounds/gc01.wav",
        "res://EVREVEL/sounds/gc02.wav",
        "res://EVREVEL/sounds/gc03.wav",
        "res://EVREVEL/sounds/gc04.wav",
        "res://EVREVEL/sounds/gc05.wav"
    };

    /// <summary>
    /// The stream type is picked from the file extension, so any path not ending in .mp3 or .wav
    /// plays nothing.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream? audioResource = null;
        
        if (soundPath.EndsWith(".mp3"))
        {
            audioResource = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            audioResource = GD.Load<AudioStreamWav>(soundPath);
        }
        
        if (audioResource != null)
        {
            var player = new AudioStreamPlayer
            {
                Stream = audioResource
            };
            // A separate player is created for each call so that sounds can overlap. Each player
            // frees itself when its sound ends.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private void PlayRandomSound()
    {
        // Each call picks one of the five paths, indexes 0 to 4.
        var random = new System.Random();
        var index = random.Next(RandomSounds.Length);
        PlaySound(RandomSounds[index]);
    }

    private bool HasMlrhjRelic()
    {
        return Owner.Relics.Any(r => r is Mlrhj);
    }

    /// <summary>
    /// The cost is 10, lowered by the Mlxhtz amount and floored at 0. For example, Mlxhtz 3 gives
    /// 7, Mlxhtz 12 gives max(0, -2) = 0, and no Mlxhtz leaves 10.
    /// </summary>
    private int GetActualManaReduce()
    {
        int actualReduce = BaseManaReduce;
        int mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
        
        if (mlxhtzAmount > 0)
        {
            actualReduce = Math.Max(0, actualReduce - mlxhtzAmount);
        }
        
        return actualReduce;
    }

    protected override bool IsPlayable
    {
        get
        {
            // The base rules are checked first. The Mlml requirement can only narrow the result
            // further.
            if (!base.IsPlayable)
                return false;
            
            int mlmlCount = Owner.Creature.GetPowerAmount<Mlml>();
            // When Mlxhtz brings the cost to 0, this check passes for any Mlml amount.
            return mlmlCount >= GetActualManaReduce();
        }
    }

    public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal)
    {
        // This hook runs for every exhausted card, so the equality check limits the effect to this
        // card.
        if (card == this)
        {
            int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
            // The removal is clamped to what the owner has: 5 stacks lose 2, 1 stack loses 1, and
            // 0 stacks skip the apply.
            int mlnl1Reduce = Math.Min(Mlnl1Reduce, currentMlnl1);
            
            if (mlnl1Reduce > 0)
            {
                // Applying a negative amount is how stacks are removed here.
                await PowerCmd.Apply<Mlnl1>(
                    choiceContext,
                    Owner.Creature,
                    -mlnl1Reduce,
                    Owner.Creature,
                    this
                );
            }
        }
    }

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay
    )
    {
        PlaySound("res://EVREVEL/sounds/castyx.mp3");
        
        // The cost is recomputed at play time, so it reflects the current Mlxhtz.
        int actualReduce = GetActualManaReduce();
        
        if (actualReduce > 0)
        {
            int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            // The Min keeps Mlml from dropping below zero if the amount changed after the
            // IsPlayable check.
            int manaReduce = Math.Min(actualReduce, currentMana);
            
            if (manaReduce > 0)
            {
                await PowerCmd.Apply<Mlml>(
                    choiceContext,
                    Owner.Creature,
                    -manaReduce,
                    Owner.Creature,
                    this
                );
            }
        }
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // These three sounds start together and are not awaited.
        PlaySound("res://EVREVEL/sounds/cs0708.wav");
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");
        PlayRandomSound();
        
        // Owning Mlrhj skips only Frail, Weak and the damage. The Mlyq gain and the Mljy card
        // still happen.
        if (!HasMlrhjRelic())
        {
            await PowerCmd.Apply<FrailPower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
            
            await PowerCmd.Apply<WeakPower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
            
            // The damage is always BaseManaReduce (10), even when Mlxhtz has lowered the play
            // cost.
            await CreatureCmd.Damage(
                choiceContext,
                Owner.Creature,
                BaseManaReduce,
                ValueProp.Unpowered,
                this
            );
        }
        
        await PowerCmd.Apply<Mlyq>(
            choiceContext,
            Owner.Creature,
            CurseIncrease,
            Owner.Creature,
            this
        );
        
        // Without a combat state, Mlyq has already been applied, but the card creation and the
        // final sound are skipped.
        if (CombatState == null) return;

        var card = CombatState.CreateCard<Mljy>(Owner);
        await CardPileCmd.Add(card, PileType.Deck,
            CardPilePosition.Random);
        
        PlaySound("res://EVREVEL/sounds/psjs.wav");
    }

    protected override void OnUpgrade()
    {
    }
}

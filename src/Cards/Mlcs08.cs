/*
 * A harsher sibling of Mlcs07: a 3-energy curse that can be played only with at least
 * GetRequiredMana() Mlml, and playing it strips every Mlml stack. While it sits in its owner's
 * hand, ShouldPlay refuses the owner's manual plays of other cards, except for a few listed types.
 * At turn end, an owner without Mlrhj gets one Weak, one Frail, one Vulnerable and 15 unpowered
 * self-damage. In every case the owner then gains 10 Mlyq, and up to three Mljy cards go into the
 * Deck pile. Exhausting it removes the whole Mlnl1 stack.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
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

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcs08 : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;
    
    /// <summary>
    /// This constant is both the base Mlml requirement and the fixed turn-end self-damage.
    /// </summary>
    private const int RequiredMana = 15;
    private const int MljyGenerateCount = 3;
    private const int CurseIncrease = 10;
    
    public override int MaxUpgradeLevel => 0;
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Unplayable,
        CardKeyword.Exhaust,
        MyKeywords.Mlcf
    ];
    
    /// <summary>
    /// The card always glows red, whatever the state.
    /// </summary>
    protected override bool ShouldGlowRedInternal => true;
    public override bool HasTurnEndInHandEffect => true;
    
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<WeakPower>(),
        HoverTipFactory.FromPower<FrailPower>(),
        HoverTipFactory.FromPower<VulnerablePower>()
    ];
    
    /// <summary>
    /// The var is fixed at 0 and exists only to carry the shared tooltip.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLCS08-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLCS08-EXTRA", "static_hover_tips")
    ];
    
    private static readonly string[] RandomSounds = new[]
    {
        "res://EVREVEL/sounds/gc01.wav",
        "res://EVREVEL/sounds/gc02.wav",
        "res://EVREVEL/sounds/gc03.wav",
        "res://EVREVEL/sounds/gc04.wav",
        "res://EVREVEL/sounds/gc05.wav"
    };

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        CardImagePath: "res://EVREVEL/ui/cards/mlcs08.png",
        FramePath: "res://EVREVEL/ui/kakuang/cscfk.png",
        PortraitPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",
        AtlasFramePath: "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    public Mlcs08() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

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
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    private void PlayRandomSound()
    {
        var random = new System.Random();
        var index = random.Next(RandomSounds.Length);
        PlaySound(RandomSounds[index]);
    }

    private bool HasMlrhjRelic()
    {
        return Owner.Relics.Any(r => r is Mlrhj);
    }

    /// <summary>
    /// The requirement is 15 minus the Mlxhtz amount, floored at 0. For example, Mlxhtz 4 gives 11,
    /// and Mlxhtz 20 gives 0.
    /// </summary>
    private int GetRequiredMana()
    {
        int actualRequired = RequiredMana;
        int mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
        
        if (mlxhtzAmount > 0)
        {
            actualRequired = Math.Max(0, actualRequired - mlxhtzAmount);
        }
        
        return actualRequired;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable)
                return false;
            
            int mlmlCount = Owner.Creature.GetPowerAmount<Mlml>();
            // This is only the threshold to play. OnPlay removes all Mlml, not just the required
            // amount.
            return mlmlCount >= GetRequiredMana();
        }
    }

    /// <summary>
    /// When the play is queued, the owner's "hurt" animation is triggered, using the character's
    /// cast delay.
    /// </summary>
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
    }

    /// <summary>
    /// This returns false only when every check below falls through. That is a manual play, by this
    /// card's owner, of a card not on the exempt list, made while this card is in hand.
    /// </summary>
    public override bool ShouldPlay(CardModel card,
        AutoPlayType autoPlayType)
    {
        if (card.Owner != Owner)
            return true;

        // Pile is this card's own pile, not the pile of the card being checked.
        var cardPile = Pile;
        if (cardPile == null || cardPile.Type != PileType.Hand)
            return true;

        // Any Mlcs08 passes, including this card and other copies.
        if (card is Mlcs08)
            return true;

        if (card is Enthralled)
            return true;

        if (card is Mlcsyq1)
            return true;

        if (card is Mljk)
            return true;

        if (card is Mlyd)
            return true;

        // Any automatic play passes. Only AutoPlayType.None, a manual play, can be blocked.
        if (autoPlayType != AutoPlayType.None)
            return true;
        
        return false;
    }

    public override async Task AfterCardExhausted(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal)
    {
        if (card == this)
        {
            int currentMlnl1 = Owner.Creature.GetPowerAmount<Mlnl1>();
            // Unlike Mlcs07, which caps the removal at 2, this clears the whole Mlnl1 stack.
            if (currentMlnl1 > 0)
            {
                await PowerCmd.Apply<Mlnl1>(
                    choiceContext,
                    Owner.Creature,
                    -currentMlnl1,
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
        
        // The whole stack is spent, whatever the requirement. With Mlml 23 and a requirement of
        // 15, all 23 are removed.
        int currentMlml = Owner.Creature.GetPowerAmount<Mlml>();
        
        if (currentMlml > 0)
        {
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                -currentMlml,
                Owner.Creature,
                this
            );
        }
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        PlaySound("res://EVREVEL/sounds/cs0708.wav");
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");
        PlayRandomSound();
        
        // Mlrhj skips the three debuffs and the damage, but not the Mlyq gain or the Mljy cards.
        if (!HasMlrhjRelic())
        {
            await PowerCmd.Apply<WeakPower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
            
            await PowerCmd.Apply<FrailPower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
            
            await PowerCmd.Apply<VulnerablePower>(
                choiceContext,
                Owner.Creature,
                1m,
                Owner.Creature,
                this
            );
            
            // The damage is always RequiredMana (15), even when Mlxhtz has lowered the play
            // threshold.
            await CreatureCmd.Damage(
                choiceContext,
                Owner.Creature,
                RequiredMana,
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
        
        for (int i = 0; i < MljyGenerateCount; i++)
        {
            // This is checked on each pass. Returning early skips any remaining Mljy cards and the
            // final sound.
            if (CombatState == null) return;

            var card = CombatState.CreateCard<Mljy>(Owner);
            await CardPileCmd.Add(card, PileType.Deck,
                CardPilePosition.Random);
        }
        
        PlaySound("res://EVREVEL/sounds/psjs.wav");
    }

    /// <summary>
    /// MaxUpgradeLevel is 0, so there is nothing to change on upgrade.
    /// </summary>
    protected override void OnUpgrade()
    {
    }
}

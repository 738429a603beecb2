/*
 * Defines a rare self-targeted skill card that spends stacks of the Mlml power as a mana resource.
 * When played, it raises the base Damage of every other combat card of its owner that has the Mlfl
 * keyword. The mana price starts at 2 and drops by the owner's Mlxhtz amount. That formula is
 * written twice, once in the ManaCost var resolver for display and once in GetActualManaCost for
 * the playability check and the deduction, so the two must stay identical. The card also cannot be
 * played while any card in hand has the Mlcf keyword.
 */
using System.Linq;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlfm : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseManaCost = 2;

    /// <summary>
    /// Damage is not dealt to anyone; its base value is the amount added to each Mlfl card on play,
    /// 5 before upgrade and 8 after.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
       new DamageVar(5, ValueProp.Unpowered),
       ModCardVars.Computed(
        name: "ManaCost",
        baseValue: BaseManaCost,
        resolver: (card, _) =>
        {
            // Without a card or an owning creature, the resolver shows the unreduced cost of 2.
            if (card == null) return BaseManaCost;

            int baseCost = BaseManaCost;
            
            var owner = card.Owner?.Creature;
            if (owner == null) return baseCost;
            
            int mlxhtzAmount = owner.GetPowerAmount<Mlxhtz>();
            // Example: Mlxhtz 1 gives 2 - 1 = 1, and Mlxhtz 3 gives max(0, -1) = 0, so the cost
            // never goes negative.
            return mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
        }
    )
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx, MyKeywords.Mljx];

    /// <summary>
    /// Uses the same formula as the ManaCost resolver but has no null checks, so it assumes the
    /// card has an owner with a creature.
    /// </summary>
    private int GetActualManaCost()
    {
        int mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
        return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
    }
    
    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;


            // Any card with the Mlcf keyword in the owner's hand blocks this card, whatever the
            // mana.
            var pile = PileType.Hand.GetPile(Owner);
            int mlcfCount = pile.Cards.Count(card => card.CanonicalKeywords != null && 
                                                   card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            
            if (mlcfCount > 0) return false;


            int playerMlml = Owner.Creature.GetPowerAmount<Mlml>();
            // Mlml stacks are the mana pool; with a cost of 2 and only 1 Mlml, the card is
            // unplayable.
            return playerMlml >= GetActualManaCost();
        }
    }
    
    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlfm.png",
        FramePath: GetFramePathByType()
    );
    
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
    
    /// <summary>
    /// The energy cost passed to the base class is BaseManaCost, which is 2; OnUpgrade lowers it by
    /// one.
    /// </summary>
    public Mlfm()
        : base(BaseManaCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }
    
    private void PlayCastSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>($"res://EVREVEL/sounds/castyx.mp3");
        if (audioStream == null) return;
            
        var player = new AudioStreamPlayer();
        player.Stream = audioStream;
        // The player frees itself once playback ends, so each cast creates and disposes of its own
        // node.
        player.Finished += () => player.QueueFree();

        var combatRoom = NCombatRoom.Instance;
        // Without an active combat room, the player is not added to the scene tree before Play is
        // called.
        if (combatRoom != null) combatRoom.AddChildSafely(player);
            
        player.Play();
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Cost and mana are checked again because Mlml may have changed since the playability
        // check; if mana is short, the card resolves with no effect.
        int actualCost = GetActualManaCost();
        

        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        if (currentMana < actualCost) return;
        

        // Mana is spent by applying a negative Mlml amount to the owner; with a cost of 2 and 5
        // Mlml, 3 remain.
        await PowerCmd.Apply<Mlml>(
            choiceContext, 
            Owner.Creature, 
            -actualCost,
            Owner.Creature,
            this);
        
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        
        PlayCastSound();
        // This exit comes after the mana is spent, so a missing combat state still costs Mlml but
        // buffs nothing.
        if (Owner.PlayerCombatState == null) return;
        
        // The card itself is excluded, and ToList takes a snapshot of the matches before their
        // vars are changed.
        var mlflCards = Owner.PlayerCombatState.AllCards
            .Where(card => card != this && 
                          card.CanonicalKeywords != null && 
                          card.CanonicalKeywords.Contains(MyKeywords.Mlfl))
            .ToList();
        
        // BaseValue is used, so the buff equals the printed 5 or 8 rather than any modified damage
        // value.
        int increaseAmount = (int)(DynamicVars.Damage.BaseValue);
        
        foreach (var card in mlflCards)
        {
            // Mlfl cards without a Damage var are skipped; for the others, the increase is written
            // into each card's own base value, so repeated plays stack.
            if (card.DynamicVars.TryGetValue("Damage", out var damageVar))
            {
                damageVar.BaseValue += increaseAmount;
            }
        }
    }
    protected override void OnUpgrade()
    {
        // Damage goes from 5 to 8, which raises the buff given to Mlfl cards, and energy cost goes
        // from 2 to 1; the mana cost is unchanged.
        DynamicVars.Damage.UpgradeValueBy(3);            
        EnergyCost.UpgradeBy(-1);              
    }
}

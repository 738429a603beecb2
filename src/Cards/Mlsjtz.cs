/*
 * Defines an Ancient three-energy Exhaust power card, unlocked by EVREVELEliteEpoch, that costs 10
 * Mlml mana (reduced by the owner's Mlxhtz amount) and grants the owner Mlewhh. IsPlayable refuses
 * the play while any hand card carries the Mlcf keyword or while mana is short. OnPlay plays a
 * sound, re-checks the mana and deducts it as a negative Mlml application, then applies Mlewhh for
 * the amount held in the EVREVEL-Bsjs variable. Upgrading drops the energy cost to 2 and lifts
 * that amount from 2 to 3.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Timeline;
using MegaCrit.Sts2.Core.Timeline.Epochs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.DynamicVars;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Helpers;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELEliteEpoch))]
public class Mlsjtz : ModCardTemplate
{
    private const int energyCost = 3;

    private const CardType type = CardType.Power;

    private const CardRarity rarity = CardRarity.Ancient;

    private const TargetType targetType = TargetType.Self;

    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Mana price before reduction. With 4 Mlxhtz the price becomes 6, and 10 or more makes it
    /// free.
    /// </summary>
    private const int BaseManaCost = 10;
    private const int BaseIncrease = 2;
    private const int UpgradedIncrease = 3;

    /// <summary>
    /// The ManaCost variable repeats GetActualManaCost's math with null guards for the card text.
    /// BsjsVar starts at 2, and OnUpgrade raises it.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, _) =>
            {
                if (card == null) return BaseManaCost;
                var manaCost = BaseManaCost;
                var owner = card.Owner;
                var creature = owner?.Creature;
                if (creature == null) return manaCost;
                var reduceAmount = creature.GetPowerAmount<Mlxhtz>();
                return reduceAmount > 0 ? Math.Max(0, manaCost - reduceAmount) : manaCost;
            }),
        new BsjsVar(BaseIncrease)
        
    };


    /// <summary>
    /// Exhaust removes the card after one use.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { CardKeyword.Exhaust, MyKeywords.Mltx, MyKeywords.Mljx };
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
        HoverTipFactory.FromPower<Mlewhh>()
    };

    private int GetActualManaCost()
    {
        var creature = Owner.Creature;
        var reduceAmount = creature.GetPowerAmount<Mlxhtz>();
        return reduceAmount > 0 ? Math.Max(0, BaseManaCost - reduceAmount) : BaseManaCost;
    }


    private int GetIncreaseAmount()
    {
        // This reads the EVREVEL-Bsjs variable, so the upgrade bump from 2 to 3 reaches the applied
        // amount.
        return (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
    }
    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;
            // Counts hand cards by their canonical keywords; a single Mlcf card is enough to lock
            // this card.
            var handPile = PileType.Hand.GetPile(Owner);
            var mlcfCount = handPile.Cards.Count(card => 
                card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)
            );
            if (mlcfCount > 0) return false;
            // Only after the keyword check passes is the mana compared, e.g. 9 Mlml against the
            // unreduced price of 10 fails.
            var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
            var actualCost = GetActualManaCost();
            return currentMana >= actualCost;
        }
    }

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlsjtz.png",
        null,
        GetFramePathByType(),
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        null
    );
    private string GetFramePathByType()
    {
        var type = CardType.Power; 
        return type switch
        {
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/power.png"
        };
    }
    public Mlsjtz()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Runs when the play is queued; OnPlay itself starts no animation.
    /// </summary>
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
    }
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {

        // The sound starts before the mana check, so it plays even when the play then stops for
        // lack of mana.
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlsjtz.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            // 可选：自动释放已播完的播放器（防止内存泄漏，推荐加）
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }



        var actualCost = GetActualManaCost();
        var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        // Mana is re-checked at resolution. If it has fallen short, neither the payment nor Mlewhh
        // is applied.
        if (currentMana < actualCost) return;
        await PowerCmd.Apply<Mlml>(
            choiceContext, 
            Owner.Creature, 
            -actualCost,     
            Owner.Creature, 
            this, 
            false
        );
        // Read after payment, so Mlewhh is only granted once the mana has been spent, e.g. 3 when
        // upgraded.
        var increaseAmount = GetIncreaseAmount();
        await PowerCmd.Apply<Mlewhh>(
            choiceContext,
            Owner.Creature,
            increaseAmount,  
            Owner.Creature,
            this, 
            false
        );
    }

    protected override void OnUpgrade() 
    {
        // The upgrade lowers energy by one and raises the Mlewhh amount by one.
        EnergyCost.UpgradeBy(-1);
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(1m);
    }


}

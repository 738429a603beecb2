/*
 * Defines a three-cost ancient power card that puts Mlwxjynl on its own player. OnPlay waits for
 * the owner's cast animation, plays a sound, then applies _applyAmount stacks of Mlwxjynl to the
 * owner with the card as source. OnUpgrade lowers the cost by one and raises _applyAmount from 2
 * to 3. It writes the new value into the dynamic var, so the shown number and the applied amount
 * stay equal.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 止观结监 - Penumbral Shackles.
/// Power: Apply 2 Penumbral Shackles to self.
/// Upgrade: -1 energy cost, apply 3.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxgjs : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Built from _applyAmount, whose initializer C# runs before any constructor code, so the var
    /// starts at 2.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [new PowerVar<Mlwxjynl>(_applyAmount)];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl, MyKeywords.Mljx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
        HoverTipFactory.FromPower<Mlwxjynl>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlxgjs.png",
        FramePath: GetFramePathByType());

    private string GetFramePathByType()
    {
        var type = CardType.Power;
        return type switch
        {
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/power.png"
        };
    }

    /// <summary>
    /// Stacks applied on play are 2 normally and 3 after OnUpgrade; OnPlay reads this field
    /// directly.
    /// </summary>
    private int _applyAmount = 2;

    public Mlxgjs() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Play the cast sound for this card
    /// </summary>
    private void PlayCastSound()
    {
        // A missing sound resource just skips the sound; the power is still applied afterwards.
        var soundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mljw.mp3");
        if (soundStream == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = soundStream;
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Play cast animation and sound
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        // The sound starts only after the animation command, which uses the character's cast
        // delay, has finished awaiting.
        PlayCastSound();

        // Apply Penumbral Shackles to self
        await PowerCmd.Apply<Mlwxjynl>(
            choiceContext,
            Owner.Creature,
            _applyAmount,
            Owner.Creature,
            this);
    }

    protected override void OnUpgrade()
    {
        // Lowers the energy cost from 3 to 2.
        EnergyCost.UpgradeBy(-1);
        _applyAmount = 3;
        // Both the field and the var must change, because the field drives the amount applied
        // while the var drives the amount shown on the card.
        DynamicVars["Mlwxjynl"].BaseValue = _applyAmount;
    }
}

/*
 * Defines a 3-cost Ancient power card that, when played, runs the owner's cast animation, plays a
 * one-shot sound and then applies Csyhntpower to the owner. The dynamic vars hold a zero-valued
 * tooltip var and the Csyhntpower amount. The hover tips show both Csyhntpower and Mlmd. Upgrading
 * lowers the cost to 2 and makes the card Innate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Models;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Csyhnt : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int applyAmount = 1;

    /// <summary>
    /// The first var holds 0 and only attaches the shared static hover tip; the PowerVar carries
    /// applyAmount (1) for Csyhntpower.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-CSYHNT-MANA-REWARD", 0M)
            .WithSharedTooltip("EVREVEL-CSYHNT-EXTRA", "static_hover_tips"),
        new PowerVar<Csyhntpower>(applyAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx,
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Csyhntpower>(),
        HoverTipFactory.FromPower<Mlmd>()
    ];

    public override CardAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/cards/csyhnt.png", null, GetFramePathByType());

    /// <summary>
    /// type is the constant Power, so this resolves to the power frame; the other arms only matter
    /// if that constant changes.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/skill.png"
    };

    public Csyhnt() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
    }

    /// <summary>
    /// Nothing plays when GD.Load gives null. The player frees itself with QueueFree once Finished
    /// fires, and it is attached only when a combat room instance exists.
    /// </summary>
    private void PlayCastSound()
    {
        var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = audioStream;
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The cast animation is awaited before the sound starts and before the power is applied.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        PlayCastSound();

        await PowerCmd.Apply<Csyhntpower>(
            choiceContext,
            Owner.Creature,
            DynamicVars["Csyhntpower"].BaseValue,
            Owner.Creature,
            this
        );
    }

    protected override void OnUpgrade()
    {
        // Cost drops from 3 to 2, and Innate is added alongside the canonical Yqtx keyword.
        EnergyCost.UpgradeBy(-1);
        AddKeyword(CardKeyword.Innate);
    }
}

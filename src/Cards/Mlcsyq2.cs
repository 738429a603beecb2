/*
 * A token curse card whose effect happens at the end of a turn while it is still in hand. At that
 * point it plays a fixed sound plus one of seven random sounds, and applies Mlnl1Increase (1)
 * Mlnl1 to the owner. Playing the card runs an empty OnPlay, and upgrading changes nothing.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Cards.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
namespace EVREVEL.Scripts.Cards;
[RegisterCard(typeof(EvrevelCardPool))]

public class Mlcsyq2(
) : ModCardTemplate(energyCost,
     type,
     rarity,
     targetType,
     shouldShowInCardLibrary)
{
    private const int energyCost = 1;

    private const CardType type = CardType.Curse;

    private const CardRarity rarity = CardRarity.Token;

    private const TargetType targetType = TargetType.Self;

    private const bool shouldShowInCardLibrary = false;

    private const int Mlnl1Increase = 1;

    /// <summary>
    /// This is turned on here, unlike in Mlcsyq1, and goes with the OnTurnEndInHand override below.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Exhaust,
        CardKeyword.Ethereal
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcsyq2.png",
        null,
        "res://EVREVEL/ui/kakuang/cscfk.png",
        "res://EVREVEL/ui/kakuang/cscfkhf.png",
        null,
        null,
        null,
        "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    /// <summary>
    /// The extension picks the loader, and unknown extensions play nothing. Each player frees
    /// itself on Finished and joins the combat room only when one exists.
    /// </summary>
    private void PlaySound(string soundPath)
    {
        AudioStream audioStream = null;

        if (soundPath.EndsWith(".mp3"))
        {
            audioStream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            audioStream = GD.Load<AudioStreamWav>(soundPath);
        }

        if (audioStream != null)
        {
            var audioPlayer = new AudioStreamPlayer
            {
                Stream = audioStream
            };
            audioPlayer.Finished += () => audioPlayer.QueueFree();

            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    private static readonly string[] RandomSounds = new string[]
{
        "res://EVREVEL/sounds/yj1.wav",
        "res://EVREVEL/sounds/yj2.wav",
        "res://EVREVEL/sounds/yj3.wav",
        "res://EVREVEL/sounds/yj4.wav",
        "res://EVREVEL/sounds/yj5.wav",
        "res://EVREVEL/sounds/yj6.wav",
        "res://EVREVEL/sounds/yj7.wav"
};

    private void PlayRandomSound()
    {
        // A new unseeded Random is made per call, and the index always falls in 0 to 6 for the
        // seven sounds.
        var random = new System.Random();
        int randomIndex = random.Next(RandomSounds.Length);
        PlaySound(RandomSounds[randomIndex]);
    }

    /// <summary>
    /// The play itself has no effect; the method only completes at once.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {

        await Task.CompletedTask;
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {

        // Both sounds start without waiting, so they overlap each other and the power application
        // below.
        PlaySound("res://EVREVEL/sounds/csdcyx.wav");
        PlayRandomSound();
        // This runs once for each turn end that finds the card in hand, adding one Mlnl1 each
        // time.
        await PowerCmd.Apply<Mlnl1>(
                   choiceContext,
                   Owner.Creature,
                   Mlnl1Increase,
                   Owner.Creature,
                   this
               );

    }
    /// <summary>
    /// The upgrade is empty, so an upgraded copy behaves the same.
    /// </summary>
    protected override void OnUpgrade()
    {

    }
}

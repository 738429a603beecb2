/*
 * Defines a one-energy basic attack on a single enemy that strikes five times, or seven once
 * upgraded. Each hit deals 1 damage, then applies 2 Mlzytxnl and 2 StrengthPower to the target, in
 * that order. The hit count lives in an instance field that OnUpgrade changes and copies into the
 * HitCount card variable. The per-hit amounts are constants also shown through card variables. One
 * randomly chosen sound plays once before the hits.
 */
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlzytx() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    
    /// <summary>
    /// The OnPlay loop reads this per-instance count; CanonicalVars copies it into HitCount, and
    /// OnUpgrade overwrites both.
    /// </summary>
    private int _hitCount = 5;
    private const int UpgradedHitCount = 7;
    private const int MarkPerHit = 2;
    private const int StrengthPerHit = 2;

   
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new IntVar("HitCount", _hitCount),
        new IntVar("MarkPerHit", MarkPerHit),
        new IntVar("StrengthPerHit", StrengthPerHit),
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];
    /// <summary>
    /// Adds the Mlzytxnl power's tooltip to the card's hover display.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips
    {
        get
        {
            return
            [
                HoverTipFactory.FromPower<Mlzytxnl>()
            ];
        }
    }
    
    public override CardAssetProfile AssetProfile => new(
        CardPath: "res://EVREVEL/ui/cards/mlzytx.png",  
        FramePath: GetFramePathByType()
    );

   
    /// <summary>
    /// Type is the constant Attack, so this returns the attack frame.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    /// <summary>
    /// PlayRandomAttackSound picks among these paths with equal chance; adding an entry puts it in
    /// the rotation.
    /// </summary>
    private static readonly string[] RandomSounds =
    [
        "res://EVREVEL/sounds/mlzytx1.mp3",
        "res://EVREVEL/sounds/mlzytx2.mp3",
        
    ];
    
    private void PlaySound(string soundPath)
    {
        AudioStream? soundStream = null;

        // Only .mp3 and .wav paths are loaded; any other extension leaves the stream null, so
        // nothing plays.
        if (soundPath.EndsWith(".mp3"))
        {
            soundStream = GD.Load<AudioStreamMP3>(soundPath);
        }
        else if (soundPath.EndsWith(".wav"))
        {
            soundStream = GD.Load<AudioStreamWav>(soundPath);
        }
            
        if (soundStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = soundStream;
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }
    
    
    private void PlayRandomAttackSound()
    {

        var random = new System.Random();
        // Next(Length) returns 0 up to Length - 1, so with two entries the index is 0 or 1; the
        // array must not be empty.
        var randomIndex = random.Next(RandomSounds.Length);
        PlaySound(RandomSounds[randomIndex]);
    }
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // A null target throws before any sound or damage happens.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        var target = cardPlay.Target;
        
        PlayRandomAttackSound();
        // Example: unupgraded, five 1-damage hits leave 10 Mlzytxnl and 10 StrengthPower on the
        // target; upgraded, seven hits leave 14 of each.
        for (var i = 0; i < _hitCount; i++)
        {
            await DamageCmd.Attack(1)
                .FromCard(this)
                .Targeting(target)
                .WithHitFx("vfx/vfx_starry_impact", "aa44ff")
                .Execute(choiceContext);
            
            // The stacks are applied after each hit, so later hits in the same play land with the
            // earlier stacks already on the target.
            await PowerCmd.Apply<Mlzytxnl>(
                choiceContext,
                target,
                 MarkPerHit,
                Owner.Creature,
                this
            );
            
            await PowerCmd.Apply<StrengthPower>(
                choiceContext,
                target,
                StrengthPerHit,
                Owner.Creature,
                this
            );
        }
    }


    protected override void OnUpgrade()
    {
        // Also sets the HitCount variable so the card text matches the new loop count of 7.
        _hitCount = UpgradedHitCount;
        DynamicVars["HitCount"].BaseValue = _hitCount;
    }
}

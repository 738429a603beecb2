/*
 * A token curse card that, when played, turns the owner's Mlyq stacks into repeated hits on random
 * enemies. OnPlay spends up to 10 Mlyq and up to twice that much Mlml, and gives the owner 2
 * Mlnl1. It then deals one hit per spent Mlyq stack and applies 5 Mlmd to every enemy still
 * hittable. A hit deals 3 damage when enough Mlml was paid to cover it, and 1 otherwise. While the
 * card sits in hand, ShouldPlay stops the owner from manually playing most of their other cards.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Linq;
namespace EVREVEL.Scripts.Cards;
[RegisterCard(typeof(EvrevelCardPool))]

public class Mlcsyq1(
) : ModCardTemplate(energyCost,
     type,
     rarity,
     targetType,
     shouldShowInCardLibrary)
{
    private const int energyCost = 1;

    private const CardType type = CardType.Curse;

    private const CardRarity rarity = CardRarity.Token;

    private const TargetType targetType = TargetType.RandomEnemy;

    private const bool shouldShowInCardLibrary = false;

    public override int MaxUpgradeLevel => 0;

    protected override bool ShouldGlowRedInternal => true;
    public override bool HasTurnEndInHandEffect => false;
    /// <summary>
    /// Returns false, blocking the play, only when four things all hold: the card belongs to this
    /// card's owner, this card is in the hand, the card is not a Mlcsyq1, Enthralled or Mlcs08, and
    /// the play is manual (AutoPlayType.None). Every other case is allowed.
    /// </summary>
    public override bool ShouldPlay(CardModel card, AutoPlayType autoPlayType)
    {
        if (card.Owner != Owner)
        {
            return true;
        }
        // While this card is in any pile other than the hand, or in no pile, it restricts nothing.
        var cardPile = Pile;
        if (cardPile == null || cardPile.Type != PileType.Hand)
        {
            return true;
        }
        // This type check also matches this card itself, so it and any other copies stay playable.
        if (card is Mlcsyq1)
        {
            return true;
        }
        if (card is Enthralled)
        {
            return true;
        }
        if (card is Mlcs08)
        {
            return true;
        }
        // Any automatic play type gets through, even for the owner's own blocked cards.
        if (autoPlayType != AutoPlayType.None)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// HitCount starts at 0 and is set in OnPlay to the number of Mlyq stacks spent.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Int("HitCount", 0)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Exhaust,
        CardKeyword.Ethereal
    ];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcsyq1.png",
        null,
        "res://EVREVEL/ui/kakuang/cscfk.png",
        "res://EVREVEL/ui/kakuang/cscfkhf.png",
        null,
        null,
        null,
        "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    /// <summary>
    /// The loader is chosen by file extension, so a path ending in neither .mp3 nor .wav plays
    /// nothing. The player is attached to the combat room only when one exists.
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
            // The player frees itself when playback ends, so one-shot sounds do not pile up as
            // nodes.
            audioPlayer.Finished += () => audioPlayer.QueueFree();

            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    private static readonly string[] StartSounds = new string[]
    {
        "res://EVREVEL/sounds/gc01.wav",
        "res://EVREVEL/sounds/gc02.wav",
        "res://EVREVEL/sounds/gc03.wav",
        "res://EVREVEL/sounds/gc04.wav",
        "res://EVREVEL/sounds/gc05.wav"
    };

    private void PlayRandomStartSound()
    {
        // A new unseeded Random is made on each call, and the index always falls in 0 to 4 for the
        // five start sounds.
        var random = new System.Random();
        int randomIndex = random.Next(StartSounds.Length);
        PlaySound(StartSounds[randomIndex]);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Both amounts are read before anything is spent, so the Mlml cap below works from the
        // amount held before the play.
        int mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        int mlmlAmount = Owner.Creature.GetPowerAmount<Mlml>();

        // 猫猫诅咒
        // Capped at 10, so with 14 Mlyq stacks the card spends 10 and leaves 4.
        int cursePaidAmount = Math.Min(mlyqAmount, MaxCurseCost);
        int mlmlPaidAmount = 0;

        // With no Mlyq stacks the method returns here, so no Mlnl1, hits or Mlmd happen.
        if (cursePaidAmount > 0)
        {
            DynamicVars["HitCount"].BaseValue = cursePaidAmount;
            // Stacks are spent by applying a negative amount of the same power to the owner.
            await PowerCmd.Apply<Mlyq>(
                choiceContext,
                Owner.Creature,
                -cursePaidAmount,
                Owner.Creature,
                this
            );

            // 猫猫虹化
            int maxMlmlCost = (cursePaidAmount * 2);
            // Mlml pays up to two per hit. For example, with 4 Mlyq spent and 5 Mlml held, the cap
            // is 8 and 5 Mlml is spent.
            mlmlPaidAmount = Math.Min(maxMlmlCost, mlmlAmount);
            if (mlmlPaidAmount > 0)
            {
                await PowerCmd.Apply<Mlml>(
                    choiceContext,
                    Owner.Creature,
                    -mlmlPaidAmount,
                    Owner.Creature,
                    this
                );
            }
        }
        else
        {
            return;
        }
        await PowerCmd.Apply<Mlnl1>(
                   choiceContext,
                   Owner.Creature,
                   2,
                   Owner.Creature,
                   this
               );

        if (CombatState is null)
        {
            return;
        }
        // With no hittable enemy at this point there are no hits at all.
        var hittableEnemies = CombatState.HittableEnemies.ToList();
        if (hittableEnemies.Count == 0)
        {
            return;
        }
        var random = new System.Random();

        PlayRandomStartSound();
        // The loop runs once per spent Mlyq stack. It re-reads the enemy list on each hit, since a
        // hit can remove an enemy, and stops early when none remain.
        for (int i = 0; i < cursePaidAmount; i++)
        {
            hittableEnemies = CombatState.HittableEnemies.ToList();
            if (hittableEnemies.Count == 0) break;

            var targetEnemy = hittableEnemies[random.Next(hittableEnemies.Count)];

            // Hit i (counting from 0) is high-cost when at least 2*(i+1) Mlml was paid, so payment
            // covers the earliest hits first. With 4 hits and 5 paid, hits 0 and 1 deal 3 and hits
            // 2 and 3 deal 1.
            bool isHighCost = (mlmlPaidAmount >= ((i + 1) * 2));

            int singleHitDamage = isHighCost ? FixedDamage : LowDamage;

            // 获取攻击目标的视觉节点
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(targetEnemy);
            // The bubble effect shows only when the target has a visual node, but the damage below
            // is dealt either way.
            if (creatureNode != null)
            {
                // 创建气泡特效
                var impactVfx = NGaseousImpactVfx.Create(
                    creatureNode.VfxSpawnPosition,
                    Colors.White
                );

                NCombatRoom.Instance?.CombatVfxContainer
                    .AddChildSafely(impactVfx);
            }
            PlaySound("res://EVREVEL/sounds/psgcs.wav");

            // The animation and the damage run together, and each hit waits for both before the
            // next target is picked.
            await Task.WhenAll(
                CreatureCmd.TriggerAnim(Owner.Creature, "gaochao", Owner.Character.CastAnimDelay),
                CreatureCmd.Damage(
                    choiceContext,
                    targetEnemy,
                    singleHitDamage,
                    DamageProps.card,
                    this
                )
            );
        }

        // The list is taken after the hits, so enemies killed by them get no Mlmd.
        var currentEnemies = CombatState.HittableEnemies.ToList();

        // 给全体敌人施加
        foreach (var creature in currentEnemies)
        {
            await PowerCmd.Apply<Mlmd>(
                choiceContext,
                creature,
                MlmdAmount,
                Owner.Creature,
                this
            );
        }

        PlaySound("res://EVREVEL/sounds/psjs.wav");
    }
    /// <summary>
    /// FixedDamage is the high-cost hit, LowDamage the other hits, MaxCurseCost the cap on Mlyq
    /// spent, and MlmdAmount the stacks given to each enemy.
    /// </summary>
    private const int FixedDamage = 3;
    private const int LowDamage = 1;
    private const int MaxCurseCost = 10;
    private const int MlmdAmount = 5;

}

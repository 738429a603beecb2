/*
 * Defines a rare, self-targeted skill that costs 3 energy and has the Exhaust keyword. When
 * played, it runs a cast animation, a sound and a gold-coloured burst. It then shuffles a static
 * list of seven blessing cards with the run's shuffle RNG and keeps the first one, or the first
 * two after upgrade. It creates combat copies of those cards, lets the player pick one, and awaits
 * the picked card's OnChosen. OnUpgrade only changes the draw count that OnPlay reads.
 * BeforeCardPlayed lowers this card's cost by 1 for the turn on every card play by the same owner.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Context;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Random;
using EVREVEL.Scripts.Pools;
using Godot;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 禁忌的愿望：随机抽取7张祝福卡中的若干张，让玩家选择一张并触发其效果。
/// 己方每打出一张牌，本回合费用降低1。升级生效：抽取张数从1张增加到2张。
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlwb00 : ModCardTemplate
{
    // 配置参数
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// No dynamic variables are defined, so the card text has no numbers that scale with upgrades.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    // 抽取张数（默认1张，升级后2张）
    private int _drawCount = 1;
    /// <summary>
    /// Exhaust is the only canonical keyword, so every copy leaves the combat piles after one play.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new[] { CardKeyword.Exhaust };


    // 构造函数
    public Mlwb00()
        : base(
            energyCost,
            type,
            rarity,
            targetType,
            shouldShowInCardLibrary: shouldShowInCardLibrary)
    {
    }

    protected override bool IsPlayable => base.IsPlayable;

    public override CardAssetProfile AssetProfile => new CardAssetProfile("res://EVREVEL/ui/cards/mlwb00.png", null, "res://EVREVEL/ui/kakuang/wbk.png");

    /// <summary>
    /// 播放施法音效
    /// </summary>
    private void PlayCastSound()
    {
        // The stream is loaded on each play; if loading returns null, no player node is created
        // and the cast plays silently.
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            // Freeing the node when playback ends keeps each cast from leaving a spent audio node
            // in the scene.
            player.Finished += () => player.QueueFree();
            // If no combat room instance exists, the null-conditional skips adding the node, and
            // Play is then called on a node that is outside the scene tree.
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 播放施法动画
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        // 播放施法音效
        PlayCastSound();
        // 施法特效
        NCreature? creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        // The burst effect is spawned only when the owner's creature node is found in the combat
        // room.
        if (creatureNode != null)
        {
            // The effect appears at the creature's VFX spawn point, tinted with the hex colour
            // FFD700.
            var castEffect = NGaseousImpactVfx.Create(
                creatureNode.VfxSpawnPosition,
                new Color("FFD700"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(castEffect);
        }
        // 洗牌
            Rng rng = Owner.RunState.Rng.Shuffle;
            
            // 复制原列表并洗牌
            List<KnowledgeDemon.IChoosable> shuffledBlessings = _blessings.ToList();
            // This is a Fisher–Yates shuffle run on a copy, so the static _blessings order is
            // never changed. With seven entries, i runs from 6 down to 1, and each step swaps slot
            // i with a slot j drawn up to i.
            for (int i = shuffledBlessings.Count - 1; i > 0; i--)
            {
                int j = rng.NextInt(i + 1);
                (shuffledBlessings[i], shuffledBlessings[j]) = (shuffledBlessings[j], shuffledBlessings[i]);
            }
            
            // 取前_drawCount张
            List<KnowledgeDemon.IChoosable> drawnBlessings = shuffledBlessings.Take(_drawCount).ToList();
        List<CardModel> candidateCards = new List<CardModel>();
        // This check comes after the shuffle, so the shared shuffle RNG has already advanced six
        // draws even when the method returns here without offering a choice.
        if (CombatState == null)
        {
            return;
        }
        foreach (KnowledgeDemon.IChoosable blessing in drawnBlessings)
        {
            // Each blessing is a canonical CardModel from ModelDb that implements IChoosable. The
            // cast turns it back into a card so that an owner-bound combat copy can be created.
            // Null results are skipped, so the screen may show fewer than _drawCount cards.
            CardModel? card = CombatState.CreateCard((CardModel)blessing, Owner);
            if (card != null)
                candidateCards.Add(card);
        }
        // The choose screen returns the picked copy, or null. A null result falls through the
        // check below, and then no blessing effect runs.
        CardModel? chosenCard = await CardSelectCmd.FromChooseACardScreen(choiceContext, candidateCards, Owner, false);
        // The copy is created from a blessing type, so the cast normally succeeds. The as-cast
        // still guards against a null selection.
        KnowledgeDemon.IChoosable? choosable = chosenCard as KnowledgeDemon.IChoosable;
        if (choosable != null)
        {
            await choosable.OnChosen();
        }
    }

    /// <summary>
    /// The draw count is assigned, not incremented, so it stays at 2 if this method runs more than
    /// once.
    /// </summary>
    protected override void OnUpgrade()
    {
        // 升级效果：抽取数量+1（1张→2张）
        _drawCount = 2;
    }
    /// <summary>
    /// Only owners are compared, so every card this player plays passes the check. Example: three
    /// such plays in one turn add −3 to this turn's cost, against a base of 3.
    /// </summary>
    public override async Task BeforeCardPlayed(CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner)
        {
            return;
        }

        EnergyCost.AddThisTurn(-1);
    }

    /// <summary>
    /// This static list is shared by every instance. Its order is the input to the shuffle, so
    /// reordering the entries changes which blessing a given RNG state yields.
    /// </summary>
    private static readonly IReadOnlyList<KnowledgeDemon.IChoosable> _blessings = new KnowledgeDemon.IChoosable[]
    {
        ModelDb.Card<Mlwb01>(),
        ModelDb.Card<Mlwb02>(),
        ModelDb.Card<Mlwb03>(),
        ModelDb.Card<Mlwb04>(),
        ModelDb.Card<Mlwb05>(),
        ModelDb.Card<Mlwb06>(),
        ModelDb.Card<Mlwb07>()
    };
}

/*
 * Builds a zero-energy skill that turns all of the player's current Mlml stacks into an equal
 * amount of Strength and of the Mlmlbfbnl power, then removes those Mlml stacks. The computed
 * PowerCount variable shows the stacks that would be converted. When the card is enqueued, it
 * plays a cast animation and a sound loaded from resources. Upgrading adds Exhaust.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmlbf : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int ManaCost = 0;

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmlbfbnl>()
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed("PowerCount", 0, (card, target) =>
        {
            if (card == null) return 0;
            var caster = card.Owner?.Creature;
            if (caster == null) return 0;
            var amount = caster.GetPowerAmount<Mlml>();
            return amount * Multiplier;
        }),
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlmlbf.png",
        FramePortraitPath: GetFramePathByType());

    private string GetFramePathByType()
    {
        // The local constant always selects the skill frame.
        const CardType type = CardType.Skill;
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/cscard.png"
        };
    }

    /// <summary>
    /// With a multiplier of 1, PowerCount equals the Mlml stack count, which is the same amount
    /// OnPlay converts.
    /// </summary>
    private static readonly decimal Multiplier = 1m;

    public Mlmlbf() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    // 播放施法音效
    private void PlayCastSound()
    {
        const string SOUND_NAME = "mlmfrh";
        var sound = GD.Load<AudioStreamMP3>($"res://EVREVEL/sounds/{SOUND_NAME}.mp3");

        // If the sound resource fails to load, the sound is skipped and play goes on.
        if (sound != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = sound;
            // The player node frees itself once the sound ends, so each cast leaves no node
            // behind.
            player.Finished += () => player.QueueFree();
            // Attached to the combat room so the player is in the scene tree. With no combat room
            // it is never attached.
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    // VFX播放方法
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // 触发施法动画
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        // 播放音效
        PlayCastSound();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 卡牌效果逻辑
        var player = Owner;
        if (player == null) return;

        // 获取法力值当前层数
        var amount = player.Creature.GetPowerAmount<Mlml>();
        // With no positive Mlml the play grants nothing and the visual effect is not shown.
        if (amount <= 0) return;

        // The whole Mlml stack is converted, so each Mlml becomes one Strength and one Mlmlbfbnl.
        var gain = amount;
        if (gain <= 0) return;

        // 先给 Strength，再施加 Mlmlbfbnl
        await PowerCmd.Apply<StrengthPower>(
            choiceContext,
            player.Creature,
            gain,
            player.Creature,
            this
        );

        // Mlmlbfbnl gets the same amount as Strength.
        await PowerCmd.Apply<Mlmlbfbnl>(
            choiceContext,
            player.Creature,
            gain,
            player.Creature,
            this
        );

        // The converted Mlml is spent.
        await PowerCmd.Apply<Mlml>(
            choiceContext,
            player.Creature,
            -gain,
            player.Creature,
            this
        );

        // The impact effect spawns at the creature's effect position and is skipped when no node
        // is found for the creature.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(player.Creature);
        if (creatureNode != null)
        {
            var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ffaa44"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }
    }

    protected override void OnUpgrade()
    {
        // Exhaust removes the card after each play for the rest of combat, so the upgrade limits
        // the conversion to once per combat.
        AddKeyword(CardKeyword.Exhaust);
    }
}

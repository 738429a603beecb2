/*
 * Defines a self-targeted, exhausting Skill card that trades gold for energy and cards. It can
 * only be played while the owner holds at least the gold cost. On play it runs a cast animation, a
 * sound and a visual effect, then spends the gold, gains 3 energy and draws 3 cards. The gold cost
 * lives in the instance field _goldCost, which the playability check, the play and the displayed
 * Gold variable all read, so an upgrade must change the field and the variable together.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using Godot;
using MegaCrit.Sts2.Core.Audio;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlkjck : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int EnergyGain = 3;
    private const int DrawCount = 3;
    /// <summary>
    /// This is not const because OnUpgrade lowers it; CanonicalVars builds the Gold variable from
    /// it, so the card shows 30 until it is upgraded.
    /// </summary>
    private int _goldCost = 30;

    public Mlkjck() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary)
    {
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new GoldVar(_goldCost),
        new EnergyVar(EnergyGain),
        new CardsVar(DrawCount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Exhaust
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.ForEnergy(this)
    ];

    protected override bool IsPlayable
    {
        get
        {
            // Gold is only an extra condition on top of the base rules. With 25 gold, for example,
            // the unupgraded card (cost 30) is unplayable and the upgraded one (cost 20) is
            // playable.
            if (!base.IsPlayable) return false;
            // 金币不足时不可使用
            return Owner.Gold >= _goldCost;
        }
    }

    public override CardAssetProfile AssetProfile
    {
        get
        {
            return new CardAssetProfile(
                "res://EVREVEL/ui/cards/mlkjck.png",
                null,  // no portrait
                GetFramePathByType(),
                null,  // no highlight
                null,  // no oblique
                null,  // no frame material
                null,  // no filter material
                null,  // no filter texture
                null   // no small icon
            );
        }
    }

    /// <summary>
    /// type is the constant Skill, so this returns the skill frame; the other arms matter only if
    /// that constant changes.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://SlayTheAmethyst/ui/cards/frame_greygreen.png"
        };
    }
    
    /// <summary>
    /// The player is not awaited, so the rest of OnPlay runs on while the clip plays, and an asset
    /// that fails to load just means no sound.
    /// </summary>
    private void PlaySound()
    {
        // 加载音频文件
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
        if (stream == null)
            return;
        
        // 创建播放器
        var player = new AudioStreamPlayer();
        player.Stream = stream;
        
        // 播放完成后自动销毁
        player.Finished += () => player.QueueFree();
        
        // 添加到场景树
        NCombatRoom.Instance?.AddChildSafely(player);
        
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Repeats the IsPlayable gold check at play time. Returning here skips the animation and
        // every effect, so no gold is lost.
        if (Owner.Gold < _goldCost)
            return;
            
        // 播放动画
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "Cast",
            Owner.Character.CastAnimDelay);
        
        PlaySound();
        // Without a combat room or creature node only the visual effect is skipped; the gold,
        // energy and draw steps still run.
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
        if (creatureNode != null)
        {
            var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FFD700"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }
        // 失去金币
        await PlayerCmd.LoseGold(_goldCost, Owner, GoldLossType.Spent);
        SfxCmd.Play("event:/sfx/ui/gold_gain");

        // 获得3费
        await PlayerCmd.GainEnergy(EnergyGain, Owner);
        
        // 抽3张牌
        await CardPileCmd.Draw(
            choiceContext, 
            DrawCount, 
            Owner);
    }

    /// <summary>
    /// Field and Gold variable go from 30 to 20 together, and the energy cost drops from 1 to 0.
    /// </summary>
    protected override void OnUpgrade()
    {
        _goldCost = 20; // 金币消耗动态减少10
        DynamicVars.Gold.BaseValue = _goldCost; // 更新变量
        EnergyCost.UpgradeBy(-1); // 升级后能量消耗减1
    }
}

/*
 * Defines a self-targeted power card that, when played, runs the owner's cast animation, starts a
 * one-shot sound and then applies Csjyzgpower to the owner. The const fields feed the base
 * constructor. CanonicalVars seeds the EVREVEL-Yqxh value that OnPlay reads as the power amount.
 * The hover tip previews the power that the card grants.
 */
using System;
using System.Collections.Generic;
using EVREVEL.Scripts.Timeline;
using System.Threading.Tasks;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using Godot;
using MegaCrit.Sts2.Core.Helpers;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.DynamicVars;



namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Power card costing 2 energy, 1 once upgraded; playing it applies Csjyzgpower to its owner, with
/// the amount taken from the EVREVEL-Yqxh var.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAscensionOneEpoch))]
public class Csjyzg(
) : ModCardTemplate(
    energyCost: energyCost,
    type: type,
    rarity: rarity,
    targetType: targetType,
    showInCardLibrary: shouldShowInCardLibrary
) {
    // 相关数据
    private const int energyCost = 2;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int applyAmount = 1;

    // 补充图标数值
    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new YqxhVar(1),
    ];
    /// <summary>
    /// Cspy marks this card; Csqmtl counts discarded cards that carry this keyword to decide
    /// whether it skips its random exhaust.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => [
        MyKeywords.Cspy,
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => [
        HoverTipFactory.FromPower<Csjyzgpower>()
    ];

    // 可使用的卡图
    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/csjyzg.png",
        PortraitTexture2DPath: null,
        FramePath: GetFramePathByType(),
        PortraitBorderPath: null,
        BundledPortraitPath: null,
        BundledPortraitTexture2DPath: null,
        LargePortraitPath: null,
        LargePortraitTexture2DPath: null,
        BannerTexturePath: null,
        FrameMaterialPath: null,
        OverlayMaterialPath: null
    );

    /// <summary>
    /// The switch runs on the const type, which is Power here, so this card always gets the power
    /// frame; the default arm only covers types not listed.
    /// </summary>
    private string GetFramePathByType() {
        return type switch {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

       
    /// <summary>
    /// Loads the clip on every call and returns silently if loading fails, so a missing file mutes
    /// the card without blocking its effect.
    /// </summary>
    private void PlayCastSound() {
        var sound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (sound == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = sound;
        // Each play creates its own player node, and this handler frees it once playback ends so
        // nodes do not pile up.
        player.Finished += () => player.QueueFree();

        var combatRoom = NCombatRoom.Instance;
        // When NCombatRoom.Instance is null, the player is never added to the scene tree.
        combatRoom?.AddChildSafely(player);
        player.Play();
    }


    // 卡牌效果
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay) {

        // Awaiting the animation first means the sound and the power application only start after
        // the owner's cast delay.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay); //施法

        // The method is void and is not awaited, so the power is applied while the sound is still
        // playing.
        PlayCastSound();

       
        // The amount is read from the "EVREVEL-Yqxh" key, which must match the key YqxhVar registers
        // under, or the lookup fails.
        await PowerCmd.Apply<Csjyzgpower>(//施加能力
            choiceContext,
            Owner.Creature, //目标
            DynamicVars["EVREVEL-Yqxh"].BaseValue, //数值
            Owner.Creature,
            this
        );

    }



    protected override void OnUpgrade() //减少1费
    {
        // Lowers the cost from 2 to 1; EnergyCost is the library's cost object, not the energyCost
        // const.
        EnergyCost.UpgradeBy(-1);
    }
}

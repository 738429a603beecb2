/*
 * A multiplayer-only skill card played on another ally. It costs the owner 3 stacks of Mlyq and
 * gives the target's player energy, with a 50-in-100 chance of also applying 8 Mlmd to the target.
 * Targeting the owner does nothing. The Mlyq step runs before the check that the target has a
 * Player, so a target without one still costs the owner the stacks but yields no energy or Mlmd
 * roll. OnUpgrade lowers the energy cost by one and raises the energy gain, keeping the displayed
 * Energy value in step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Keywords;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;



[RegisterCard(typeof(EvrevelCardPool))]
public class Soltadex02 : ModCardTemplate
{
    // === [1] 卡牌"身份证" ===
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyAlly;
    private const bool shouldShowInCardLibrary = true;

    // === [2] 卡牌"数值" ===
    private const int SelfCurseGain = 3;
    /// <summary>
    /// Mlmd stacks applied to the target on a successful roll.
    /// </summary>
    private const int MlmdAmount = 8;
    private const int MlmdChancePercent = 50;

    /// <summary>
    /// Mutable because OnUpgrade changes it from 3 to 5. It is read both by CanonicalVars and by
    /// OnPlay.
    /// </summary>
    private int _energyGain = 3;

    // === [3] 卡牌"UI动画素材" ===
    public override CardMultiplayerConstraint MultiplayerConstraint => CardMultiplayerConstraint.MultiplayerOnly;

    /// <summary>
    /// The same SelfCurseGain constant feeds both the displayed Yqxh value and the Mlyq stacks
    /// applied in OnPlay.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new YqxhVar(SelfCurseGain),    // 3 Yqxh
        new EnergyVar(_energyGain),    // +3 Energy
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Yqtx };

    protected override bool IsPlayable
    {
        get
        {
            // Only the base rules apply, so unlike Soltadex01 there is no gold check.
            if (!base.IsPlayable) return false;
            return true; // Soltadex02 无需额外可用条件
        }
    }

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/soltadex02.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    /// <summary>
    /// Shows the Mlmd power's tooltip alongside the card, since the card can apply it.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new[]
    {
        HoverTipFactory.FromPower<Mlmd>()
    };

    public Soltadex02() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    private void PlayCastSound()
    {
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
        if (stream == null) return;
        var player = new AudioStreamPlayer { Stream = stream };
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        var target = cardPlay.Target;

        bool isSelf = target == Owner.Creature;

        // A self target ends the play before any animation, sound, power or energy effect.
        if (isSelf) return;

        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        PlayCastSound();

        // The node is looked up once here and reused for the purple burst after a successful roll.
        var targetNode = NCombatRoom.Instance?.GetCreatureNode(target);
        if (targetNode != null)
        {
            var fx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("4488ff"));
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fx);
        }

        // Applied to the owner, with the owner as source. It lands before the Player check, so it
        // happens on every non-self play.
        await MegaCrit.Sts2.Core.Commands.PowerCmd.Apply<EVREVEL.Scripts.Powers.Mlyq>(
            choiceContext, Owner.Creature, SelfCurseGain, Owner.Creature, this);

        // Creatures without a Player get no energy, and the Mlmd roll is skipped for them.
        if (target.Player == null) return;
        await PlayerCmd.GainEnergy(_energyGain, target.Player);

        var rng = Owner.RunState.Rng.CombatCardGeneration;
        // A draw of 0 to 49 applies Mlmd, which is 50 of the 100 values, drawn from the same
        // stream Soltadex01 uses.
        if (rng.NextInt(100) < MlmdChancePercent)
        {
            await MegaCrit.Sts2.Core.Commands.PowerCmd.Apply<Mlmd>(
                choiceContext, target, MlmdAmount, Owner.Creature, this);

            // A purple burst marks the Mlmd application, drawn only if the target node was found
            // earlier.
            if (targetNode != null)
            {
                var fx = NGaseousImpactVfx.Create(targetNode.VfxSpawnPosition, new Color("aa44ff"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fx);
            }
        }
    }

    protected override void OnUpgrade()
    {
        base.EnergyCost.UpgradeBy(-1); // 2 → 1
        _energyGain = 5; // 3 → 5
        // Pushes the new value into the card's Energy dynamic var, so the shown number matches the
        // 5 granted in OnPlay.
        DynamicVars.Energy.BaseValue = _energyGain;
    }
}

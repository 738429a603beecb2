/*
 * A two-cost Power card that plays a cast animation and sound, then applies one stack of Mlnqlxnl
 * to its owner. It carries the Cspy keyword and has no dynamic variables. It shows hover tips for
 * the Mlnqlxnl power and the Cszz card, and upgrading only makes it Innate.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlnqlx : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[] { };
    
    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Cspy };
    
    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlnqlx.png" ,
        AutoFramePath: GetFramePathByType()
        );
    
    private string GetFramePathByType()
    {
        // With type fixed to Power, this always yields the power frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Curse => "res://EVREVEL/ui/kakuang/curse.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }

    /// <summary>
    /// These extra tips explain the power this card applies and the Cszz card, shown beside the
    /// card's own text.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
        HoverTipFactory.FromPower<Mlnqlxnl>(),
        HoverTipFactory.FromCard<Cszz>()
    };

    public Mlnqlx() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) {}

    private void PlayCastSound()
    {
        // The mp3 is loaded on each call, and the sound is skipped if loading fails. The player
        // node removes itself from the scene once playback ends.
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledsf.mp3");
        if (stream == null) return;
        var player = new AudioStreamPlayer();
        player.Stream = stream;
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation is awaited before the sound and the power application, which fixes that
        // order on every play.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        PlayCastSound();
        // 对自己施加1层Mlnqlxnl能力
        await PowerCmd.Apply<Mlnqlxnl>(choiceContext, Owner.Creature, 1m, Owner.Creature, this);
    }

    protected override void OnUpgrade()
    {
        // The upgrade only adds Innate. The cost and the single stack applied stay the same.
        AddKeyword(CardKeyword.Innate);
    }
}

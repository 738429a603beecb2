/*
 * Defines an ancient three-energy power card that, when played, applies the Mlfzjn power to its
 * owner. The amount is 1, or 2 once upgraded, and comes from a MlxhVar. Before the play resolves,
 * OnEnqueuePlayVfx spawns a fire effect on the owner, triggers the Cast animation and plays a
 * sound, so these visuals come before the power is applied in OnPlay. The card cannot be played
 * while any card in hand has the Mlcf keyword, and its hover tips include the description of
 * Mlfzjn.
 */
using Godot;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.CommonUi;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes.Combat;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlfz : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int ApplyAmount = 1;

    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {
            // The Mlfzjn amount applied on play, starting at 1; it is read by the key "EVREVEL-Mlxh",
            // which must match this var's name.
            return [new MlxhVar(decimal.One)];
        }
    }
    
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx, MyKeywords.Mljx];
    
    protected override bool IsPlayable
    {
        get
        {
            // Only the Mlcf check in hand applies here; unlike a mana-spending card, there is no
            // Mlml requirement.
            if (!base.IsPlayable) return false;

            var pile = PileType.Hand.GetPile(Owner);
            int mlcfCount = pile.Cards.Count(card => card.CanonicalKeywords != null && 
                                                   card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            
            if (mlcfCount > 0) 
                return false;
            
            return true;
        }
    }


    /// <summary>
    /// Shows the tip for the Mlfzjn power next to the card, so the power it applies is explained.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips
    {
        get
        {
            return
            [
                HoverTipFactory.FromPower<Mlfzjn>()
            ];
        }
    }

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlfz.png",
        FramePath: GetFramePathByType()
    );
    
    /// <summary>
    /// type is the constant Power, so this always returns the power frame.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",

            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",

            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",

            _ => "res://EVREVEL/ui/kakuang/skill.png"

        };
    }

    public Mlfz()
        : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }
    
    private void PlayCastSound()
    {
        // If the file fails to load, no sound plays and the rest of the cast is unaffected.
        var audioStream = GD.Load<AudioStreamMP3>($"res://EVREVEL/sounds/mlmfrh.mp3");
        if (audioStream == null) return;
            
        var player = new AudioStreamPlayer();
        player.Stream = audioStream;
        player.Finished += () => player.QueueFree();

        var combatRoom = NCombatRoom.Instance;
        if (combatRoom != null) combatRoom.AddChildSafely(player);

        player.Play();
    }
    
    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        var ownerCreature = Owner.Creature;
        if (ownerCreature == null) return;
        // The fire effect is attached to the vfx container of the combat room only when both the
        // effect and the room exist; otherwise it is skipped, and the animation and sound still
        // run.
        var vfx = NFireBurningVfx.Create(ownerCreature, 1f, false);
        if (vfx != null)
        {
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
        }
        await CreatureCmd.TriggerAnim(ownerCreature, "Cast", Owner.Character.CastAnimDelay);
        
        // The sound starts only after the awaited animation call, including the character's cast
        // delay, returns.
        PlayCastSound();
    }
    /// <summary>
    /// The owner is both target and source, and the amount is read from the var's base value at
    /// play time, so the upgrade's increase applies.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await PowerCmd.Apply<Mlfzjn>(
            choiceContext,
            Owner.Creature,
            DynamicVars["EVREVEL-Mlxh"].BaseValue,
            Owner.Creature,
            this
        );
    }

    protected override void OnUpgrade()
    {
        // Adds 1 to the base value of 1, so the upgraded card applies 2 Mlfzjn.
        DynamicVars["EVREVEL-Mlxh"].UpgradeValueBy(1m);
    }
}

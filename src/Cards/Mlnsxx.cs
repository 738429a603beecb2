/*
 * Defines a one-energy, self-targeted skill card that grants block to its owner and then applies
 * the Mlszxx power to the owner. Playability depends on the owner's hand: the card cannot be
 * played while any card in hand lists the Mlcf keyword among its canonical keywords. OnPlay runs
 * these steps in order: cast animation, sound, a colored impact effect at the owner, block from
 * the Block dynamic var, then Mlszxx. The Mlszxx amount doubles when the owner holds at least one
 * Mlfzjn. OnUpgrade raises both the applied amount and the block, and keeps the displayed values
 * in step with what OnPlay uses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.DynamicVars;
namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlnsxx : ModCardTemplate
    {
        /// <summary>
        /// Mutable rather than const because OnUpgrade sets it to 5. OnPlay reads it when the card
        /// resolves, so an upgraded copy applies the larger amount.
        /// </summary>
        private int _szxxAmount = 3;
        private int _baseBlock = 5;
        
        private const int energyCost = 1;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;

        private const TargetType targetType = TargetType.Self;
		private const bool shouldShowInCardLibrary = true;
        private const int UpgradedBlock = 7;
		  
        /// <summary>
        /// The Bsjs var shows the Mlszxx amount, and BlockVar holds the block that OnPlay passes to
        /// GainBlock. Both start from the fields above.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new EVREVEL.Scripts.DynamicVars.BsjsVar(_szxxAmount), new BlockVar(_baseBlock, ValueProp.Move),
        };
        public override IEnumerable<CardKeyword> CanonicalKeywords => new CardKeyword[]{
            EVREVEL.Scripts.Keywords.MyKeywords.Mltx,EVREVEL.Scripts.Keywords.MyKeywords.Mljx,
        };

        
        protected override IEnumerable<IHoverTip> AdditionalHoverTips
        { get {
        return new[]
    {
        HoverTipFactory.FromPower<Mlszxx>(),
    }; } }
        
        protected override bool IsPlayable
{
    get
    {
        if (!base.IsPlayable)
            return false;

        // Owner is null-forgiven here, so this getter assumes the card already has an owner
        // whenever playability is checked.
        var handCards = PileType.Hand.GetPile(Owner!).Cards;
        // Only canonical keywords are inspected. This card's own keywords are Mltx and Mljx, so it
        // never blocks itself while in hand.
        int mlcfCount = handCards.Count(card => 
            card.CanonicalKeywords != null && 
            card.CanonicalKeywords.Contains(MyKeywords.Mlcf));

        return mlcfCount == 0;
    }
}
        public override CardAssetProfile AssetProfile => new CardAssetProfile(FramePath: GetFramePathByType(), PortraitPath: "res://EVREVEL/ui/cards/mlnsxx.png");

        private string GetFramePathByType()
{
    // type is the constant Skill, so this always returns the skill frame.
    return type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png", 
        _ => "res://EVREVEL/ui/kakuang/skill.png" 
    };
}

private void PlayCastSound()
{
    var sound = GD.Load<AudioStreamMP3>(path: "res://EVREVEL/sounds/mlzhiliao.mp3");
    if (sound != null)
    {
        var player = new AudioStreamPlayer();
        player.Stream = sound;
        // The player frees itself once playback ends, so repeated casts do not accumulate audio
        // nodes.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }
}

        public Mlnsxx() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {

        }
        
        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
{
    await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
    PlayCastSound();
    var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
    if (creatureNode != null)
    {
        NGaseousImpactVfx? hitVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("ffcc44"));
        NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(hitVfx);
        hitVfx = null;
    }
    // Block comes from the Block dynamic var, so an upgraded card grants 7 instead of 5.
    await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, cardPlay, false);
    
    // Example: the base amount 3 becomes 6 when Mlfzjn is 1 or more, and the upgraded 5 becomes
    // 10. Any Mlfzjn amount of 1 or higher gives the same doubling, never a larger multiple.
    var mlfzjnCount = Owner.Creature.GetPowerAmount<EVREVEL.Scripts.Powers.Mlfzjn>();
    int finalAmount = _szxxAmount;
    if (mlfzjnCount >= 1)
    {
        finalAmount = _szxxAmount * 2;
    }
    await PowerCmd.Apply<Mlszxx>(
		choiceContext,
		Owner.Creature, 
        finalAmount, 
        Owner.Creature, 
        this
	);
}


        protected override void OnUpgrade()
{
    _szxxAmount = 5;
    // Keeps the displayed "EVREVEL-Bsjs" value equal to the amount OnPlay applies.
    DynamicVars["EVREVEL-Bsjs"].BaseValue = _szxxAmount;
    DynamicVars.Block.BaseValue = UpgradedBlock;
}

        
    }
}

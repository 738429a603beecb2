/*
 * Defines an uncommon self-targeting skill card that also costs stacks of the Mlml power as mana,
 * reduced by the owner's Mlxhtz stacks. IsPlayable and OnPlay both work out that cost through
 * GetActualManaCost, so the card can be played, and has any effect, only while the owner holds
 * enough Mlml. When played, it triggers a cast animation and sound, removes the mana, grants
 * block, applies one Cscsfpower stack and adds Cszz cards to the hand. Upgrading raises the block
 * from 11 to 17.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using EVREVEL.Scripts.Relics;


namespace EVREVEL.Scripts.Cards;

	[RegisterCard(typeof(EvrevelCardPool))]
public class Cscsf :  ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int blockAmount = 11;
    private const int addCount = 2;
    private const int addPowerAmount = 1;
    private const int BaseManaCost = 1;
    /// <summary>
    /// The computed ManaCost var gives the same cost as GetActualManaCost for display. With 2
    /// Mlxhtz stacks, 1 - 2 is clamped to 0. With no owner creature, it shows the base cost of 1.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new BlockVar(blockAmount, ValueProp.Move),
        new CardsVar(addCount),
        new EdbhVar(2),
        ModCardVars.Computed(
            "ManaCost",
            decimal.One,
            (card, target) =>
            {
                if (card == null)
                    return decimal.One;
                var ownerCreature = card.Owner?.Creature;
                if (ownerCreature == null)
                    return BaseManaCost;
                var discount = ownerCreature.GetPowerAmount<Mlxhtz>();
                return discount > 0 ? Math.Max(0, BaseManaCost - discount) : BaseManaCost;
            })
    ];
	public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
	{
		MyKeywords.Cspy,
		MyKeywords.Mltx
	};

	
	protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
	[
		HoverTipFactory.FromCard<Cszz>(),
		HoverTipFactory.FromPower<Cscsfpower>()
	];

	public override CardAssetProfile AssetProfile =>
		new(
			PortraitPath: "res://EVREVEL/ui/cards/cscsf.png",
			FramePath: GetFramePathByType()
		);

	
	/// <summary>
	/// The frame is picked from the card's constant type, so for this Skill card it resolves to the
	/// skill frame. Quest cards share the power frame.
	/// </summary>
	private string GetFramePathByType()
	{
		return type switch
		{
			CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
			CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
			CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
			CardType.Quest => "res://EVREVEL/ui/kakuang/power.png",
			_ => "res://EVREVEL/ui/kakuang/skill.png"
		};
	}

	/// <summary>
	/// Gets the mana cost after the discount. Each Mlxhtz stack removes one, with a floor of zero,
	/// so a cost of 1 with 3 stacks becomes 0. It reads Owner.Creature directly, so it needs an
	/// owner that has a creature.
	/// </summary>
	private int GetActualManaCost()
	{
		var manaDiscount = Owner.Creature.GetPowerAmount<Mlxhtz>();
		return manaDiscount > 0 ? Math.Max(0, energyCost - manaDiscount) : energyCost;
	}

	/// <summary>
	/// Adds a mana check on top of the base rules: the card is playable only while the owner's Mlml
	/// stacks cover the discounted cost.
	/// </summary>
	protected override bool IsPlayable
	{
		get
		{
			if (!base.IsPlayable)
				return false;

			var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
			return currentMana >= GetActualManaCost();
		}
	}


	public Cscsf() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
	{
	}
	
	/// <summary>
	/// Each call creates a new player. It is added to the combat room when one exists, and it
	/// queues itself for freeing once playback finishes.
	/// </summary>
	private void PlayCastSound()
	{
		var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
		if (audioStream != null)
		{
			AudioStreamPlayer player = new AudioStreamPlayer();
			player.Stream = audioStream;
			player.Finished += () => player.QueueFree();
			
			NCombatRoom.Instance?.AddChildSafely(player);
			player.Play();
		}
	}

	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		
		// Checks the mana again when the play resolves. If the owner holds less Mlml than the
		// cost, the play ends here with no animation, block, power or cards.
		var actualCost = GetActualManaCost();
		var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
		if (currentMana < actualCost)
			return;

		await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
		
		// 音效
		PlayCastSound(); 
		// Spends the mana by applying a negative Mlml amount equal to the discounted cost. This
		// happens before the block is gained.
		await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -actualCost, Owner.Creature, this);

		await CreatureCmd.GainBlock(Owner.Creature, DynamicVars.Block, cardPlay, false);
		
		await PowerCmd.Apply<Cscsfpower>(choiceContext, Owner.Creature, addPowerAmount, Owner.Creature, this);

		// The count comes from the base value of the Cards var, which is 2, cast to int. The new
		// Cszz cards go into the owner's hand.
		var count = (int)DynamicVars.Cards.BaseValue;
		await CardPileCmd.AddToCombatAndPreview<Cszz>(new[] { Owner.Creature }, PileType.Hand, count, Owner);
	}

	protected override void OnUpgrade()
	{
		// Upgrading adds 6 block, from 11 to 17. The mana cost, the power amount and the card
		// count stay the same.
		DynamicVars.Block.UpgradeValueBy(6);
	}
}

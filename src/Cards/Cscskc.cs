/*
 * Defines a quest-rarity attack card that is hidden from the card library, has the Unplayable
 * keyword and starts with an energy cost of 44. While it sits in its owner's discard pile, each
 * card the owner plays with the Cspy keyword lowers its cost for the rest of combat by the owner's
 * Mlyq stack count. When OnPlay runs, it plays a sound and pink line and vignette effects. It then
 * hits every hittable enemy for damage equal to the draw pile size, and applies Mllxnl and Mlmd
 * equal to the discard and exhaust pile sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Settings;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;



namespace EVREVEL.Scripts.Cards;

	[RegisterCard(typeof(EvrevelCardPool))]
public class Cscskc :  ModCardTemplate
{
    private const int energyCost = 44;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Quest;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = false;
	
	public override IEnumerable<CardKeyword> CanonicalKeywords =>
	[
		CardKeyword.Unplayable,
	];
	
	protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
	[
		HoverTipFactory.FromPower<Mllxnl>(),
		HoverTipFactory.FromPower<Mlmd>()
	];

	public override CardAssetProfile AssetProfile =>
		new(
			PortraitPath: "res://EVREVEL/ui/cards/cscskc.png",
			FramePath: GetFramePathByType()
		);

	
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

	public Cscskc() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
	{
	}
	
	//音效
	private void PlaySound()
	{
		var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlcskc.mp3");
		if (audioStream != null)
		{
			AudioStreamPlayer player = new AudioStreamPlayer();
			player.Stream = audioStream;
			player.Finished += () => player.QueueFree();
			
			NCombatRoom.Instance?.AddChildSafely(player);
			player.Play();
		}
	}
	
	// 视觉效果（横线）
private void PlayHorizontalLinesEffect()
{
	// The lines last 0.8 plus eight intervals: in fast mode 0.8 + 8 × 0.2 = 2.4, otherwise 0.8 + 8
	// × 0.3 = 3.2.
	Color color = new Color("FF69B4");
	double lineInterval = SaveManager.Instance.PrefsSave.FastMode != FastModeType.None ? 0.2 : 0.3;
	double duration = 0.8 + 8.0 * lineInterval;
	
	NCombatRoom.Instance?.CombatVfxContainer?.AddChildSafely(
		NHorizontalLinesVfx.Create(color, duration, true));
	NRun.Instance?.GlobalUi?.AddChildSafely(NSmokyVignetteVfx.Create(color, color));
}


	public override async Task AfterCardPlayed(PlayerChoiceContext context, CardPlay cardPlay)
{

	// Reacts only to cards played by this card's own owner.
	if (cardPlay.Card.Owner != Owner)
	{
		return;
	}
	
	// 检查打出的牌是否持有 Cspy 关键字
	bool playedCardHasCspyKeyword = cardPlay.Card.CanonicalKeywords?.Contains(MyKeywords.Cspy) == true;
	
	// 检查打出的牌是否临时持有 Cspy 关键字（额外属性）
	bool playedCardHasTempCspy = cardPlay.Card.Keywords?.Contains(MyKeywords.Cspy) == true;
	
	// 触发条件：只要打出的牌持有 Cspy 关键字（无论来源）
	if (!playedCardHasCspyKeyword && !playedCardHasTempCspy)
	{
		// The Cspy keyword counts whether it comes from the card's canonical keywords or from its
		// current keyword set.
		return;
	}
	// The cost reduction applies only while this card is in the owner's discard pile. A copy in
	// the hand, draw pile or exhaust pile is not changed.
	var discardPile = PileType.Discard.GetPile(Owner);
	if (!discardPile.Cards.Contains(this))
	{
		return;
	}
	// The reduction equals the owner's current Mlyq stacks. Zero or negative stacks leave the cost
	// as it is. For example, 3 stacks drop the cost from 44 to 41 for this combat, and each later
	// Cspy play takes off another 3.
	var decreaseAmount = Owner.Creature.GetPowerAmount<Mlyq>();
	if (decreaseAmount <= 0)
	{
		return;
	}
	EnergyCost.AddThisCombat(-decreaseAmount, false);
}

	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
	
		//音效
		PlaySound();
		PlayHorizontalLinesEffect();

		
		// The pile sizes are read once, before the enemy loop, so every enemy gets the same
		// numbers even if the hits or powers change the piles. With 5 cards in draw, 3 in discard
		// and 0 in exhaust, each enemy takes a 5-damage attack and 3 Mllxnl, and no Mlmd.
		var discardPile = PileType.Discard.GetPile(Owner);
		var discardPileCount = discardPile.Cards.Count; // 弃牌堆中的牌数
		var drawPile = PileType.Draw.GetPile(Owner);
		var drawPileCount = drawPile.Cards.Count;  // 抽牌堆中的牌数
		var exhaustPile = PileType.Exhaust.GetPile(Owner);
		var exhaustPileCount = exhaustPile.Cards.Count;  // 消耗堆中的牌数

	
		// Without a combat state, no enemy is targeted, but the sound and effects have already
		// played.
		if (CombatState == null) return;
		foreach (Creature enemy in CombatState.HittableEnemies)
		{
		  // Each step is skipped when its pile is empty, so no zero-damage attack or zero-stack
		  // power is issued.
		  if (drawPileCount > 0)
			{
				await DamageCmd.Attack(drawPileCount)
					.FromCard(this)
					.Targeting(enemy)
					.WithHitFx("vfx/vfx_attack_slash")
					.Execute(choiceContext);
			}
			if (discardPileCount > 0)
			{
				await PowerCmd.Apply<Mllxnl>(
					choiceContext,
					enemy,
					discardPileCount,
					Owner.Creature,
					this
				);
			}
			if (exhaustPileCount > 0)
			{
				await PowerCmd.Apply<Mlmd>(
					choiceContext,
					enemy,
					exhaustPileCount,
					Owner.Creature,
					this
				);
			}
		}
	}

	/// <summary>
	/// Upgrading does not change this card.
	/// </summary>
	protected override void OnUpgrade() { }
}

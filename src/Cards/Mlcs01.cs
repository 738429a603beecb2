/*
 * Defines a zero-energy token Curse card, hidden from the card library, that is paid for with Mlml
 * power stacks instead of energy. Its cost is 1 Mlml, lowered by the owner's Mlxhtz amount and
 * floored at 0. IsPlayable and OnPlay both use GetActualManaCost for that figure. If the card is
 * still in hand at turn end, it plays two sounds and adds 1 Mlyq to its owner. Sounds play through
 * short-lived Godot AudioStreamPlayer nodes attached to the combat room.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcs01() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
	private const int energyCost = 0;
	private const CardType type = CardType.Curse;
	private const CardRarity rarity = CardRarity.Token;
	private const TargetType targetType = TargetType.Self;
	private const bool shouldShowInCardLibrary = false;
	private const int BaseManaCost = 1;
	/// <summary>
	/// Pool for PlayRandomSound. Every entry must end in .wav or .mp3, or PlaySound skips it
	/// without playing.
	/// </summary>
	private static readonly string[] RandomSounds = new[]
	{
		"res://EVREVEL/sounds/yj1.wav",
		"res://EVREVEL/sounds/yj2.wav",
		"res://EVREVEL/sounds/yj3.wav",
		"res://EVREVEL/sounds/yj4.wav",
		"res://EVREVEL/sounds/yj5.wav",
		"res://EVREVEL/sounds/yj6.wav",
		"res://EVREVEL/sounds/yj7.wav"
	};

	/// <summary>
	/// Paired with the OnTurnEndInHand override below.
	/// </summary>
	public override bool HasTurnEndInHandEffect => true;

	public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, MyKeywords.Mlcf];

	protected override IEnumerable<DynamicVar> CanonicalVars => [];

	public override CardAssetProfile AssetProfile => new(
		"res://EVREVEL/ui/cards/mlcs01.png",
		null,
		"res://EVREVEL/ui/kakuang/cscfk.png",
		"res://EVREVEL/ui/kakuang/cscfkhf.png",
		null,
		null,
		null,
		"res://EVREVEL/ui/kakuang/cscfkhf.png");

	private void PlaySound(string soundPath)
	{
		AudioStream? stream = null;
		// The loader is chosen by file extension. Any other extension leaves stream null, and
		// nothing plays.
		if (soundPath.EndsWith(".mp3"))
		{
			stream = GD.Load<AudioStreamMP3>(soundPath);
		}
		else if (soundPath.EndsWith(".wav"))
		{
			stream = GD.Load<AudioStreamWav>(soundPath);
		}

		if (stream != null)
		{
			var player = new AudioStreamPlayer();
			player.Stream = stream;
			// The node frees itself once playback ends, so players created per sound do not pile
			// up after they finish.
			player.Finished += () => player.QueueFree();
			// 使用GodotTreeExtensions.AddChildSafely挂载到游戏UI
			NCombatRoom.Instance?.AddChildSafely(player);
			player.Play();
		}
	}

	private void PlayRandomSound()
	{
		// A new Random is made on each call. Next(7) gives an index from 0 to 6, so any of the
		// seven paths can be chosen.
		Random rnd = new Random();
		int soundIndex = rnd.Next(RandomSounds.Length);
		PlaySound(RandomSounds[soundIndex]);
	}

	private int GetActualManaCost()
	{
		int cost = BaseManaCost;
		int reducePower = Owner.Creature.GetPowerAmount<Mlxhtz>();
		if (reducePower > 0)
		{
			// Example: Mlxhtz 1 gives cost 0, so the card is playable even with no Mlml. Mlxhtz 3
			// also gives 0 rather than -2.
			cost = Math.Max(0, cost - reducePower);
		}
		return cost;
	}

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

	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		PlaySound("res://EVREVEL/sounds/castyx.mp3");

		var actualCost = GetActualManaCost();
		
		var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
		// IsPlayable normally ensures Mlml covers the cost. Min still keeps the deduction from
		// exceeding what the owner holds, and a 0 cost skips the Apply entirely.
		var manaReduce = Math.Min(actualCost, currentMana);
		
		if (manaReduce > 0)
		{
			await PowerCmd.Apply<Mlml>(
				choiceContext,
				Owner.Creature,
				-manaReduce,
				Owner.Creature,
				this);
		}
	}

	protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
	{
		PlaySound("res://EVREVEL/sounds/csdcyx.wav");
		PlayRandomSound();
		// Adds one Mlyq stack to the owner each time this turn-end hook runs with the card in
		// hand. Both sounds start before this await.
		await PowerCmd.Apply<Mlyq>(
			choiceContext,
			Owner.Creature,
			1,
			Owner.Creature,
			this);
	}

	public override async Task OnEnqueuePlayVfx(Creature target)
	{
		// Plays the owner's hurt animation when the card's play is queued, not the cast animation.
		await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
	}

	protected override void OnUpgrade()
	{
	}
}

/*
 * Defines a non-upgradable, Ethereal, Exhaust token Curse card, hidden from the card library, that
 * is paid for with Mlml power stacks instead of energy. Its Mlml cost starts at 2 and is reduced
 * by the owner's Mlxhtz amount, down to 0. IsPlayable requires that much Mlml, and OnPlay removes
 * it. At turn end in hand, it plays sounds and triggers the hurt animation. It then applies 1 Weak
 * and 2 Mlyq to its own owner, in that order. Audio uses self-freeing Godot AudioStreamPlayer
 * nodes added to the combat room.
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
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcs03() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
	private const int energyCost = 0;
	private const CardType type = CardType.Curse;
	private const CardRarity rarity = CardRarity.Token;
	private const TargetType targetType = TargetType.Self;
	private const bool shouldShowInCardLibrary = false;
	private const int BaseManaReduce = 2;
	private const int CurseIncrease = 2;
	/// <summary>
	/// Seven candidate sounds for PlayRandomSound. All are .wav files, which PlaySound loads
	/// through AudioStreamWav.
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

	public override int MaxUpgradeLevel => 0;

	public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Mlcf];

	/// <summary>
	/// Enables the OnTurnEndInHand override below.
	/// </summary>
	public override bool HasTurnEndInHandEffect => true;

	/// <summary>
	/// The displayed MlxhVar uses the unreduced base of 2, even when Mlxhtz lowers the real cost.
	/// </summary>
	protected override IEnumerable<DynamicVar> CanonicalVars =>
		[new MlxhVar(BaseManaReduce)];

	public override CardAssetProfile AssetProfile => new(
		"res://EVREVEL/ui/cards/mlcs03.png",
		null,
		"res://EVREVEL/ui/kakuang/cscfk.png",
		"res://EVREVEL/ui/kakuang/cscfkhf.png",
		null,
		null,
		null,
		"res://EVREVEL/ui/kakuang/cscfkhf.png");

	private void PlaySound(string soundPath)
	{
		// Starts as null, so an unrecognized extension falls through to no playback.
		AudioStream? stream = null;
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
			// The node frees itself after playback, so repeated turn-end sounds do not leave nodes
			// behind.
			player.Finished += () => player.QueueFree();
			// 使用GodotTreeExtensions.AddChildSafely挂载到游戏UI
			NCombatRoom.Instance?.AddChildSafely(player);
			player.Play();
		}
	}

	private void PlayRandomSound()
	{
		// A new Random on each call picks an index from 0 to 6 over the seven entries.
		Random rnd = new Random();
		int soundIndex = rnd.Next(RandomSounds.Length);
		PlaySound(RandomSounds[soundIndex]);
	}

	private int GetActualManaReduce()
	{
		int reduce = BaseManaReduce;
		int reducePower = Owner.Creature.GetPowerAmount<Mlxhtz>();
		if (reducePower > 0)
		{
			// Example: base 2 with Mlxhtz 1 gives 1. With Mlxhtz 5 it gives max(0, -3) = 0.
			reduce = Math.Max(0, reduce - reducePower);
		}
		return reduce;
	}

	protected override bool IsPlayable
	{
		get
		{
			if (!base.IsPlayable)
				return false;

			var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
			// Uses the same reduced amount that OnPlay removes, so a card that passes the check
			// can pay in full at that moment.
			return currentMana >= GetActualManaReduce();
		}
	}

	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		PlaySound("res://EVREVEL/sounds/castyx.mp3");

		var actualReduce = GetActualManaReduce();
		
		if (actualReduce > 0)
		{
			var currentMana = Owner.Creature.GetPowerAmount<Mlml>();
			// Min caps the removal at the Mlml currently held, in case the amount changed after
			// IsPlayable. A result of 0 issues no Apply.
			var manaReduce = Math.Min(actualReduce, currentMana);
			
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
	}

	protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
	{
		PlaySound("res://EVREVEL/sounds/csdcyx.wav");
		PlayRandomSound();
		
		// Every step is awaited in turn: the animation finishes before the Weak stack, which lands
		// before the Mlyq stacks. Both powers target the owner, with this card as the source.
		await CreatureCmd.TriggerAnim(Owner.Creature, "hurt", Owner.Character.CastAnimDelay);
		
		// 施加虚弱效果
		await PowerCmd.Apply<WeakPower>(
			choiceContext,
			Owner.Creature,
			1,
			Owner.Creature,
			this);
		
		// 施加诅咒
		await PowerCmd.Apply<Mlyq>(
			choiceContext,
			Owner.Creature,
			CurseIncrease,
			Owner.Creature,
			this);
	}

	protected override void OnUpgrade()
	{
	}
}

/*
 * Defines a 3-energy rare self-targeted Power card whose use depends on the owner's Mlyq power
 * amount. Unupgraded it needs zero Mlyq; upgraded it accepts up to 3. IsPlayable and OnPlay check
 * the same threshold. When upgraded, OnPlay first removes up to 3 Mlyq, then triggers the cast
 * animation and grants one Mlcjxtnl stack. The computed ConditionText var shows that same upgrade
 * threshold for card text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Keywords;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcjxt() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
	private const int energyCost = 3;
	private const CardType type = CardType.Power;
	private const CardRarity rarity = CardRarity.Rare;
	private const TargetType targetType = TargetType.Self;
	private const bool shouldShowInCardLibrary = true;
	/// <summary>
	/// Single threshold for the upgraded form: the most Mlyq the card still accepts, and also the
	/// most it removes. The computed var, IsPlayable and OnPlay all read it.
	/// </summary>
	private const int UpgradedReduceYqAmount = 3;

	protected override IEnumerable<DynamicVar> CanonicalVars =>
	[
		ModCardVars.Computed("ConditionText",
			0m,
			(card, _) =>
			{
				// Without a card instance the var reports 0, which matches the unupgraded
				// threshold.
				if (card == null)
					return 0m;
				return card.IsUpgraded ? UpgradedReduceYqAmount : 0;
			})
	];

	public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx, MyKeywords.Mljx];

	protected override IEnumerable<MegaCrit.Sts2.Core.HoverTips.IHoverTip> AdditionalHoverTips =>
	[
		MegaCrit.Sts2.Core.HoverTips.HoverTipFactory.FromPower<Mlcjxtnl>()
	];

	protected override bool IsPlayable
	{
		get
		{
			if (!base.IsPlayable)
				return false;

			var yqPower = Owner.Creature.GetPowerAmount<Mlyq>();

			if (IsUpgraded)
			{
				// Example: an upgraded copy with 3 Mlyq is playable; with 4 Mlyq it is not.
				return yqPower <= UpgradedReduceYqAmount;
			}

			return yqPower == 0;
		}
	}

	public override CardAssetProfile AssetProfile => new(
		PortraitPath: "res://EVREVEL/ui/cards/mlcjxt.png",
		FramePath: GetFramePathByType());

	private string GetFramePathByType() =>
		type switch
		{
			CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
			CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
			CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
			_ => "res://EVREVEL/ui/kakuang/power.png"
		};

	protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
	{
		var currentYq = Owner.Creature.GetPowerAmount<Mlyq>();

		// Repeats the IsPlayable threshold, so a play reached with Mlyq out of range returns
		// before anything happens, including the cast animation.
		if (IsUpgraded)
		{
			if (currentYq > UpgradedReduceYqAmount)
				return;
		}
		else
		{
			if (currentYq != 0)
				return;
		}

		if (IsUpgraded)
		{
			// Example: with 2 Mlyq, Min(3, 2) removes 2 and leaves 0. With 0 Mlyq the result is 0,
			// so the Apply is skipped and no zero-amount application is issued.
			var actualReduce = Math.Min(UpgradedReduceYqAmount, currentYq);
			if (actualReduce > 0)
			{
				await PowerCmd.Apply<Mlyq>(
					choiceContext,
					Owner.Creature,
					-actualReduce,
					Owner.Creature,
					this);
			}
		}

		await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

		// Applied only after any Mlyq reduction and the awaited cast animation, with the owner as
		// both target and source.
		await PowerCmd.Apply<Mlcjxtnl>(
			choiceContext,
			Owner.Creature,
			1,
			Owner.Creature,
			this);
	}

	protected override void OnUpgrade()
	{
	}
}

/*
 * Runs at mod load. Init registers the assembly's Godot scripts and content types, then adds two
 * conditional hand-outline rules, then makes a run as Ironclad unlock the character's first epoch.
 */
using System.Reflection;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Modding;
using STS2RitsuLib;
using STS2RitsuLib.Common;
using STS2RitsuLib.Interop;
using STS2RitsuLib.Patching;
using STS2RitsuLib.Scaffolding.Cards.HandOutline;
using STS2RitsuLib.Unlocks;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Combat;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Cards;
using MegaCrit.Sts2.Core.Entities.Cards;

namespace EVREVEL.Scripts;

[ModInitializer(nameof(Init))]
public class Entry
{
	/// <summary>
	/// ModId is a const, so it is already set when this static field is built, even though it is
	/// declared below.
	/// </summary>
	public static readonly Logger Logger = RitsuLibFramework.CreateLogger(ModId);

	public const string ModId = "EVREVEL";

	[Obsolete]
	public static void Init()
	{
		Assembly assembly = Assembly.GetExecutingAssembly();

		RitsuLibFramework.EnsureGodotScriptsRegistered(assembly, Logger);
		
		ModTypeDiscoveryHub.RegisterModAssembly(ModId, assembly);
		// This outlines Mlsj in red while any hittable enemy has no block. Outside combat,
		// CombatState is null and the rule yields false.
		ModCardHandOutlineRegistry.Register<Mlsj>(new ModCardHandOutlineRule(
			card => card.CombatState?.HittableEnemies.Any(enemy => enemy.Block <= 0) ?? false,
			new Godot.Color("#ff0000")
		));
		// This outlines Mlsmgt in green when its owner is at or below 30% HP. For example, 21/70 =
		// 0.3 is true and 22/70 ≈ 0.314 is false. A card with no owner creature yields false.
		ModCardHandOutlineRegistry.Register<Mlsmgt>(new ModCardHandOutlineRule(
			card =>
			{
				var player = card.Owner?.Creature;
				if (player == null) return false;
				// The decimal cast keeps integer division from truncating the ratio to 0 or 1.
				var hpPercent = (decimal)player.CurrentHp / player.MaxHp;
				return hpPercent <= 0.3m;
			},
			new Godot.Color("#00ff00")
		));
		
		// This pairs with UnlocksAfterRunAsType in EvrevelCharacter, and both name Ironclad.
		ModUnlockRegistry.For(ModId).UnlockEpochAfterRunAs<Ironclad, EVREVELCharacterEpoch>();
	}
}

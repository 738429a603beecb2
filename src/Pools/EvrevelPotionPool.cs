/*
 * Gives the potion pool the same energy colour name and small and big energy icon paths as the
 * card and relic pools.
 */
using Godot;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;

namespace EVREVEL.Scripts.Pools;

public class EvrevelPotionPool : TypeListPotionPoolModel
{
    public override string TextEnergyIconPath => "res://EVREVEL/ui/mlnltbsmall.png";
    public override string BigEnergyIconPath => "res://EVREVEL/ui/mlnltbbig.png";
    public override string EnergyColorName => "evrevel";
}

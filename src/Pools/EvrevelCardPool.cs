/*
 * Sets how this mod's card pool looks: its title, energy colour name, two energy icon paths, a
 * pink energy outline and deck entry colour, and a frame material. The pool is also marked as not
 * colorless.
 */
using Godot;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Content;

namespace EVREVEL.Scripts.Pools;

public class EvrevelCardPool : TypeListCardPoolModel
{
    /// <summary>
    /// Built once, when the class is first used, and returned by every instance through
    /// PoolFrameMaterial.
    /// </summary>
    private static readonly Material _poolFrameMaterial = STS2RitsuLib.Utils.MaterialUtils.CreateUnmodulatedHsvShaderMaterial();
    
    public override string Title => "evrevel";
    public override string EnergyColorName => "evrevel";
    public override string TextEnergyIconPath => "res://EVREVEL/ui/mlnltbsmall.png";
    public override string BigEnergyIconPath => "res://EVREVEL/ui/mlnltbbig.png";
    
    public override Color EnergyOutlineColor => new Color("#ff6fbe");
    public override Color DeckEntryCardColor => new Color("#ff6fbe");
    
    public override Material? PoolFrameMaterial => _poolFrameMaterial;
    
    public override bool IsColorless => false;
}

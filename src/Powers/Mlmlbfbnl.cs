using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Buff counter applied by Mlmlbf with the same amount as the Strength it grants. It has no
/// behaviour of its own; it only counts stacks and shows an icon.
/// </summary>
[RegisterPower]
public class Mlmlbfbnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile("res://EVREVEL/ui/powers/mlmlbfbnl.png", "res://EVREVEL/ui/powers/mlmlbfbnl.png");
}

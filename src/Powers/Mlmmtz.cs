using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Buff counter applied by Mlzbac and Soltadex03. It has no behaviour of its own; it only counts
/// stacks and shows an icon.
/// </summary>
[RegisterPower]
public class Mlmmtz : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile("res://EVREVEL/ui/powers/mlmmtz.png", "res://EVREVEL/ui/powers/mlmmtz.png");
}

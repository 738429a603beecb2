using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Doubling state buff counter, applied by Mlmllb and Mlyqzb. It has no behaviour of its own; other
/// cards only check whether the owner has it.
/// </summary>
[RegisterPower]
public class Mlmllbnl : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile("res://EVREVEL/ui/powers/mlmllbnl.png", "res://EVREVEL/ui/powers/mlmllbnl.png");
}

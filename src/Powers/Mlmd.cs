using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// Numbness (mana depletion) debuff counter, mostly put on enemies. It has no behaviour of its own;
/// other code reads, detonates or removes its stacks.
/// </summary>
[RegisterPower]
public class Mlmd : ModPowerTemplate
{
    public override PowerType Type => PowerType.Debuff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile("res://EVREVEL/ui/powers/mlmd.png", "res://EVREVEL/ui/powers/mlmd.png");
}

using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers;

/// <summary>
/// The character's mana counter, kept apart from energy. Cards, powers, relics and potions gain it
/// by applying a positive amount and spend it by applying a negative amount; it has no behaviour of
/// its own, other code only reads its amount.
/// </summary>
[RegisterPower]
public class Mlml : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Counter;
    public override PowerAssetProfile AssetProfile => new PowerAssetProfile("res://EVREVEL/ui/powers/mlml.png", "res://EVREVEL/ui/powers/mlml.png");
}

/*
 * Declares a counter-stacking buff with no hooks of its own. It only carries a stack count and an
 * icon, so any effect tied to it has to come from code that reads its amount.
 */
using MegaCrit.Sts2.Core.Entities.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// mlgcjz: 丰盈状态
    /// </summary>
    [RegisterPower]
    // mlgcjz: 丰盈 能力
    public class Mlgcjz : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Counter;

        public override PowerAssetProfile AssetProfile =>
            new PowerAssetProfile(
                "res://EVREVEL/ui/powers/mlgcjz.png",
                "res://EVREVEL/ui/powers/mlgcjz.png"
            );
    }
}

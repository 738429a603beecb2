/*
 * Defines four numeric dynamic variables, each passing its own constant Key to the DynamicVar base
 * constructor. Only EdbhVar also attaches a shared hover tooltip, found by its LocKey under
 * "static_hover_tips".
 */
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using STS2RitsuLib.Cards.DynamicVars;

namespace EVREVEL.Scripts.DynamicVars
{
    /// <summary>
    /// Keys carry the "EVREVEL-" prefix to avoid clashes with other mods' vars. LocKey is the
    /// uppercased form, for example "EVREVEL-BSJS".
    /// </summary>
    public class BsjsVar : DynamicVar
    {
        public BsjsVar(decimal baseValue) : base(Key, baseValue)
        {
        }
        public const string Key = "EVREVEL-Bsjs";
        /// <summary>
        /// This is static readonly rather than const because ToUpperInvariant runs at run time. It
        /// stays in step with Key, so renaming Key also changes the localization key.
        /// </summary>
        public static readonly string LocKey = Key.ToUpperInvariant();
    }
    public class EdbhVar : DynamicVar
    {
        public EdbhVar(decimal baseValue) : base(Key, baseValue)
        {
            // This links the tooltip to this var's uppercased key, "EVREVEL-EDBH", in the shared
            // "static_hover_tips" table.
            this.WithSharedTooltip(LocKey, "static_hover_tips");
        }
        public const string Key = "EVREVEL-Edbh";
        public static readonly string LocKey = Key.ToUpperInvariant();
    }
    public class MlxhVar : DynamicVar
    {
        public MlxhVar(decimal baseValue) : base(Key, baseValue)
        {
        }
        public const string Key = "EVREVEL-Mlxh";
        public static readonly string LocKey = Key.ToUpperInvariant();
    }
    public class YqxhVar : DynamicVar
    {
        public YqxhVar(decimal baseValue) : base(Key, baseValue)
        {
        }
        public const string Key = "EVREVEL-Yqxh";
        public static readonly string LocKey = Key.ToUpperInvariant();
    }
}

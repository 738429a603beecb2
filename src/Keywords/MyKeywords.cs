/*
 * Registers eight card keywords, each owned by this mod with its own icon. For each keyword a
 * static property resolves the qualified id from the mod id and keyword id, then converts it to a
 * CardKeyword. The properties are expression-bodied, so every read repeats the lookup rather than
 * caching a value.
 */
using MegaCrit.Sts2.Core.Entities.Cards;
using STS2RitsuLib.Content;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Keywords;

namespace EVREVEL.Scripts.Keywords;
/// <summary>
/// Each id here must match the string used by the getter below. "EVREVEL" matches Entry.ModId, and
/// renaming either side breaks the lookup.
/// </summary>
[RegisterOwnedCardKeyword("YQTX", IconPath = "res://EVREVEL/ui/keywords/yqtx.png")]
[RegisterOwnedCardKeyword("MLTX", IconPath = "res://EVREVEL/ui/keywords/mltx.png")]
[RegisterOwnedCardKeyword("MLFL", IconPath = "res://EVREVEL/ui/keywords/mlfl.png")]
[RegisterOwnedCardKeyword("MLCF", IconPath = "res://EVREVEL/ui/keywords/mlcf.png")]
[RegisterOwnedCardKeyword("MLJX", IconPath = "res://EVREVEL/ui/keywords/mljx.png")]
[RegisterOwnedCardKeyword("MLZJLX", IconPath = "res://EVREVEL/ui/keywords/mlzjlx.png")]
[RegisterOwnedCardKeyword("CSPY", IconPath = "res://EVREVEL/ui/keywords/cspy.png")]
[RegisterOwnedCardKeyword("CSZZ_MODIFIED", IconPath = "res://EVREVEL/ui/keywords/cszz_modified.png")]
public class MyKeywords
{
    /// <summary>
    /// "EVREVEL" is written as a literal here instead of Entry.ModId, so both must be kept equal by
    /// hand.
    /// </summary>
    public static CardKeyword Yqtx => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "YQTX").GetModKeywordCardKeyword();
    public static CardKeyword Mltx => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLTX").GetModKeywordCardKeyword();
    public static CardKeyword Mlfl => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLFL").GetModKeywordCardKeyword();
    public static CardKeyword Mlcf => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLCF").GetModKeywordCardKeyword();
    public static CardKeyword Mljx => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLJX").GetModKeywordCardKeyword();
    public static CardKeyword Mlzjlx => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "MLZJLX").GetModKeywordCardKeyword();
    public static CardKeyword Cspy => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "CSPY").GetModKeywordCardKeyword();
    /// <summary>
    /// The property name drops the underscore, but the keyword id keeps it as "CSZZ_MODIFIED",
    /// matching its attribute.
    /// </summary>
    public static CardKeyword Cszzmodified => ModContentRegistry.GetQualifiedKeywordId("EVREVEL", "CSZZ_MODIFIED").GetModKeywordCardKeyword();
}

// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the plain enums
// and value kinds the mod names. Their numeric values are this stand-in's own.
namespace MegaCrit.Sts2.Core.Entities.Cards
{
    public enum CardType { None, Attack, Skill, Power, Status, Curse, Quest }
    public enum CardRarity { None, Basic, Common, Uncommon, Rare, Ancient, Event, Token, Status, Curse, Quest }
    public enum TargetType { None, Self, AnyEnemy, AllEnemies, RandomEnemy, AnyAlly, TargetedNoCreature }
    public enum CardTag { None, Strike, Defend }
    public enum PileType { None, Draw, Hand, Discard, Exhaust, Deck, Play }
    public enum CardPilePosition { Bottom, Top, Random }
    public enum AutoPlayType { None, Default }
    public enum CardMultiplayerConstraint { None, MultiplayerOnly, SingleplayerOnly }

    /// <summary>The game's card keywords; mods allocate further values past the last one.</summary>
    public enum CardKeyword { None, Exhaust, Ethereal, Innate, Retain, Unplayable, Sly, Eternal }
}

namespace MegaCrit.Sts2.Core.Entities.Powers
{
    public enum PowerType { None, Buff, Debuff }
    public enum PowerStackType { None, Counter, Single }
}

namespace MegaCrit.Sts2.Core.Entities.Relics
{
    public enum RelicRarity { None, Starter, Common, Uncommon, Rare, Shop, Event, Ancient }
    public enum RelicStatus { Normal, Active, Disabled }
}

namespace MegaCrit.Sts2.Core.Entities.Potions
{
    public enum PotionRarity { None, Common, Uncommon, Rare, Event }
    public enum PotionUsage { None, CombatOnly, AnyTime }
    public enum PotionProcureResult { Success, NoSlot }
}

namespace MegaCrit.Sts2.Core.Entities.Characters
{
    public enum CharacterGender { Masculine, Feminine, Neutral }
}

namespace MegaCrit.Sts2.Core.Entities.Gold
{
    public enum GoldLossType { Lost, Spent, Stolen }
}

namespace MegaCrit.Sts2.Core.Combat
{
    public enum CombatSide { None, Player, Enemy }
}

namespace MegaCrit.Sts2.Core.ValueProps
{
    [Flags]
    public enum ValueProp { None = 0, Move = 1, Unblockable = 2, Unpowered = 4 }

    public static class DamageProps
    {
        /// <summary>Damage a card deals on its own: a move, not powered by attack modifiers.</summary>
        public const ValueProp card = ValueProp.Move | ValueProp.Unpowered;
        public const ValueProp cardNormal = ValueProp.Move;
    }

    public static class ValuePropExtensions
    {
        /// <summary>An attack that Strength, Weak, Vulnerable and damage modifiers apply to.</summary>
        public static bool IsPoweredAttack(this ValueProp props) =>
            props.HasFlag(ValueProp.Move) && !props.HasFlag(ValueProp.Unpowered);
    }
}

namespace MegaCrit.Sts2.Core.Nodes.CommonUi
{
    public enum CardPreviewStyle { HorizontalLayout, MessyLayout }
}

namespace MegaCrit.Sts2.Core.Settings
{
    public enum FastModeType { None, Fast, Instant }
}

namespace MegaCrit.Sts2.Core.HoverTips
{
    public enum StaticHoverTip { None, NextTurnEnergy, Stun }
}

namespace MegaCrit.Sts2.Core.Nodes.Vfx
{
    public enum VfxColor { White, Red, Orange, Green, Blue, Purple }
}

namespace MegaCrit.Sts2.Core.Timeline
{
    /// <summary>Timeline columns; mods place epochs at offsets from these.</summary>
    public enum EpochEra { PreBreak = 0, Act1 = 100, Eliteless = 200, Bossless = 300, Ascension = 400, Victory = 500 }
}

namespace MegaCrit.Sts2.Core.Logging
{
    public enum LogType { Generic, Actions, Network }
}

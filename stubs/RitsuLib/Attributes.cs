// Replacement for STS2RitsuLib, written from EVREVEL's calls: the attributes that declare a mod's
// content; ModTypeDiscoveryHub reads them and registers what they describe.
using MegaCrit.Sts2.Core.Timeline;

namespace STS2RitsuLib.Interop.AutoRegistration;

/// <summary>Registers the model and puts it into the pool of <see cref="PoolType"/>.</summary>
public abstract class RegisterInPoolAttribute(Type poolType) : Attribute
{
    public Type PoolType { get; } = poolType;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterCardAttribute(Type poolType) : RegisterInPoolAttribute(poolType);

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterRelicAttribute(Type poolType) : RegisterInPoolAttribute(poolType);

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterPotionAttribute(Type poolType) : RegisterInPoolAttribute(poolType);

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterPowerAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterCharacterAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterStoryAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterEpochAttribute : Attribute;

/// <summary>Puts the epoch into the story's epochs, in <see cref="Order"/>.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterStoryEpochAttribute(Type storyType) : Attribute
{
    public Type StoryType { get; } = storyType;
    public int Order { get; set; }
}

/// <summary>The cards a card epoch unlocks.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterEpochCardsAttribute(params Type[] cardTypes) : Attribute
{
    public Type[] CardTypes { get; } = cardTypes;
}

/// <summary>Places the epoch in the first free position of the era's column.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AutoTimelineSlotAttribute(EpochEra era) : Attribute
{
    public EpochEra Era { get; } = era;
}

/// <summary>Places the epoch in the column just before the era's column.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AutoTimelineSlotBeforeColumnAttribute(EpochEra era) : Attribute
{
    public EpochEra Era { get; } = era;
}

/// <summary>Keeps the card, relic or character locked until the epoch is obtained.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RequireEpochAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
}

/// <summary>Ties the epoch to every card of the pool.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RequireAllCardsInPoolAttribute(Type poolType) : Attribute
{
    public Type PoolType { get; } = poolType;
}

/// <summary>An unlock rule on a character: grants the epoch when a run that meets it ends.</summary>
public abstract class CharacterEpochRuleAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
    public abstract bool IsMet(MegaCrit.Sts2.Core.Runs.RunSummary run);
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterRunAsAttribute(Type epochType) : CharacterEpochRuleAttribute(epochType)
{
    public override bool IsMet(MegaCrit.Sts2.Core.Runs.RunSummary run) => true;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterWinAsAttribute(Type epochType) : CharacterEpochRuleAttribute(epochType)
{
    public override bool IsMet(MegaCrit.Sts2.Core.Runs.RunSummary run) => run.Won;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterEliteVictoriesAttribute(Type epochType, int count) : CharacterEpochRuleAttribute(epochType)
{
    public override bool IsMet(MegaCrit.Sts2.Core.Runs.RunSummary run) => run.EliteWins >= count;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterBossVictoriesAttribute(Type epochType, int count) : CharacterEpochRuleAttribute(epochType)
{
    public override bool IsMet(MegaCrit.Sts2.Core.Runs.RunSummary run) => run.BossWins >= count;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class UnlockEpochAfterAscensionOneWinAttribute(Type epochType) : CharacterEpochRuleAttribute(epochType)
{
    public override bool IsMet(MegaCrit.Sts2.Core.Runs.RunSummary run) => run.Won && run.AscensionLevel >= 1;
}

/// <summary>Hides the character's ascension selector until the epoch is obtained.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RevealAscensionAfterEpochAttribute(Type epochType) : Attribute
{
    public Type EpochType { get; } = epochType;
}

/// <summary>Declares a card keyword owned by the mod.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RegisterOwnedCardKeywordAttribute(string id) : Attribute
{
    public string Id { get; } = id;
    public string? IconPath { get; set; }
}

/// <summary>The relic that Touch of Orobas turns this starter relic into.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterTouchOfOrobasRefinementAttribute(Type refinedRelicType) : Attribute
{
    public Type RefinedRelicType { get; } = refinedRelicType;
}

/// <summary>The card that Archaic Tooth turns this starter card into.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterArchaicToothTranscendenceAttribute(Type transcendenceCardType) : Attribute
{
    public Type TranscendenceCardType { get; } = transcendenceCardType;
}

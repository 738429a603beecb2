// Replacement for STS2RitsuLib, written from EVREVEL's calls: the templates over the game's models
// (cards, powers, relics, potions, type-list pools), their asset profiles, and the card vars.
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Unlocks;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Content;

namespace STS2RitsuLib.Scaffolding.Content
{
    /// <summary>
    /// A card's art paths. The mod names the same slots (portrait, frame) in several ways, so every
    /// name it uses is taken; slot 0 is the portrait and slot 2 the frame. No art ships here.
    /// </summary>
    public sealed record CardAssetProfile(
        string? PortraitPath = null, string? BigPortraitPath = null, string? FramePath = null, string? BannerPath = null,
        string? FrameMaterialPath = null, string? BigFramePath = null, string? BigBannerPath = null, string? PowerPath = null,
        string? EnergyIconPath = null, string? TextEnergyIconPath = null, string? OverlayPath = null,
        string? framePath = null, string? AutoFramePath = null, string? BackgroundPaths = null, string? FramePortraitPath = null,
        string? CardPath = null, string? CardImagePath = null, string? AtlasFramePath = null, string? PackedPortraitPath = null,
        string? BannerTexturePath = null, string? BannerMaterialPath = null, string? CustomFrameMaterial = null,
        string? HoloMaterial = null, string? PortraitTexture2DPath = null, string? PortraitBorderPath = null,
        string? BundledPortraitPath = null, string? BundledPortraitTexture2DPath = null, string? LargePortraitPath = null,
        string? LargePortraitTexture2DPath = null, string? OverlayMaterialPath = null);

    public sealed record PowerAssetProfile(string? IconPath, string? BigIconPath);
    public sealed record RelicAssetProfile(string? IconPath, string? IconOutlinePath, string? BigIconPath);
    public sealed record PotionAssetProfile(string? ImagePath, string? OutlinePath);
    public sealed record EpochAssetProfile(string? PortraitPath, string? PackedPortraitPath);

    public abstract class ModCardTemplate : CardModel
    {
        protected ModCardTemplate(int canonicalEnergyCost, CardType type, CardRarity rarity, TargetType targetType, bool shouldShowInCardLibrary = true)
            : base(canonicalEnergyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

        protected ModCardTemplate(int energyCost, CardType type, CardRarity rarity, TargetType targetType, bool showInCardLibrary = true, byte _ = 0)
            : base(energyCost, type, rarity, targetType, showInCardLibrary) { }

        protected ModCardTemplate(int canonicalEnergyCost, CardType canonicalType, CardRarity canonicalRarity, TargetType canonicalTargetType, bool shouldShowInCardLibrary = true, short _ = 0)
            : base(canonicalEnergyCost, canonicalType, canonicalRarity, canonicalTargetType, shouldShowInCardLibrary) { }

        public virtual CardAssetProfile AssetProfile => new();
        protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];
    }

    public abstract class ModPowerTemplate : PowerModel
    {
        public virtual PowerAssetProfile? AssetProfile => null;
        protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];
    }

    public abstract class ModRelicTemplate : RelicModel
    {
        public virtual RelicAssetProfile AssetProfile => new(null, null, null);
        protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];
    }

    public abstract class ModPotionTemplate : PotionModel
    {
        public virtual PotionAssetProfile AssetProfile => new(null, null);
        protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];
    }

    /// <summary>A card pool holding the cards registered into it; cards behind an epoch stay out until it is obtained.</summary>
    public abstract class TypeListCardPoolModel : CardPoolModel
    {
        public virtual string? TextEnergyIconPath => null;
        public virtual string? BigEnergyIconPath => null;
        public virtual Material? PoolFrameMaterial => null;
        protected override CardModel[] GenerateAllCards() => ModelDb.PoolContents<CardModel>(GetType()).ToArray();

        protected override IEnumerable<CardModel> FilterThroughEpochs(UnlockState unlockState, IEnumerable<CardModel> cards) =>
            cards.Where(card => ModContentRegistry.IsUnlocked(card.GetType(), unlockState));
    }

    public abstract class TypeListRelicPoolModel : RelicPoolModel
    {
        public virtual string? TextEnergyIconPath => null;
        public virtual string? BigEnergyIconPath => null;
        protected override RelicModel[] GenerateAllRelics() => ModelDb.PoolContents<RelicModel>(GetType()).ToArray();

        public override IEnumerable<RelicModel> GetUnlockedRelics(UnlockState unlockState) =>
            AllRelics.Where(relic => ModContentRegistry.IsUnlocked(relic.GetType(), unlockState));
    }

    public abstract class TypeListPotionPoolModel : PotionPoolModel
    {
        public virtual string? TextEnergyIconPath => null;
        public virtual string? BigEnergyIconPath => null;
        protected override PotionModel[] GenerateAllPotions() => ModelDb.PoolContents<PotionModel>(GetType()).ToArray();
    }
}

namespace STS2RitsuLib.Cards.DynamicVars
{
    /// <summary>A var whose value the game brings up to date from a function of the card and target.</summary>
    public sealed class ComputedVar(string name, decimal baseValue, Func<CardModel?, Creature?, decimal> resolver) : DynamicVar(name, baseValue)
    {
        public override void Update(CardModel? card, Creature? target) => BaseValue = resolver(card, target);
    }

    public static class ModCardVars
    {
        public static DynamicVar Computed(string name, decimal baseValue, Func<CardModel?, Creature?, decimal> resolver) =>
            new ComputedVar(name, baseValue, resolver);

        public static DynamicVar Computed(string name, decimal baseValue, Func<CardModel?, Creature?, decimal> resolver, Func<CardModel?, Creature?, decimal>? preview) =>
            new ComputedVar(name, baseValue, resolver);

        public static DynamicVar Computed(string name, decimal baseValue, Func<CardModel?, decimal> resolver) =>
            new ComputedVar(name, baseValue, (card, _) => resolver(card));

        public static DynamicVar Computed(string name, decimal baseValue, Func<CardModel?, Creature?, decimal> computation, int _ = 0) =>
            new ComputedVar(name, baseValue, computation);

        public static DynamicVar Computed(string varName, decimal defaultBaseValue, Func<CardModel?, Creature?, decimal> computeFn, long _ = 0) =>
            new ComputedVar(varName, defaultBaseValue, computeFn);

        public static DynamicVar Int(string name, decimal baseValue) => new IntVar(name, baseValue);
    }

    public static class ModDynamicVarExtensions
    {
        /// <summary>
        /// Names the hover tip (a key of a localisation table) that a card with the var shows. Tips
        /// are the game's UI, which does not run here, so the var comes back as it was.
        /// </summary>
        public static T WithSharedTooltip<T>(this T dynamicVar, string locKey, string locTable) where T : DynamicVar => dynamicVar;
    }
}

namespace STS2RitsuLib.Utils
{
    public static class MaterialUtils
    {
        /// <summary>A card-frame shader material that the pool colour does not tint.</summary>
        public static Material CreateUnmodulatedHsvShaderMaterial() => new ShaderMaterial { Shader = new Shader() };
    }
}

/*
 * An Ancient skill hidden from the card library. When played, it spends all of the owner's Mlml
 * and strips every power from each hittable enemy. It then hits all opponents for 33 damage per
 * hit, over five hits plus one per Mlml spent. The HitCount variable works out the same sum for
 * the card text. IsPlayable blocks play while any Mlcf card is in hand, and a copy still held at
 * turn end deals its owner 99 damage.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlmpfs : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = false;
    private const int DamagePerHit = 33;
    private const int BaseHitCount = 5; // 基础次数
    private const int ExtraHitsPerMana = 1; // 每点魔能额外增加1次

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DynamicVar("EVREVEL-MLMPFS-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLMPFS-EXTRA", "static_hover_tips"),
        new DamageVar(DamagePerHit, DamageProps.card),
        ModCardVars.Computed("HitCount", BaseHitCount, (card, _) =>
        {
            // The computed count falls back to the base five when there is no card or owner
            // creature. Otherwise it adds the owner's current Mlml, so 3 Mlml reads as 8 hits, the
            // same number OnPlay computes.
            if (card == null) return BaseHitCount;
            Creature? owner = card.Owner?.Creature;
            if (owner == null) return BaseHitCount;
            int mana = owner.GetPowerAmount<Mlml>();
            return BaseHitCount + mana; // 动态基础次数
        }),
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { CardKeyword.Exhaust, CardKeyword.Ethereal, MyKeywords.Mltx, MyKeywords.Mljx };

    /// <summary>
    /// Works with OnTurnEndInHand below, which punishes keeping this card in hand until the turn
    /// ends.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;
    
    protected override bool IsPlayable
    {
        get
        {
            // Play is refused while any card in hand lists Mlcf among its canonical keywords. This
            // card's own keywords lack Mlcf, so it never blocks itself.
            if (!base.IsPlayable) return false;
            // 检查玩家手牌中是否存在带有“魔力消耗”关键字的卡牌
            int count = PileType.Hand.GetPile(Owner)
                .Cards
                .Count(card => card.CanonicalKeywords != null 
                               && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            return count == 0; // 无这种牌时可打出
        }
    }

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlmpfs.png" ,
        AutoFramePath: GetFramePathByType());

    private string GetFramePathByType() 
    {
        // type is the constant Skill, so only the skill frame path is returned here.
        return type switch 
        { 
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png", 
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png", 
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png", 
            CardType.Curse => "res://EVREVEL/ui/kakuang/curse.png", 
            _ => "res://EVREVEL/ui/kakuang/attack.png" 
        }; 
    }

    public Mlmpfs() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) {}

    private void PlayMpfsSound()
    {
        // The sound is loaded on every call, and a file that fails to load just skips the sound.
        // The player node frees itself when playback finishes, so repeated casts do not leave
        // nodes behind.
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmpfs.mp3");
        if (stream == null) return;
        var player = new AudioStreamPlayer();
        player.Stream = stream;
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 1. 计算动态攻击次数（基础5次 + 每1点魔能1次）
        int currentMana = Owner.Creature.GetPowerAmount<Mlml>();
        // Mana is read before it is spent, so the full amount counts: with 3 Mlml this gives 5 + 3
        // = 8 hits.
        int totalHitCount = BaseHitCount + currentMana;

        // 2. 消耗全部现有魔能（若有）
        if (currentMana > 0)
        {
            // Applying the negative of the current amount brings Mlml down to zero.
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, -currentMana, Owner.Creature, this);
        }

        // 3. 获取所有存活敌人
        if (CombatState == null) return;
        // The enemies are snapshotted here, so the later beam effects aim at the same enemies
        // whose powers were removed.
        var allEnemies = CombatState.HittableEnemies.ToList();

        // 4. 移除所有敌人的所有能力
        foreach (var enemy in allEnemies)
        {
            // Powers are copied to a list first because removing them while iterating the live
            // collection would change it mid-loop. All of them are gone before any hit lands.
            var powers = enemy.Powers.ToList();
            foreach (var power in powers)
            {
                await PowerCmd.Remove(power);
            }
        }

        // 5. 执行动态次数的AOE攻击
        await DamageCmd.Attack(DamagePerHit)
            .WithHitCount(totalHitCount)
            .FromCard(this)
            .TargetingAllOpponents(CombatState)
            .BeforeDamage(async () =>
            {
                // The visuals run in the BeforeDamage callback: the cast animation, the sound and
                // a blue vignette, then one beam and one impact effect per snapshotted enemy.
                await CreatureCmd.TriggerAnim(Owner.Creature, "mfpz", Owner.Character.CastAnimDelay);
                PlayMpfsSound();
                var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
                if (vfx != null) NRun.Instance?.GlobalUi.AddChildSafely(vfx);
                foreach (var enemy in allEnemies)
                {
                    var beam = NHyperbeamVfx.Create(Owner.Creature, enemy);
                    if (beam != null) NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(beam);
                    var impact = NHyperbeamImpactVfx.Create(Owner.Creature, enemy);
                    if (impact != null) NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(impact);
                }
            })
            .WithHitFx("vfx/vfx_attack_blunt", null, "heavy_attack.mp3")
            .Execute(choiceContext);
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // The penalty for holding the card at turn end is 99 damage to the owner, with this card
        // as the source.
        await CreatureCmd.Damage(choiceContext, Owner.Creature, 99, DamageProps.cardNormal, this);
    }

    protected override void OnUpgrade() { }
}

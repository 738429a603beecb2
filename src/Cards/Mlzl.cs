/*
 * Defines a two-energy basic self-targeting skill that spends stacks of the Mlml power to heal its
 * owner. Its Mlml cost starts at three, is lowered by the owner's Mlxhtz amount and never drops
 * below zero. That cost is worked out in three places that must stay in step: the ManaCost and
 * HealAmount card variables, and GetActualManaCost, which IsPlayable and OnPlay use. IsPlayable
 * blocks the card when Mlml is short or an Mlcf card is in hand. OnPlay spends the cost, then
 * heals by the Mlml left, doubled when Mlfzjn is present.
 */
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlzl() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Mlml cost before the Mlxhtz reduction; every cost calculation in this class starts from it.
    /// </summary>
    private const int BaseManaCost = 3;

    /// <summary>
    /// Values shown in the card text. Both computed entries return a fallback when there is no card
    /// or no owning creature, so such previews show a cost of 3 and a heal of 0.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLZL-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLZL-EXTRA", "static_hover_tips"),
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            static (card, _) =>
            {
                if (card == null) return BaseManaCost;
                var creature = card.Owner?.Creature;
                if (creature == null) return BaseManaCost;
                int mlxhtzAmount = creature.GetPowerAmount<Powers.Mlxhtz>();
                // Example: Mlxhtz 1 gives 3 - 1 = 2, while Mlxhtz 5 gives -2, which Math.Max
                // clamps to 0.
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }
        ),
        ModCardVars.Computed(
            "HealAmount",
            0m,
            static (card, _) =>
            {
                if (card == null) return 0m;
                var creature = card.Owner?.Creature;
                if (creature == null) return 0m;

                int actualCost = BaseManaCost;
                int mlxhtzAmount = creature.GetPowerAmount<Mlxhtz>();
                if (mlxhtzAmount > 0)
                {
                    actualCost = Math.Max(0, BaseManaCost - mlxhtzAmount);
                }

                int mlmlAmount = creature.GetPowerAmount<Mlml>();
                // The preview heal is zero when the cost cannot be paid, matching IsPlayable,
                // which refuses the play in that case.
                if (mlmlAmount < actualCost) return 0m;

                // Mirrors OnPlay, where the heal is the Mlml left after paying. Example: Mlml 5
                // and Mlxhtz 1 give a cost of 2 and a heal of 3, or 6 with Mlfzjn.
                int baseHeal = mlmlAmount - actualCost;
                int healMultiplier = creature.HasPower<Mlfzjn>() ? 2 : 1;
                return baseHeal * healMultiplier;
            }
        )
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx, MyKeywords.Mljx];

    /// <summary>
    /// Live version of the ManaCost formula. It reads Owner.Creature without null checks, so it
    /// needs a card that has an owner with a creature.
    /// </summary>
    private int GetActualManaCost()
    {
        int mlxhtzAmount = Owner.Creature.GetPowerAmount<Powers.Mlxhtz>();
        return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
    }

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable) return false;

            // Any card in hand whose canonical keywords include Mlcf blocks this card whatever the
            // Mlml amount; cards with a null keyword list are skipped.
            var handPile = PileType.Hand.GetPile(Owner);
            int mlcfInHand = handPile.Cards.Count(card =>
                card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            if (mlcfInHand > 0) return false;

            int mlmlAmount = Owner.Creature.GetPowerAmount<Powers.Mlml>();
            // Equality is enough: paying the whole stack leaves zero and heals zero.
            return mlmlAmount >= GetActualManaCost();
        }
    }

    public override CardAssetProfile AssetProfile => new(
        CardPath: "res://EVREVEL/ui/cards/mlzl.png",
        FramePath: GetFramePathByType()
    );

    /// <summary>
    /// Because type is the constant Skill, this returns the skill frame; Power and unknown types
    /// fall back to that frame as well.
    /// </summary>
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    private void PlayCastSound()
    {
        // If the load returns null, no player is created and the play goes on silently.
        var soundStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
        if (soundStream != null)
        {
            var audioPlayer = new AudioStreamPlayer();
            audioPlayer.Stream = soundStream;
            // The player frees itself when playback ends, so repeated plays do not pile up nodes;
            // it is parented to the combat room only when one exists.
            audioPlayer.Finished += () => audioPlayer.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(audioPlayer);
            audioPlayer.Play();
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var owner = Owner.Creature;
        int actualCost = GetActualManaCost();
        int mlmlAmount = Owner.Creature.GetPowerAmount<Powers.Mlml>();

        // Cost and stack are read again at resolution, so Mlml can have changed since the
        // playability check; if it is now short, nothing below runs.
        if (mlmlAmount >= actualCost)
        {
            await CreatureCmd.TriggerAnim(
                Owner.Creature,
                "cast",
                Owner.Character.CastAnimDelay
            );
            PlayCastSound();

            // 先消耗麻力
            await PowerCmd.Apply<Mlml>(
                choiceContext,
                Owner.Creature,
                -actualCost,
                Owner.Creature,
                this
            );

            // 重新获取麻力数量（消耗后）
            int remainingMl = Owner.Creature.GetPowerAmount<Powers.Mlml>();

            // 计算回血（消耗后的麻力剩余数）
            int healAmount = remainingMl;

            // 如果有多重麻力，回血翻倍
            if (Owner.Creature.HasPower<Mlfzjn>())
            {
                // With Mlfzjn, Mlml 4 left after paying heals 8.
                healAmount = remainingMl * 2;
            }

            // The green impact effect spawns only when the owner has a node in the current combat
            // room; the heal below happens either way.
            var room = NCombatRoom.Instance;
            var characterNode = room?.GetCreatureNode(owner);
            if (characterNode != null)
            {
                var vfx = NGaseousImpactVfx.Create(characterNode.VfxSpawnPosition, new Godot.Color("44ff44"));
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
                vfx = null;

            }


            // Uses the post-spend amount, so Mlml 3 against a cost of 3 heals 0.
            await CreatureCmd.Heal(Owner.Creature, healAmount, true);
        }
    }

    protected override void OnUpgrade()
    {
        // Lowers only the energy cost, from 2 to 1; the Mlml cost and the heal formula stay the
        // same.
        EnergyCost.UpgradeBy(-1);
    }
}

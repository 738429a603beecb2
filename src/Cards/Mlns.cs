/*
 * A one-cost skill that spends a fixed amount, 5 or 7 after upgrade, first on removing the owner's
 * Mlyq and then on Mlml with whatever is left. The CurseConsume variable predicts for the card
 * text how much Mlyq will be removed. IsPlayable blocks play while any Mlcf card is in hand. The
 * private _manaGainBase drives the actual play and the Mlxh variable drives the text, and
 * OnUpgrade changes both together.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlns : ModCardTemplate
{
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new MlxhVar(_manaGainBase), // 基础5魔能（升级+2）
        ModCardVars.Computed("CurseConsume", 0m, (card, _) => GetCurseConsume(card)),
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Mltx, MyKeywords.Mljx };

    protected override bool IsPlayable
    {
        get
        {
            // Any card in hand whose canonical keywords include Mlcf makes this card unplayable.
            // Its own keywords lack Mlcf, so it does not block itself.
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
        "res://EVREVEL/ui/cards/mlns.png" ,
        AutoFramePath: GetFramePathByType()
    );
    
    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Curse => "res://EVREVEL/ui/kakuang/curse.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }

    public Mlns() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) {}
    
    /// <summary>
    /// This is the amount OnPlay uses. It has to match the Mlxh variable's base value, and
    /// OnUpgrade keeps the two in step.
    /// </summary>
    private int _manaGainBase = 5; // 升级后改为7

    /// <summary>
    /// 计算当前实际会消耗的诅咒层数（用于动态描述）
    /// </summary>
    private decimal GetCurseConsume(CardModel? card)
    {
        // Returns zero when there is no card or owner creature. Otherwise it returns min(Mlyq,
        // gain): with 3 Mlyq and a base of 5 it shows 3, and with 9 Mlyq it shows 5, matching what
        // OnPlay removes.
        if (card == null) return 0m;
        Creature? owner = card.Owner?.Creature;
        if (owner == null) return 0m;
        // 升级前默认5点魔能，升级后7点
        int manaGain = (int)card.DynamicVars["EVREVEL-Mlxh"].BaseValue;
        int curse = owner.GetPowerAmount<Mlyq>();
        return Math.Min(curse, manaGain);
    }

    // 播放施法音效
    private void PlayCastSound()
    {
        // The file is loaded on each call, and the sound is skipped if loading fails. The player
        // frees itself after it finishes.
        var stream = Godot.GD.Load<Godot.AudioStreamMP3>("res://EVREVEL/sounds/mlfangyu.mp3");
        if (stream == null) return;
        var player = new Godot.AudioStreamPlayer();
        player.Stream = stream;
        player.Finished += () => player.QueueFree();
        MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);
        PlayCastSound();

        int currentCurse = Owner.Creature.GetPowerAmount<Mlyq>();
        // Example: with 3 Mlyq and a base of 5, play removes 3 Mlyq and then grants 2 Mlml. With 6
        // Mlyq it removes 5 and grants none.
        int manaToGain = _manaGainBase; // 获得5或7魔能

        // 优先消耗魔能以首先移除掉诅咒层数消耗
        if (currentCurse > 0)
        {
            // This is positive whenever currentCurse is, since manaToGain starts at 5 or 7.
            int curseToRemove = Math.Min(currentCurse, manaToGain);
            if (curseToRemove > 0)
            {
                await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, -curseToRemove, Owner.Creature, this);
                // Whatever was spent on removing Mlyq no longer turns into Mlml.
                manaToGain -= curseToRemove; // 剩余魔能获得量
            }
        }

        // 为自己添加魔能（如果还有剩余）
        if (manaToGain > 0)
        {
            // This is skipped when the whole amount went to Mlyq, so no zero-stack Mlml is ever
            // applied.
            await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, manaToGain, Owner.Creature, this);
        }
    }

    protected override void OnUpgrade()
    {
        // Both the field and the dynamic variable change, so the effect when played and the number
        // shown on the card both become 7.
        _manaGainBase = 7;
        DynamicVars["EVREVEL-Mlxh"].BaseValue = _manaGainBase;
    }
}

/*
 * A zero-cost curse that Mlcs05 places in the discard pile. Playing it applies +2 Mlml and then +3
 * Mlyq. Each time its turn-end-in-hand effect runs, it applies 1 Mlnl1. Unlike Mlcs05, it has no
 * IsPlayable override, no Mlxhtz adjustment and no sounds.
 */
using Godot;
using MegaCrit.Sts2.Core.AssetManagement;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;


namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlcs05ys() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 0;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Status;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = false;

    /// <summary>
    /// The amount is positive, so this card raises Mlml rather than draining it; MlxhVar shows the
    /// same 2.
    /// </summary>
    private const int ManaIncrease = 2;
    private const int CurseIncrease = 3;
    private const int Mlnl1Increase = 1;

    /// <summary>
    /// Enables the OnTurnEndInHand hook below.
    /// </summary>
    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new MlxhVar(ManaIncrease)
    ];

    /// <summary>
    /// Exhaust and Retain only, without the Mlcf keyword that the other curses here carry.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => [CardKeyword.Exhaust, CardKeyword.Retain];

    public override CardAssetProfile AssetProfile => new(
        "res://EVREVEL/ui/cards/mlcs05ys.png",
        null,
        "res://EVREVEL/ui/kakuang/cscfk.png",
        "res://EVREVEL/ui/kakuang/cscfkhf.png",
        null,
        null,
        null,
        "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    /// <summary>
    /// Mlml is applied before Mlyq; neither amount is clamped or adjusted by other powers in this
    /// method.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 获得2法力
        await PowerCmd.Apply<Mlml>(choiceContext, Owner.Creature, ManaIncrease, Owner.Creature, this);

        // 获得3层"回合结束减盾"
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseIncrease, Owner.Creature, this);
    }

    // 回合结束时获得1牛马
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // "获得1层牛马"
        await PowerCmd.Apply<Mlnl1>(choiceContext, Owner.Creature, Mlnl1Increase, Owner.Creature, this);
    }

    /// <summary>
    /// Empty; this class declares no MaxUpgradeLevel override.
    /// </summary>
    protected override void OnUpgrade()
    {
    }
}

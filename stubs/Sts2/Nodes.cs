// Stand-in for the card game's API (MegaCrit.Sts2.*), written from EVREVEL's calls: the game's scene
// nodes. Nothing renders: the room and run singletons stay null, as in the game's test mode, and the
// effect factories hand back plain nodes.
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;

namespace MegaCrit.Sts2.Core.Nodes
{
    public class NGlobalUi : Control;

    public class NRun : Control
    {
        public static NRun? Instance => null;
        public NGlobalUi GlobalUi { get; } = new();
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Rooms
{
    using MegaCrit.Sts2.Core.Nodes.Combat;

    public class NCombatRoom : Control
    {
        public static NCombatRoom? Instance => null;
        public Control CombatVfxContainer { get; } = new();
        public NCreature? GetCreatureNode(Creature? creature) => null;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Combat
{
    public class NCreature : Control
    {
        public Vector2 VfxSpawnPosition => GlobalPosition;
        public void ScaleTo(float size, double duration) { }
    }

    public class NCreatureVisuals : Node2D;
    public class NEnergyCounter : Control;
}

namespace MegaCrit.Sts2.Core.Nodes.Vfx
{
    /// <summary>Effect nodes: <c>Create</c> takes the mod's arguments and returns a plain node.</summary>
    public class NGaseousImpactVfx : Node2D { public static NGaseousImpactVfx Create(params object?[] args) => new(); }
    public class NSmokyVignetteVfx : Control { public static NSmokyVignetteVfx Create(params object?[] args) => new(); }
    public class NShivThrowVfx : Node2D { public static NShivThrowVfx Create(params object?[] args) => new(); }
    public class NSplashVfx : Node2D { public static NSplashVfx Create(params object?[] args) => new(); }
    public class NHorizontalLinesVfx : GpuParticles2D { public static NHorizontalLinesVfx Create(params object?[] args) => new(); }
    public class NPoisonImpactVfx : Node2D { public static NPoisonImpactVfx Create(params object?[] args) => new(); }
    public class NHyperbeamVfx : Node2D { public static NHyperbeamVfx Create(params object?[] args) => new(); }
    public class NHyperbeamImpactVfx : Node2D { public static NHyperbeamImpactVfx Create(params object?[] args) => new(); }
    public class NFireBurningVfx : Node2D { public static NFireBurningVfx Create(params object?[] args) => new(); }

    public class NGroundFireVfx : Node2D
    {
        public static IEnumerable<string> AssetPaths => [];
        public static NGroundFireVfx Create(params object?[] args) => new();
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Vfx.Cards
{
    public class NBolasVfx : Node2D { public static NBolasVfx Create(params object?[] args) => new(); }
}

// Stand-in for the Godot engine's C# API (GodotSharp): only the members EVREVEL and the game stand-in use.
// Nothing renders or plays. Written from the mod's calls: tweens accept their setup and never run
// (no property changes, callbacks never called, Finished never raised).

namespace Godot;

/// <summary>A property animation. Every method is a no-op returning an object so that call chains compile.</summary>
public class Tween : GodotObject
{
    /// <summary>Easing curve shapes.</summary>
    public enum TransitionType
    {
        Linear,
        Sine,
        Quint,
        Quart,
        Quad,
        Expo,
        Elastic,
        Cubic,
        Circ,
        Bounce,
        Back,
        Spring,
    }

    /// <summary>Which end of the curve the easing applies to.</summary>
    public enum EaseType
    {
        In,
        Out,
        InOut,
        OutIn,
    }

    private bool _killed;

#pragma warning disable CS0067 // never raised: tweens never run
    /// <summary>Raised when the tween ends; never raised here.</summary>
    public event Action? Finished;
#pragma warning restore CS0067

    /// <summary>Would animate <paramref name="property"/> of <paramref name="object"/> to <paramref name="finalVal"/>; does nothing.</summary>
    public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) => new();

    /// <summary>Would call <paramref name="callback"/> when reached; never calls it.</summary>
    public CallbackTweener TweenCallback(Callable callback) => new();

    /// <summary>Would wait <paramref name="time"/> seconds; does nothing.</summary>
    public IntervalTweener TweenInterval(double time) => new();

    public Tween SetParallel(bool parallel = true) => this;
    public Tween Parallel() => this;
    public Tween Chain() => this;
    public Tween SetEase(EaseType ease) => this;
    public Tween SetTrans(TransitionType trans) => this;
    public Tween SetLoops(int loops = 0) => this;

    public void Play() { }
    public void Pause() { }
    public void Stop() { }

    /// <summary>Invalidates the tween.</summary>
    public void Kill() => _killed = true;

    /// <summary>True until <see cref="Kill"/>.</summary>
    public bool IsValid() => !_killed;

    /// <summary>Always false: nothing runs.</summary>
    public bool IsRunning() => false;
}

/// <summary>Base of the steps a <see cref="Tween"/> is made of.</summary>
public abstract class Tweener : GodotObject
{
}

/// <summary>A property-animation step; setters return this.</summary>
public class PropertyTweener : Tweener
{
    public PropertyTweener SetEase(Tween.EaseType ease) => this;
    public PropertyTweener SetTrans(Tween.TransitionType trans) => this;
    public PropertyTweener SetDelay(double delay) => this;
    public PropertyTweener From(Variant value) => this;
    public PropertyTweener FromCurrent() => this;
    public PropertyTweener AsRelative() => this;
}

/// <summary>A callback step; setters return this.</summary>
public class CallbackTweener : Tweener
{
    public CallbackTweener SetDelay(double delay) => this;
}

/// <summary>A waiting step.</summary>
public class IntervalTweener : Tweener
{
}

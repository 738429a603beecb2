// Stand-in for the Godot engine's C# API (GodotSharp): only the members EVREVEL and the game stand-in use.
// Nothing renders or plays. Written from the mod's calls.

namespace Godot;

/// <summary>Base of every engine object. Here it only tracks whether it has been freed.</summary>
public class GodotObject
{
    private bool _freed;

    /// <summary>True when <paramref name="instance"/> is not null and has not been freed.</summary>
    public static bool IsInstanceValid(GodotObject? instance) => instance is not null && !instance._freed;

    /// <summary>Frees the object at once.</summary>
    public void Free() => OnFree();

    /// <summary>Marks the object freed; nodes also leave their parent and free their children.</summary>
    private protected virtual void OnFree() => _freed = true;
}

/// <summary>Global engine functions. Nothing loads here: there are no resources.</summary>
public static class GD
{
    /// <summary>Always null: the stand-in has no resource files.</summary>
    public static T? Load<T>(string path) where T : class => null;

    /// <summary>Always null: the stand-in has no resource files.</summary>
    public static Resource? Load(string path) => null;

    public static void Print(params object?[] what) => Console.WriteLine(string.Concat(what));

    public static void PushWarning(params object?[] what) => Console.Error.WriteLine("WARNING: " + string.Concat(what));

    public static void PushError(params object?[] what) => Console.Error.WriteLine("ERROR: " + string.Concat(what));
}

/// <summary>Names the script file a C# node class comes from (used by the engine's script bridge).</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class ScriptPathAttribute : Attribute
{
    public ScriptPathAttribute(string path) => Path = path;

    public string Path { get; }
}

/// <summary>An interned engine name; converts to and from <see cref="string"/>.</summary>
public sealed class StringName : IEquatable<StringName>
{
    public StringName(string name) => Value = name ?? string.Empty;

    private string Value { get; }

    public static implicit operator StringName(string from) => new(from);

    public static implicit operator string(StringName? from) => from?.Value ?? string.Empty;

    public bool Equals(StringName? other) => other is not null && Value == other.Value;
    public override bool Equals(object? obj) => obj is StringName other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public static bool operator ==(StringName? left, StringName? right) => left?.Value == right?.Value;
    public static bool operator !=(StringName? left, StringName? right) => !(left == right);
    public override string ToString() => Value;
}

/// <summary>A path to a node or property (e.g. "color:a"); converts from <see cref="string"/>.</summary>
public sealed class NodePath
{
    public NodePath(string path) => Path = path ?? string.Empty;

    private string Path { get; }

    public static implicit operator NodePath(string from) => new(from);

    public static implicit operator string(NodePath? from) => from?.Path ?? string.Empty;

    public override bool Equals(object? obj) => obj is NodePath other && Path == other.Path;
    public override int GetHashCode() => Path.GetHashCode();
    public override string ToString() => Path;
}

/// <summary>A dynamically typed engine value; holds the boxed value in <see cref="Obj"/>.</summary>
public readonly struct Variant
{
    private Variant(object? obj) => Obj = obj;

    /// <summary>The held value (null for an empty Variant).</summary>
    public object? Obj { get; }

    /// <summary>The held value cast to <typeparamref name="T"/>.</summary>
    public T As<T>() => Obj is T t ? t : (T)Convert.ChangeType(Obj, typeof(T))!;

    public static implicit operator Variant(bool from) => new(from);
    public static implicit operator Variant(int from) => new(from);
    public static implicit operator Variant(long from) => new(from);
    public static implicit operator Variant(float from) => new(from);
    public static implicit operator Variant(double from) => new(from);
    public static implicit operator Variant(string from) => new(from);
    public static implicit operator Variant(Color from) => new(from);
    public static implicit operator Variant(Vector2 from) => new(from);
    public static implicit operator Variant(GodotObject from) => new(from);

    public override string ToString() => Obj?.ToString() ?? "<null>";
}

/// <summary>A reference to a method; here it wraps a C# delegate.</summary>
public readonly struct Callable
{
    private Callable(Action action) => Delegate = action;

    /// <summary>The wrapped delegate.</summary>
    public Action? Delegate { get; }

    public static Callable From(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        return new Callable(action);
    }

    /// <summary>Runs the wrapped delegate now.</summary>
    public void Call() => Delegate?.Invoke();
}

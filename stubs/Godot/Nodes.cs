// Stand-in for the Godot engine's C# API (GodotSharp): only the members EVREVEL and the game
// stand-in use, written from the mod's calls. Nothing renders or plays: nodes are plain objects
// holding their children, GD.Load finds nothing, tweens and players do nothing.
namespace Godot;

public static class GD
{
    /// <summary>No resources ship here: every load returns null.</summary>
    public static T? Load<T>(string path) where T : class => null;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ScriptPathAttribute(string path) : Attribute
{
    public string Path { get; } = path;
}

public readonly struct Callable
{
    private Callable(Action action) => Delegate = action;

    public Action? Delegate { get; }

    public static Callable From(Action action) => new(action);
}

public class GodotObject
{
    public void Free() { }
}

public class Resource : GodotObject;
public class AudioStream : Resource;
public class AudioStreamMP3 : AudioStream;
public class AudioStreamWav : AudioStream;
public class Shader : Resource;
public class Material : Resource;

public class ShaderMaterial : Material
{
    public Shader? Shader { get; set; }
}

public class PackedScene : Resource
{
    public Node? Instantiate() => null;
    public T? Instantiate<T>() where T : class => null;
}

public class Node : GodotObject
{
    private readonly List<Node> _children = [];
    private Node? _parent;

    public void AddChild(Node node)
    {
        node._parent?._children.Remove(node);
        _children.Add(node);
        node._parent = this;
    }

    /// <summary>
    /// The game's helper for adding effect nodes: a null child is skipped. Kept on Node here so every
    /// caller finds it with or without the game's helper namespace.
    /// </summary>
    public void AddChildSafely(Node? child)
    {
        if (child != null) AddChild(child);
    }

    /// <summary>No scene tree runs here.</summary>
    public bool IsInsideTree() => false;

    /// <summary>No scene tree runs here, so no node has a viewport.</summary>
    public Viewport? GetViewport() => null;

    public Tween CreateTween() => new();

    /// <summary>Frees at once: there is no frame loop to wait for.</summary>
    public void QueueFree() => _parent?._children.Remove(this);
}

public class Viewport : Node
{
    public Rect2 GetVisibleRect() => new(Vector2.Zero, new Vector2(1920f, 1080f));
}

public class CanvasItem : Node
{
    public Color Modulate { get; set; } = Colors.White;
}

public class Node2D : CanvasItem
{
    public Vector2 Scale { get; set; } = Vector2.One;
}

public class GpuParticles2D : Node2D;

public class Control : CanvasItem
{
    [Flags]
    public enum SizeFlags { ShrinkBegin = 0, Fill = 1, Expand = 2, ExpandFill = 3 }

    public enum MouseFilterEnum { Stop, Pass, Ignore }

    public Vector2 Size { get; set; }
    public Vector2 GlobalPosition { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    public SizeFlags SizeFlagsHorizontal { get; set; }
    public SizeFlags SizeFlagsVertical { get; set; }
    public MouseFilterEnum MouseFilter { get; set; }
}

public class ColorRect : Control
{
    public Color Color { get; set; } = Colors.White;
}

public class AudioStreamPlayer : Node
{
    public AudioStream? Stream { get; set; }

    /// <summary>Never raised: nothing plays.</summary>
    public event Action? Finished { add { } remove { } }

    public void Play(float fromPosition = 0f) { }
}

/// <summary>A tween that takes its setup and never runs.</summary>
public class Tween : GodotObject
{
    public Tween TweenProperty(GodotObject target, string property, float finalValue, double duration) => this;
    public Tween TweenCallback(Callable callback) => this;
}

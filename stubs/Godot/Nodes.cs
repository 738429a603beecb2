// Stand-in for the Godot engine's C# API (GodotSharp): only the members EVREVEL and the game stand-in use.
// Nothing renders or plays. Written from the mod's calls: nodes are plain objects holding their children in a list.

namespace Godot;

/// <summary>
/// A scene-tree node. Children are kept in a list. A node is "inside the tree" when its chain of parents
/// reaches the <see cref="SceneTree.Root"/> of a <see cref="SceneTree"/>; entering calls <see cref="_EnterTree"/>
/// and, the first time, <see cref="_Ready"/>; leaving calls <see cref="_ExitTree"/>.
/// </summary>
public class Node : GodotObject
{
    private readonly List<Node> _children = new();
    private Node? _parent;
    private SceneTree? _rootOf;
    private bool _ready;
    private bool _queuedForDeletion;
    private StringName? _name;

    /// <summary>The node's name; defaults to its class name.</summary>
    public StringName Name
    {
        get => _name ??= GetType().Name;
        set => _name = value;
    }

    /// <summary>Called when the node enters the tree.</summary>
    public virtual void _EnterTree() { }

    /// <summary>Called once, the first time the node (and its children) have entered the tree.</summary>
    public virtual void _Ready() { }

    /// <summary>Called when the node leaves the tree.</summary>
    public virtual void _ExitTree() { }

    /// <summary>
    /// The game's helper for adding effect nodes: a null child is skipped. Kept on Node here so every
    /// caller finds it with or without the game's helper namespace.
    /// </summary>
    public void AddChildSafely(Node? child)
    {
        if (child != null) AddChild(child);
    }

    /// <summary>Appends <paramref name="node"/> to the children. A node that already has a parent is refused (error printed).</summary>
    public void AddChild(Node node, bool forceReadableName = false)
    {
        ArgumentNullException.ThrowIfNull(node);
        if (node._parent is not null || node == this || node._rootOf is not null)
        {
            GD.PushError($"Can't add child '{node.Name}' to '{Name}': it already has a parent or is a root.");
            return;
        }

        _children.Add(node);
        node._parent = this;
        if (IsInsideTree())
        {
            node.PropagateEnter();
        }
    }

    /// <summary>Removes <paramref name="node"/> from the children (error printed if it is not a child).</summary>
    public void RemoveChild(Node node)
    {
        ArgumentNullException.ThrowIfNull(node);
        if (node._parent != this)
        {
            GD.PushError($"Can't remove '{node.Name}': it is not a child of '{Name}'.");
            return;
        }

        var wasInside = node.IsInsideTree();
        _children.Remove(node);
        node._parent = null;
        if (wasInside)
        {
            node.PropagateExit();
        }
    }

    /// <summary>A snapshot of the children, in order.</summary>
    public IReadOnlyList<Node> GetChildren() => _children.ToArray();

    public int GetChildCount() => _children.Count;

    public Node GetChild(int idx) => _children[idx < 0 ? _children.Count + idx : idx];

    public Node? GetParent() => _parent;

    public bool IsInsideTree() => GetTree() is not null;

    /// <summary>The tree whose root this node descends from, or null outside a tree.</summary>
    public SceneTree? GetTree()
    {
        var n = this;
        while (n._parent is not null)
        {
            n = n._parent;
        }

        return n._rootOf;
    }

    /// <summary>The nearest <see cref="Viewport"/> among this node and its ancestors, or null (e.g. outside a tree).</summary>
    public Viewport? GetViewport()
    {
        for (var n = this; n is not null; n = n._parent)
        {
            if (n is Viewport v)
            {
                return v;
            }
        }

        return null;
    }

    /// <summary>A new tween that does nothing (nothing animates here).</summary>
    public Tween CreateTween() => new();

    /// <summary>
    /// Frees the node now (there is no frame loop to defer to): it leaves its parent, its children are freed,
    /// and <see cref="GodotObject.IsInstanceValid"/> turns false.
    /// </summary>
    public void QueueFree()
    {
        _queuedForDeletion = true;
        Free();
    }

    public bool IsQueuedForDeletion() => _queuedForDeletion;

    private protected override void OnFree()
    {
        _parent?.RemoveChild(this);
        foreach (var child in _children.ToArray())
        {
            child.Free();
        }

        base.OnFree();
    }

    internal void MakeRoot(SceneTree tree)
    {
        _rootOf = tree;
        PropagateEnter();
    }

    private void PropagateEnter()
    {
        _EnterTree();
        foreach (var child in _children.ToArray())
        {
            child.PropagateEnter();
        }

        if (!_ready)
        {
            _ready = true;
            _Ready();
        }
    }

    private void PropagateExit()
    {
        foreach (var child in _children.ToArray())
        {
            child.PropagateExit();
        }

        _ExitTree();
    }

    public override string ToString() => $"{Name}:<{GetType().Name}>";
}

/// <summary>The tree of live nodes: owns a <see cref="Root"/> viewport; nodes under it are inside the tree.</summary>
public class SceneTree : GodotObject
{
    public SceneTree()
    {
        Root = new Viewport { Name = "root" };
        Root.MakeRoot(this);
    }

    public Viewport Root { get; }

    public Tween CreateTween() => new();
}

/// <summary>A render target. Here only its visible size (default 1920x1080).</summary>
public class Viewport : Node
{
    /// <summary>Stand-in only: the size <see cref="GetVisibleRect"/> reports.</summary>
    public Vector2 VisibleSize { get; set; } = new(1920f, 1080f);

    public Rect2 GetVisibleRect() => new(Vector2.Zero, VisibleSize);
}

/// <summary>A drawable node: colour modulation, visibility and draw order.</summary>
public class CanvasItem : Node
{
    public Color Modulate { get; set; } = Colors.White;
    public Color SelfModulate { get; set; } = Colors.White;
    public bool Visible { get; set; } = true;
    public int ZIndex { get; set; }

    public void Show() => Visible = true;
    public void Hide() => Visible = false;

    /// <summary>Global position of a 2D/Control parent, zero otherwise (translation only).</summary>
    private protected Vector2 ParentGlobalPosition() => GetParent() switch
    {
        Node2D n => n.GlobalPosition,
        Control c => c.GlobalPosition,
        _ => Vector2.Zero,
    };
}

/// <summary>A 2D game-world node.</summary>
public class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    public float Rotation { get; set; }

    /// <summary>Parent's global position plus <see cref="Position"/> (scale and rotation ignored).</summary>
    public Vector2 GlobalPosition
    {
        get => ParentGlobalPosition() + Position;
        set => Position = value - ParentGlobalPosition();
    }
}

/// <summary>A 2D particle emitter. Nothing is emitted here.</summary>
public class GpuParticles2D : Node2D
{
    public bool Emitting { get; set; } = true;
    public bool OneShot { get; set; }
    public int Amount { get; set; } = 8;
    public double Lifetime { get; set; } = 1.0;

    public void Restart() => Emitting = true;
}

/// <summary>A UI node with a rectangle, size flags and mouse filter.</summary>
public class Control : CanvasItem
{
    /// <summary>How a control grows inside a container.</summary>
    [Flags]
    public enum SizeFlags
    {
        ShrinkBegin = 0,
        Fill = 1,
        Expand = 2,
        ExpandFill = 3,
        ShrinkCenter = 4,
        ShrinkEnd = 8,
    }

    /// <summary>Whether the control takes, passes on or ignores mouse events.</summary>
    public enum MouseFilterEnum
    {
        Stop = 0,
        Pass = 1,
        Ignore = 2,
    }

    /// <summary>Anchor presets for <see cref="SetAnchorsPreset"/>.</summary>
    public enum LayoutPreset
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3,
        CenterLeft = 4,
        CenterTop = 5,
        CenterRight = 6,
        CenterBottom = 7,
        Center = 8,
        LeftWide = 9,
        TopWide = 10,
        RightWide = 11,
        BottomWide = 12,
        VcenterWide = 13,
        HcenterWide = 14,
        FullRect = 15,
    }

    public Vector2 Position { get; set; }
    public Vector2 Size { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    public float Rotation { get; set; }
    public Vector2 PivotOffset { get; set; }
    public SizeFlags SizeFlagsHorizontal { get; set; } = SizeFlags.Fill;
    public SizeFlags SizeFlagsVertical { get; set; } = SizeFlags.Fill;
    public MouseFilterEnum MouseFilter { get; set; } = MouseFilterEnum.Stop;

    /// <summary>Parent's global position plus <see cref="Position"/> (scale and rotation ignored).</summary>
    public Vector2 GlobalPosition
    {
        get => ParentGlobalPosition() + Position;
        set => Position = value - ParentGlobalPosition();
    }

    /// <summary>No layout happens here; the preset is ignored.</summary>
    public void SetAnchorsPreset(LayoutPreset preset, bool keepOffsets = false) { }
}

/// <summary>A control that fills its rectangle with <see cref="Color"/>.</summary>
public class ColorRect : Control
{
    public Color Color { get; set; } = Colors.White;
}

/// <summary>Plays an <see cref="AudioStream"/>. Here nothing sounds: <see cref="Play"/> does nothing and <see cref="Finished"/> never fires.</summary>
public class AudioStreamPlayer : Node
{
    public AudioStream? Stream { get; set; }
    public float VolumeDb { get; set; }
    public float PitchScale { get; set; } = 1f;
    public StringName Bus { get; set; } = "Master";

    /// <summary>Always false: nothing plays.</summary>
    public bool Playing => false;

#pragma warning disable CS0067 // never raised: nothing plays
    /// <summary>Raised when playback ends; never raised here.</summary>
    public event Action? Finished;
#pragma warning restore CS0067

    /// <summary>Does nothing.</summary>
    public void Play(float fromPosition = 0f) { }

    public void Stop() { }
}

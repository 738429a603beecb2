// Stand-in for the Godot engine's C# API (GodotSharp): only the members EVREVEL and the game stand-in use.
// Nothing renders or plays. Written from the mod's calls: resources are empty data holders.

namespace Godot;

/// <summary>Base of loadable data (sounds, scenes, materials, textures).</summary>
public class Resource : GodotObject
{
    /// <summary>The path the resource was loaded from ("" when made in code).</summary>
    public string ResourcePath { get; set; } = string.Empty;
}

/// <summary>Base of sound data.</summary>
public class AudioStream : Resource
{
}

/// <summary>MP3 sound data.</summary>
public class AudioStreamMP3 : AudioStream
{
}

/// <summary>WAV sound data.</summary>
public class AudioStreamWav : AudioStream
{
}

/// <summary>A saved scene. Holds no nodes here, so instancing gives null.</summary>
public class PackedScene : Resource
{
    /// <summary>Always null: the stand-in has no scene contents.</summary>
    public Node? Instantiate() => null;

    /// <summary>Always null: the stand-in has no scene contents.</summary>
    public T? Instantiate<T>() where T : class => null;
}

/// <summary>An image resource. Has no pixels here.</summary>
public class Texture2D : Resource
{
}

/// <summary>Shader program source.</summary>
public class Shader : Resource
{
    public string Code { get; set; } = string.Empty;
}

/// <summary>Base of materials.</summary>
public class Material : Resource
{
}

/// <summary>A material driven by a <see cref="Shader"/>; its parameters are stored and can be read back.</summary>
public class ShaderMaterial : Material
{
    private readonly Dictionary<string, Variant> _parameters = new();

    public Shader? Shader { get; set; }

    public void SetShaderParameter(StringName param, Variant value) => _parameters[param] = value;

    /// <summary>The value last set for <paramref name="param"/>, or an empty Variant.</summary>
    public Variant GetShaderParameter(StringName param) =>
        _parameters.TryGetValue(param, out var value) ? value : default;
}

/*
 * Marker and value attributes for entity classes. Entity.InitParams reads them by reflection on
 * the runtime type, ignoring inheritance, into per-instance flags and floats, so each subclass
 * must carry its own set.
 */
using System;
using UnityEngine;

public sealed class AgentAttribute : Attribute {}

public sealed class OnlyOneAttribute : Attribute {}

public sealed class PlatformAttribute : Attribute {}

public sealed class BlocksLightAttribute : Attribute {}

public sealed class MovementBarrierAttribute : Attribute {}

public sealed class BeamPushesAttribute : Attribute {}

public sealed class PushesBeamAttribute : Attribute {}

public sealed class HeightAttribute : FloatAttribute {
    public HeightAttribute(float param)
        : base(param) {}
}

public sealed class RadiusAttribute : FloatAttribute {
    public RadiusAttribute(float param)
        : base(param) {}
}

public sealed class DrawColorAttribute : Attribute {
    public readonly Color param;

    /// <summary>
    /// Channels are given as 0–255 integers and divided by 255, so 255 becomes 1.0 and 51 becomes
    /// 0.2; alpha is passed through already in the 0–1 range.
    /// </summary>
    public DrawColorAttribute(int r, int g, int b, float a = 1.0f)
        => param = new Color(
                (float) r / 255,
                (float) g / 255,
                (float) b / 255, a);
}

public abstract class FloatAttribute : Attribute {
    public readonly float param;

    protected FloatAttribute(float param)
        => this.param = param;
}

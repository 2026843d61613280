// Stand-in for Godot's 2D physics: bodies move without collision response; areas overlap as circles.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;

namespace Godot;

public class Shape2D : Resource { }

public class CircleShape2D : Shape2D
{
    public float Radius { get; set; } = 10;
}

public class CollisionShape2D : Node2D
{
    public Shape2D Shape { get; set; }
}

public class KinematicCollision2D { }

public class PhysicsBody2D : Node2D
{
    public KinematicCollision2D MoveAndCollide(Vector2 motion, bool testOnly = false, float safeMargin = 0.08f, bool recoveryAsCollision = false)
    {
        if (!testOnly) Position += motion;
        return null;
    }
}

public class CharacterBody2D : PhysicsBody2D
{
    public Vector2 Velocity { get; set; }

    public bool MoveAndSlide()
    {
        Position += Velocity * (float)SceneTree.FrameTime;
        return false;
    }
}

public class AnimatableBody2D : PhysicsBody2D { }

public class Area2D : Node2D
{
    public event Action<Node2D> BodyEntered;
    private HashSet<Node2D> _bodies = [];
    private Circle _circle;
    private List<Circle> _areas = [];

    public Array<Area2D> GetOverlappingAreas() => new(_areas.Where(_circle.Touches).Select(c => (Area2D)c.Node));

    internal void Scan(Circle circle, List<Circle> bodies, List<Circle> areas)
    {
        (_circle, _areas) = (circle, areas);
        // Collision layers and masks are not checked, so every body counts, whereas Godot reports
        // only bodies whose layer the area's mask includes.
        var touching = bodies.Where(circle.Touches).Select(c => c.Node).ToHashSet();
        var entered = touching.Where(body => !_bodies.Contains(body)).ToList();
        _bodies = touching;
        entered.ForEach(body => BodyEntered?.Invoke(body));
    }

    // Radius of the first CollisionShape2D child's circle, else 8.
    internal static Circle Circle(Node node) => new((Node2D)node, ((Node2D)node).GlobalPosition,
        node.Children.OfType<CollisionShape2D>().FirstOrDefault()?.Shape is CircleShape2D circle ? circle.Radius : 8);
}

internal record struct Circle(Node2D Node, Vector2 Centre, float Radius)
{
    public readonly bool Touches(Circle other) =>
        other.Node != Node && (other.Centre - Centre).LengthSquared() < (Radius + other.Radius) * (Radius + other.Radius);
}

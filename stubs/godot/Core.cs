// Stand-in for Godot's core types (Vector2, Mathf, GD, resources, Array<T>, attributes) and resource loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Godot.Bridge;

namespace Godot
{
    public struct Vector2(float x, float y)
    {
        public float X = x;
        public float Y = y;

        public static Vector2 Zero => new(0, 0);
        public static Vector2 Right => new(1, 0);

        public static Vector2 FromAngle(float angle) => new(MathF.Cos(angle), MathF.Sin(angle));
        public readonly float Angle() => MathF.Atan2(Y, X);
        public readonly float LengthSquared() => X * X + Y * Y;
        public readonly float Length() => MathF.Sqrt(LengthSquared());
        public readonly Vector2 Normalized() => LengthSquared() == 0 ? this : this * (1 / Length());
        public readonly Vector2 DirectionTo(Vector2 to) => (to - this).Normalized();

        public readonly Vector2 Rotated(float angle) => new(
            X * MathF.Cos(angle) - Y * MathF.Sin(angle),
            X * MathF.Sin(angle) + Y * MathF.Cos(angle));

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new(a.X / b.X, a.Y / b.Y);
        public static Vector2 operator *(Vector2 v, float s) => new(v.X * s, v.Y * s);
    }

    public static class Mathf
    {
        public const float Tau = MathF.Tau;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class GlobalClassAttribute : Attribute { }

    public class Resource { }

    public class Texture2D : Resource { }

    // Sampled by straight lines between its points.
    public class Curve : Resource
    {
        internal readonly List<Vector2> Points = [];

        /// <summary>
        /// Point tangents are neither stored nor used here, whereas Godot's Curve bends between
        /// points along them.
        /// </summary>
        public float Sample(float offset)
        {
            if (Points.Count == 0) return 0;
            if (offset <= Points[0].X) return Points[0].Y;
            for (var i = 1; i < Points.Count; i++)
            {
                var (a, b) = (Points[i - 1], Points[i]);
                if (offset <= b.X) return a.Y + (b.Y - a.Y) * (offset - a.X) / (b.X - a.X);
            }
            return Points[^1].Y;
        }
    }

    public class PackedScene : Resource
    {
        public enum GenEditState { Disabled }

        internal string Path;

        public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class =>
            (T)(object)Scenes.Build(Path, typeof(T));
    }

    public static class ProjectSettings
    {
        public static string GlobalizePath(string path) => System.IO.Path.Combine(AppContext.BaseDirectory, path.Replace("res://", ""));
    }

    public static class GD
    {
        internal static Random Random = new();

        /// <summary>
        /// Only the seed's low 32 bits count, and System.Random gives other numbers than Godot's
        /// generator for the same seed.
        /// </summary>
        public static void Seed(ulong seed) => Random = new Random((int)seed);
        public static double RandRange(double from, double to) => from + Random.NextDouble() * (to - from);
        public static int RandRange(int from, int to) => Random.Next(from, to + 1);
        public static float Randf() => Random.NextSingle();
        public static uint Randi() => (uint)Random.NextInt64(1L << 32);

        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));

        // A scene, a text resource (.tres, read from the game's files), or else a blank texture.
        public static T Load<T>(string path) where T : class => Path.GetExtension(path) switch
        {
            ".tscn" => new PackedScene { Path = path } as T,
            ".tres" => LoadText(path) as T,
            _ => new Texture2D() as T
        };

        /// <summary>
        /// Each call reads and builds the resource anew, whereas Godot by default caches a loaded
        /// resource and returns the same object on later loads.
        /// </summary>
        private static Resource LoadText(string path)
        {
            var curves = new Dictionary<string, Curve>();
            var scriptClass = "";
            object target = null;
            foreach (var line in File.ReadLines(ProjectSettings.GlobalizePath(path)).Select(l => l.Trim()))
            {
                if (line.StartsWith("[gd_resource")) scriptClass = Regex.Match(line, "script_class=\"(\\w+)\"").Groups[1].Value;
                else if (line.StartsWith("[sub_resource")) target = curves[Regex.Match(line, "id=\"(\\w+)\"").Groups[1].Value] = new Curve();
                else if (line == "[resource]") target = Activator.CreateInstance(typeof(GD).Assembly.GetTypes().First(t => t.Name == scriptClass));
                else if (target != null && line.Split(" = ", 2) is [var name, var value]) Set(target, name, value, curves);
            }
            return (Resource)target;
        }

        private static void Set(object target, string name, string value, Dictionary<string, Curve> curves)
        {
            if (target is Curve curve && name == "_data")
            {
                foreach (Match m in Regex.Matches(value, @"Vector2\(([-\d.e]+), ([-\d.e]+)\)"))
                    curve.Points.Add(new Vector2(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)));
                return;
            }
            if (target.GetType().GetField(name) is not { } field) return;
            field.SetValue(target, value switch
            {
                _ when value.StartsWith("SubResource(") => curves[value[13..^2]],
                _ when value.StartsWith('"') => value[1..^1],
                _ when field.FieldType.IsEnum => Enum.ToObject(field.FieldType, int.Parse(value)),
                _ => Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture)
            });
        }
    }
}

namespace Godot.Collections
{
    public class Array<T> : List<T>
    {
        public Array() { }
        public Array(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// deep is ignored and the copy is always shallow; in Godot a deep copy also duplicates
        /// nested arrays and dictionaries.
        /// </summary>
        public Array<T> Duplicate(bool deep = false) => new(this);

        public void Shuffle()
        {
            for (var i = Count - 1; i > 0; i--)
            {
                var j = GD.Random.Next(i + 1);
                (this[i], this[j]) = (this[j], this[i]);
            }
        }
    }
}

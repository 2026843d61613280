using System.Collections.Generic;
using System.Linq;
using AutoPewPew.scenes.enemy;
using AutoPewPew.scenes.ui;
using Godot;
using Godot.Bridge;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Plays the game through the host's commands and looks at what it holds.
internal static class Play
{
    public static List<T> All<T>(this Host host) => host.Tree.Root.Descendants().OfType<T>().ToList();

    /// <summary>
    /// Throws when nothing of the type is in the tree, because First fails on an empty sequence.
    /// </summary>
    public static T One<T>(this Host host) => host.All<T>().First();

    public static void Aim(this Host host, Vector2 at) => host.Run(System.FormattableString.Invariant($"mouse {at.X} {at.Y}"));

    // Aims at the enemy and plays until something is hit.
    public static DamageLabelIndicator ShootAt(this Host host, Enemy enemy)
    {
        host.Aim(enemy.GlobalPosition);
        // Gives up after 100 steps of 0.05 s, which is 5 s of play. One then throws if nothing was
        // hit.
        for (var i = 0; i < 100 && host.All<DamageLabelIndicator>().Count == 0; i++) host.Run("wait 0.05");
        return host.One<DamageLabelIndicator>();
    }
}

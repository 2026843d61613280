// Stand-in for Godot's scene tree (Node, SceneTree, Viewport): lifecycle, frames, pause and deferred work.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class Node
{
    public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always, Disabled }

    public class MethodName
    {
        public static readonly string AddChild = nameof(AddChild);
    }

    public string Name { get; set; } = "";
    public ProcessModeEnum ProcessMode { get; set; }

    internal Node Parent;
    internal readonly List<Node> Children = [];
    internal SceneTree Tree;
    private bool _isReady;

    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _PhysicsProcess(double delta) { }
    public virtual void _Input(InputEvent @event) { }
    public virtual void _UnhandledInput(InputEvent @event) { }
    public virtual void _ExitTree() { }

    public SceneTree GetTree() => Tree;
    public Viewport GetViewport() => Tree?.Root;
    public bool IsInsideTree() => Tree != null;

    public void AddChild(Node node)
    {
        node.Parent = this;
        Children.Add(node);
        if (Tree == null) return;
        node.Enter(Tree);
        node.Ready();
    }

    public void QueueFree() => Tree?.Frees.Add(this);

    public void CallDeferred(string method, params object[] args) =>
        Tree?.Deferred.Add(() => GetType().GetMethod(method).Invoke(this, args));

    /// <summary>
    /// A missing node is created as a new T named after the path's last part and added as a child;
    /// Godot reports an error and returns null.
    /// </summary>
    public T GetNode<T>(string path) where T : class
    {
        if (GetNodeOrNull<T>(path) is { } found) return found;
        var made = Activator.CreateInstance<T>();
        ((Node)(object)made).Name = path.TrimStart('%').Split('/')[^1];
        AddChild((Node)(object)made);
        return made;
    }

    public T GetNodeOrNull<T>(string path) where T : class
    {
        if (path.StartsWith('%')) return FindInScene(path[1..]) as T;
        Node node = this;
        foreach (var name in path.Split('/'))
            node = node?.Children.FirstOrDefault(c => c.Name == name);
        return node as T;
    }

    // A unique name is looked up in this node's own scene: nodes of the game's own classes are scenes of their own.
    private Node FindInScene(string name)
    {
        var queue = new Queue<Node>(Children);
        while (queue.TryDequeue(out var node))
        {
            if (node.Name == name) return node;
            if (!node.IsScene) node.Children.ForEach(queue.Enqueue);
        }
        return null;
    }

    internal bool IsScene => !(GetType().Namespace ?? "").StartsWith("Godot");

    internal List<Node> Descendants()
    {
        var nodes = new List<Node>();
        var stack = new Stack<Node>(Enumerable.Reverse(Children));
        while (stack.TryPop(out var node))
        {
            nodes.Add(node);
            for (var i = node.Children.Count - 1; i >= 0; i--) stack.Push(node.Children[i]);
        }
        return nodes;
    }

    internal bool CanProcess => Mode switch
    {
        ProcessModeEnum.Always => true,
        ProcessModeEnum.Disabled => false,
        ProcessModeEnum.WhenPaused => Tree.Paused,
        _ => !Tree.Paused
    };

    private ProcessModeEnum Mode =>
        ProcessMode == ProcessModeEnum.Inherit && Parent != null ? Parent.Mode : ProcessMode;

    private void Enter(SceneTree tree)
    {
        Tree = tree;
        Children.ToList().ForEach(c => c.Enter(tree));
    }

    private void Ready()
    {
        Children.ToList().ForEach(c => c.Ready());
        if (_isReady) return;
        _isReady = true;
        _Ready();
    }

    internal void Free()
    {
        Parent?.Children.Remove(this);
        Parent = null;
        if (Tree != null) Exit();
    }

    private void Exit()
    {
        Children.ToList().ForEach(c => c.Exit());
        _ExitTree();
        Tree = null;
    }
}

public class Viewport : Node
{
    internal bool InputHandled;

    public void SetInputAsHandled() => InputHandled = true;
}

public class SceneTree
{
    internal const double FrameTime = 1.0 / 60;
    internal static SceneTree Current;

    public Viewport Root { get; } = new() { Name = "root" };
    public bool Paused { get; set; }
    internal bool Quitting;
    internal long Frames;
    internal readonly List<Action> Deferred = [];
    internal readonly List<Node> Frees = [];

    public SceneTree()
    {
        Root.Tree = Current = this;
        Input.Reset();
    }

    /// <summary>
    /// exitCode is ignored, whereas Godot exits the process with it; here only a flag is set, which
    /// Host checks before running further frames.
    /// </summary>
    public void Quit(int exitCode = -1) => Quitting = true;

    /// <summary>
    /// Each frame runs exactly one physics step and one process step, both with a fixed 1/60 s
    /// delta; in Godot the process delta follows real frame time and physics steps per frame vary.
    /// </summary>
    internal void Frame()
    {
        var running = Root.Descendants().Where(n => n.CanProcess).ToList();
        running.ForEach(n => n._PhysicsProcess(FrameTime));
        var bodies = running.OfType<PhysicsBody2D>().Select(Area2D.Circle).ToList();
        var areas = running.OfType<Area2D>().Select(Area2D.Circle).ToList();
        areas.ForEach(a => ((Area2D)a.Node).Scan(a, bodies, areas));
        var camera = running.OfType<Camera2D>().FirstOrDefault();
        running.OfType<VisibleOnScreenNotifier2D>().ToList().ForEach(n => n.Check(camera?.GlobalPosition ?? Vector2.Zero));
        running.OfType<Timer>().ToList().ForEach(t => t.Advance(FrameTime));
        running.OfType<AnimationPlayer>().ToList().ForEach(p => p.Advance(FrameTime));
        running.ForEach(n => n._Process(FrameTime));
        Frames++;
        while (Deferred.Count > 0)
        {
            var calls = Deferred.ToList();
            Deferred.Clear();
            calls.ForEach(call => call());
        }
        var frees = Frees.Distinct().ToList();
        Frees.Clear();
        frees.ForEach(n => n.Free());
    }
}

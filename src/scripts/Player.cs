/*
 * Drives the player character. Each physics frame it reads movement input, slides the body, picks
 * an animation, aims the weapon at the stick direction or the mouse, and pulls overlapping coins
 * toward itself. A timer callback fires bullets through World, and each enemy body entering the
 * detection area costs one health point and moves the state to Hurting or Dying. Coin pickups
 * advance a level threshold and raise OnLevelUp. GetProperty and SetProperty expose upgradeable
 * stats by enum. Once Dying, movement, aiming, shooting, magnet pull and coin counting all stop.
 */
using AutoPewPew.scenes.coin;
using AutoPewPew.scenes.enemy;
using AutoPewPew.scenes.world;
using Godot;
using System;

namespace AutoPewPew.scenes.player
{
    public partial class Player : CharacterBody2D
    {
        /// <summary>
        /// Hurting blocks further damage and the walk/idle switching until Recover sets Moving
        /// again; nothing in this class leaves Dying.
        /// </summary>
        public enum State { Moving, Hurting, Dying }
        private State CurrentState { get; set; } = State.Moving;
        public delegate void Dead();
        public Dead OnDead;
        public delegate void OnLevelUpDelegate();
        public OnLevelUpDelegate OnLevelUp;

        // WASD 输入
        [Export] public float Speed = 50f;

        // 子弹伤害
        [Export] public int DamageMin = 3;
        [Export] public int DamageMax = 5;
        [Export] public int MaxHealth = 10;
        /// <summary>
        /// Filled from MaxHealth in _Ready and refilled whenever MaxHealth is upgraded through
        /// SetProperty.
        /// </summary>
        public int CurrentHealth { get; set; }

        // 发射频率（允许运行时访问）
        private float _fireRate = 2f;
        [Export]
        public float FireRate
        {
            get => _fireRate;
            // Before the node is in the tree only the field changes, and _Ready later starts the
            // timer from it; a non-positive rate is stored but leaves the timer's period
            // unchanged.
            set
            {
                _fireRate = value;
                // 如果节点已经加入场景树，并且 ShootTimer 存在，则立刻更新
                if (IsInsideTree() && ShootTimer != null && value > 0)
                {
                    // The rate is shots per second, so 2 becomes a 0.5 s wait.
                    ShootTimer.WaitTime = 1f / value;
                }
            }
        }

        /// <summary>
        /// Serves both as the magnet radius and as coin pull speed in pixels per second; 20 gives a
        /// 20-unit radius and a 20 px/s pull.
        /// </summary>
        [Export] public float MagnetStrength = 20f;

        // 玩家等级 + 升级阈值
        public int NextLevelRequirement = 5;
        private int _currentLevel = 1;

        // 计数器 + 值
        [Export] public int CoinsCollected = 0;
        /// <summary>
        /// Grows by twice the new level each time: from 5 coins, level 2 adds 6 for a requirement
        /// of 11, then level 3 adds 12 for 23.
        /// </summary>
        private int _levelCostIncrease = 2;

        // 这些需要在 _Input 和 _PhysicsProcess 中共享
        private bool _useStickAim = false;
        /// <summary>
        /// Keeps the last stick direction after release, so aim holds until the stick moves again
        /// or the mouse moves.
        /// </summary>
        private Vector2 _stickAimDirection = Vector2.Right;

        [Export] public World World;

        // 节点绑定
        private AnimationPlayer AnimationPlayer => GetNode<AnimationPlayer>("%AnimationPlayer");
        private Sprite2D BodySprite => GetNode<Sprite2D>("%BodySprite");
        private Sprite2D ShadowSprite => GetNode<Sprite2D>("%ShadowSprite");
        private Node2D WeaponPivot => GetNode<Node2D>("%WeaponPivot");
        private Weapon Weapon => GetNode<Weapon>("%Weapon");
        private Godot.Timer ShootTimer => GetNodeOrNull<Godot.Timer>("%ShootTimer");
        private Node2D BulletSpawn => GetNode<Node2D>("%BulletSpawn");
        private Godot.Area2D MagnetArea => GetNode<Godot.Area2D>("%MagnetArea");
        private CollisionShape2D MagnetSphere => GetNode<CollisionShape2D>("%MagnetSphere");
        private Godot.Area2D EnemyDetectionArea => GetNode<Godot.Area2D>("%EnemyDetectionArea");
        private AudioStreamPlayer CoinAudio => GetNode<AudioStreamPlayer>("%CoinAudio");
        private AudioStreamPlayer HurtAudio => GetNode<AudioStreamPlayer>("%HurtAudio");

        public override void _Ready()
        {
            if (ShootTimer != null)
            {
                if (FireRate > 0) ShootTimer.Start(1f / FireRate);
            }

            ((CircleShape2D)MagnetSphere.Shape).Radius = MagnetStrength;
            EnemyDetectionArea.BodyEntered += OnEnemyDetectionAreaBodyEntered;

            CurrentHealth = MaxHealth;
        }

        public override void _PhysicsProcess(double delta)
        {
            if (CurrentState == State.Dying) return;
            // 移动
            var dir = Input.GetVector("left", "right", "up", "down");
            Velocity = dir * Speed;
            MoveAndSlide();

            // Only Moving picks walk/idle so the hurt animation plays through, though movement
            // still applies while Hurting.
            if (CurrentState == State.Moving)
            {
                AnimationPlayer.Play(dir.LengthSquared() > 0.01f ? "walk" : "idle");
            }

            // 每帧查询摇杆
            var aimDir = Input.GetVector("aim_left", "aim_right", "aim_up", "aim_down");
            // A squared length of 0.01 is a stick magnitude of 0.1, acting as a dead zone.
            if (aimDir.LengthSquared() > 0.01f)
            {
                _useStickAim = true;
                _stickAimDirection = aimDir.Normalized();
            }

            // 瞄准
            if (_useStickAim)
                AimAt(WeaponPivot.GlobalPosition + _stickAimDirection);
            else
                AimAt(GetGlobalMousePosition());

            // 磁性吸金币
            AttractCoins((float)delta);
        }

        public override void _Input(InputEvent @event)
        {
            // 鼠标移动时切回鼠标瞄准
            if (@event is InputEventMouseMotion)
                _useStickAim = false;
        }

        private void AttractCoins(float delta)
        {
            if (CurrentState == State.Dying) return;
            foreach (var area in MagnetArea.GetOverlappingAreas())
            {
                if (area is not Coin coin) continue;
                var dirToPlayer = coin.GlobalPosition.DirectionTo(GlobalPosition);
                coin.Position += dirToPlayer * MagnetStrength * delta;
            }
        }

        public void AddCoins(int amount)
        {
            if (CurrentState == State.Dying) return;
            CoinsCollected += amount;

            // At most one level is gained per call, even if a large amount crosses several
            // thresholds.
            if (CoinsCollected >= NextLevelRequirement)
            {
                _currentLevel++;
                _levelCostIncrease += _currentLevel * 2;
                NextLevelRequirement += _levelCostIncrease;

                OnLevelUp?.Invoke();
            }

            CoinAudio.Play();
        }

        private void AimAt(Vector2 target)
        {
            var dir = WeaponPivot.GlobalPosition.DirectionTo(target);
            // Flipping the Y scale when aiming left keeps the weapon sprite upright once rotation
            // passes 90 degrees.
            WeaponPivot.Scale = dir.X < 0 ? new Vector2(1, -1) : new Vector2(1, 1);
            BodySprite.FlipH = dir.X < 0;
            WeaponPivot.Rotation = dir.Angle();


        }
        /// <summary>
        /// Spawns one bullet at BulletSpawn's global position and rotation, with damage drawn from
        /// DamageMin to DamageMax inclusive, then plays the weapon's shot.
        /// </summary>
        public void OnShootTimer()
        {
            if (CurrentState == State.Dying) return;
            World.SpawnBullet(BulletSpawn.GlobalPosition, BulletSpawn.GlobalRotation, GD.RandRange(DamageMin, DamageMax));
            this.Weapon.Shoot();
        }

        // Player's detection area
        private void OnEnemyDetectionAreaBodyEntered(Node2D body)
        {
            if (body is not Enemy) return;
            // Requiring Moving makes Hurting act as invulnerability until Recover runs.
            if (CurrentState != State.Moving) return;
            CurrentHealth -= 1;
            HurtAudio.Play();
            if (CurrentHealth <= 0)
            {
                CurrentState = State.Dying;
                OnDead?.Invoke();
            }
            else
            {
                CurrentState = State.Hurting;
                AnimationPlayer.Play("hurt");
            }
        }

        /// <summary>
        /// Ends the hurt state and re-enables damage and walk/idle animation.
        /// </summary>
        private void Recover()
        {
            CurrentState = State.Moving;
            AnimationPlayer.Play("walk");
        }
        // 返回某个属性的当前值
        public float GetProperty(resources.UpgradeProperty property)
        {
            // Integer stats widen to float; unlisted enum values return 0.
            return property switch
            {
                resources.UpgradeProperty.MaxHealth => MaxHealth,
                resources.UpgradeProperty.FireRate => FireRate,
                resources.UpgradeProperty.DamageMin => DamageMin,
                resources.UpgradeProperty.DamageMax => DamageMax,
                resources.UpgradeProperty.MagnetStrength => MagnetStrength,
                resources.UpgradeProperty.Speed => Speed,
                _ => 0f
            };
        }

        public void SetProperty(resources.UpgradeProperty property, IComparable newValue)
        {
            switch (property)
            {
                case resources.UpgradeProperty.MaxHealth:
                    // Convert.ToInt32 rounds fractional upgrades to the nearest integer, with ties
                    // going to the even value, so 10.5 gives 10.
                    MaxHealth = Convert.ToInt32(newValue);
                    CurrentHealth = MaxHealth;
                    break;
                case resources.UpgradeProperty.FireRate:
                    // Assigns through the property so the running shoot timer is re-timed
                    // immediately.
                    FireRate = Convert.ToSingle(newValue);
                    break;
                case resources.UpgradeProperty.DamageMin:
                    DamageMin = Convert.ToInt32(newValue);
                    break;
                case resources.UpgradeProperty.DamageMax:
                    DamageMax = Convert.ToInt32(newValue);
                    break;
                case resources.UpgradeProperty.MagnetStrength:
                    MagnetStrength = Convert.ToSingle(newValue);
                    ((CircleShape2D)MagnetSphere.Shape).Radius = MagnetStrength;
                    break;
                case resources.UpgradeProperty.Speed:
                    Speed = Convert.ToSingle(newValue);
                    break;
            }
        }
    }
}

/*
 * Asteroids are physics spheres whose HP picks a random size and mass. Hitting another asteroid
 * may cost HP, and hitting a ship damages the ship. Damage lowers HP one point at a time. At the
 * last point the asteroid may drop a random powerup and then disposes itself. Setting HP goes
 * through Scale, which resizes the sphere shape and marks the cached world matrix for rebuilding.
 */
using System;
using System.Collections.Generic;

using BEPUphysics.CollisionShapes.ConvexShapes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using asteroids.game;
using asteroids.game.powerups;

namespace asteroids.game
{
    public class Asteroid : PhysicsObject
    {
        private static Random random = new Random();
        private SphereShape shape = new SphereShape(0.925f);

        private int hp;

        public int HP
        {
            get
            {
                return hp;
            }
            protected set
            {
                hp = value;
                // Random.Next excludes its upper bound. For hp = 2 this draws 500..549, so f is
                // 5.00..5.49 and Mass is 10000..10980. For hp = 1, f is 3.00..3.49, so larger HP
                // always means a bigger, heavier rock.
                float f = random.Next(100 + (hp * 200), 150 + (hp * 200)) * 0.01f;
                Scale = new Vector3(f, f, f);
                Mass = 2000 * f;
            }
        }

        private Vector3 Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
                matrixDirty = true;
                // The collision radius follows the mean of the three scale components. For a
                // uniform f of 3.2 the radius is 0.925 × 3.2 = 2.96, which keeps the sphere sized
                // to the scaled model.
                shape.Radius = 0.925f * (scale.X + scale.Y + scale.Z) / 3;
            }
        }

        private Model model;

        public Asteroid(AsteroidsGame game, Vector3 initialPos, int initialHP)
            : base(game)
        {
            // set the shape to the physics engine
            SetShape(shape, 200);

            // Each axis spins at a random rate from 0 up to the given bound, so no axis ever spins
            // negatively.
            AngularVelocity = new Vector3((float)random.NextDouble() * 0.65f, (float)random.NextDouble() * 0.75f, (float)random.NextDouble() * 0.55f);
            Position = initialPos;

            Rotation = Quaternion.CreateFromYawPitchRoll(
                (float)random.NextDouble() * (float)(2 * Math.PI),
                (float)random.NextDouble() * (float)(2 * Math.PI),
                (float)random.NextDouble() * (float)(2 * Math.PI)
                );

            // Each velocity component is -20.0..19.9 in steps of 0.1.
            LinearVelocity = new Vector3(random.Next(-200, 200) * 0.1f, random.Next(-200, 200) * 0.1f, random.Next(-200, 200) * 0.1f);

            // HP must be set after SetShape, because the Mass setter does nothing while there is
            // no physics body yet.
            HP = initialHP;
        }

        public override void LoadContent()
        {
            String[] asteroids = new String[] {"asteroid","asteroid2"};
            // Each asteroid picks one of the two models at random when its content loads.
            this.model = Game.Content.Load<Model>("asteroids/" + asteroids[random.Next(0,asteroids.Length)]);
        }

        public override void Draw(GameTime time)
        {
            base.Draw(time);
            Util.DrawModel(model, WorldMatrix, Game.Camera);
        }

        protected override void OnCollision(Entity other)
        {
            // Only asteroid-on-asteroid contact rolls for self-damage. A ship hit damages only the
            // ship here, not this asteroid.
            if (other is Asteroid && random.NextDouble() < Game.Options.AsteroidDamagedOnCollisionProb)
                Damage();

            if (other is Ship)
                (other as Ship).Damage();
        }

        public void Damage()
        {
            // A destroyed asteroid takes no more hits while its removal is pending.
            if (IsDisposed)
                return;
            // Damage never lowers HP to zero: at HP 1 the asteroid is disposed instead.
            if (HP == 1)
            {
                if (random.NextDouble() < Game.Options.SpawnPowerupFromAsteroidChance)
                    SpawnRandomPowerup(Position);
                Dispose();
            }
            else
            {
                HP--;
            }
        }

        private void SpawnRandomPowerup(Vector3 pos)
        {
            List<Func<Powerup>> funcs = new List<Func<Powerup>>();
            funcs.Add(() => new ExtraLifePowerup(Game));
            funcs.Add(() => new MachinegunPowerup(Game));

            Powerup p = funcs[random.Next(funcs.Count)].Invoke();
            // The powerup is placed at this asteroid's current position, and no reference to it is
            // kept here.
            p.Position = Position;
        }
    }
}

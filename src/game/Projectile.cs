/*
 * Projectiles are small capsule bodies. On their first collision they damage an asteroid or ship
 * they hit, spawn explosion particles and play an explosion sound picked at load, then go
 * inactive. While inactive they fade out over FADE_OUT_TIME seconds and dispose themselves once
 * that time has passed.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using BEPUphysics.CollisionShapes.ConvexShapes;

namespace asteroids.game
{
    class Projectile : PhysicsObject
    {
        private Model model;
        private SoundEffectInstance explosionSound;
        private bool active = true;
        private TimeSpan inactiveTime = TimeSpan.Zero;

        private static readonly float FADE_OUT_TIME = 1f;

        public Projectile(AsteroidsGame game)
            : base(game)
        {
            SetShape(new CapsuleShape(0.1f, 0.75f), 50);
        }

        public override void LoadContent()
        {
            this.model = Game.Content.Load<Model>("ship/missile");
            String[] exploding = new String[] { "mediumExplode1", "mediumExplode3", "mediumExplode4" };
            this.explosionSound = Game.Content.Load<SoundEffect>("sounds/" + exploding[new Random().Next(0, exploding.Length)]).CreateInstance();
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            if (!active)
            {
                // The fade timer counts only while inactive, so a projectile that never hits
                // anything never disposes itself here.
                inactiveTime = inactiveTime + time.ElapsedGameTime;

                if (inactiveTime > TimeSpan.FromSeconds(FADE_OUT_TIME))
                    Dispose();
            }
        }

        public override void Draw(GameTime time)
        {
            base.Draw(time);

            // Alpha is 1 while active, because inactiveTime is zero, and then falls linearly, e.g.
            // 0.6 after 0.4 s inactive. It is clamped at 0 once the fade time has passed.
            float alpha = Math.Max(0, FADE_OUT_TIME - (float)inactiveTime.TotalSeconds);
            Util.DrawModel(model, WorldMatrix, Game.Camera, alpha, true);
        }

        protected override void OnCollision(Entity other)
        {
            // The physics body stays in the world after the hit, so later contacts during the fade
            // must not damage or explode again.
            if (!active)
                return;

            if (other is Asteroid)
                (other as Asteroid).Damage();
            if (other is Ship)
                (other as Ship).Damage();

            Explode();
            active = false;
        }

        protected void Explode()
        {
            ExplosionParticleGenerator.SpawnParticles(Game, Position);
            explosionSound.Play();
        }
    }
}

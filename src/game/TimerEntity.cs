/*
 * An entity that adds game time on each update and, once the elapsed time reaches the delay, runs
 * its callback and disposes itself. Expire can also be called early. The IsDisposed checks stop
 * the callback from running a second time before the manager removes the timer.
 */
using Microsoft.Xna.Framework;
using System;

namespace asteroids.game
{
    class TimerEntity : Entity
    {
        public delegate void TimerExpiredDelegate();
        private readonly TimeSpan targetTime;
        private TimeSpan timeElapsed;
        private TimerExpiredDelegate expiredDelegate;

        public TimerEntity(AsteroidsGame game, TimeSpan delay, TimerExpiredDelegate f) : base (game){
            targetTime = delay;
            expiredDelegate += f;
        }

        public override void Update(GameTime time)
        {
            if (IsDisposed)
                return;

            timeElapsed = timeElapsed + time.ElapsedGameTime;
            // A zero or negative delay fires on the first Update after the timer is added.
            if (timeElapsed >= targetTime)
                Expire();
        }

        public void Expire()
        {
            if (IsDisposed)
                return;

            expiredDelegate.Invoke();
            Dispose();
        }
    }
}

/*
 * Records the time of each counted use and tries to earn the Camerahog achievement once 20 uses
 * fall within 20 seconds.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using WelteVik.Generated;
using WelteVikCore.Core;

namespace BirdGame.Items
{
    public class AchievementIncrementor
    {
        private readonly Queue<long> _usages = new Queue<long>();

        public void AddUsageForAchievement(GameCoreState coreState)
        {
            var now = TimeUtilities.TimeNowMilliseconds();
            _usages.Enqueue(now);
            const int maxUses = 20;
            const int timeLimitForIncrement = 20000;
            // The queue holds only the 20 newest timestamps, so the window always slides forward.
            // For example, with the first at 0 ms and the last at 19,500 ms it earns the
            // achievement, but at 20,000 ms it does not.
            while (_usages.Count > maxUses)
            {
                _usages.Dequeue();
            }

            if (_usages.Count >= maxUses)
            {
                var first = _usages.First();
                var last = _usages.Last();
                if (last - first < timeLimitForIncrement)
                {
                    coreState.Achievements.TryEarn(AchievementEnum.Camerahog);
                }
            }
        }
    }
}

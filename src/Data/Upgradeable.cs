/*
 * Tracks a level and the experience toward the next level, where the cost of each level is a
 * quadratic in the level. AddExp moves experience and level together, while SetLevel jumps to a
 * level and zeroes experience. Writes through Level are clamped to the range 1..MaxLevel.
 */
using System;
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// 可升級物件的定義
    /// </summary>
    public abstract class Upgradeable : IUpgradable
    {
        /// <summary>
        /// MAX = 100
        /// </summary>
        public int MaxLevel { get; protected set; } = 100;

        /// <summary>
        /// The full constructor writes this directly, which skips the clamp that the Level setter
        /// applies.
        /// </summary>
        protected int _level = 1;

        public virtual int expPow2 { get; protected set; } = 1;
        public virtual int expPow1 { get; protected set; } = 5;
        public virtual int expPow0 { get; protected set; } = 50;

        public Upgradeable()
        {
        }

        public Upgradeable(int currentlevel, int currentExp, int maxlevel, int pow2, int pow1, int pow0)
        {
            Exp = currentExp;
            _level = currentlevel;
            MaxLevel = maxlevel;
            expPow1 = pow1;
            expPow2 = pow2;
            expPow0 = pow0;
        }

        /// <summary>
        /// 經驗
        /// </summary>
        public int Exp { get; set; }
        /// <summary>
        /// 距離升級最大經驗
        /// </summary>
        public int MaxExp
        {
            get => GetMaxExpByLevel(_level);
        }

        /// <summary>
        /// 等级
        /// </summary>
        public int Level
        {
            get => _level;
            set => _level = UnityEngine.Mathf.Clamp(value, 1, MaxLevel);
        }

        public virtual int GetMaxExpByLevel(int level)
        {
            int _maxExp = 0;
            if (level > 0 && level <= MaxLevel)
            {
                // The cost is expPow2·L² + expPow1·L + expPow0. With the defaults, level 1 needs
                // 1+5+50 = 56 and level 2 needs 4+10+50 = 64, and levels outside 1..MaxLevel cost
                // 0.
                _maxExp = (int)(expPow2 * Math.Pow(level, 2) + expPow1 * level + expPow0);
            }
            return _maxExp;
        }

        /// <summary>
        /// 只加經驗，經驗足夠時升級，經驗為負時降級
        /// 不會處理升級後要做什慛事情
        /// </summary>
        /// <param name="count"></param>
        public void AddExp(int count)
        {
            int _nextExp = Exp + count;
            if (_nextExp < MaxExp && _nextExp >= 0)
            {
                //只有加經驗，沒有升級
                Exp = _nextExp;
                return;
            }
            /// 升級
            if (_nextExp >= MaxExp)
            {
                // Each pass spends one level's cost. For example, at level 1 with 50 exp, adding
                // 20 gives 70, spends 56 to reach level 2 and keeps 14, which is below level 2's
                // 64. At MaxLevel the clamp holds the level while the loop keeps spending.
                while (_nextExp >= MaxExp)
                {
                    _nextExp -= MaxExp;
                    ++Level;
                }
                Exp = _nextExp;
                return;
            }

            //下降
            if (_nextExp < 0)
            {
                // Borrows from the level below. At level 2 with 10 exp, adding -20 gives -10,
                // drops to level 1 and leaves 56 - 10 = 46. At level 1 the deficit is discarded
                // and exp becomes 0.
                while (_nextExp < 0)
                {
                    if (Level > 1)
                    {
                        Level--;
                        _nextExp = MaxExp + _nextExp;
                    }
                    else
                    {
                        Level = 1;
                        _nextExp = 0;
                    }
                }
                Exp = _nextExp;
            }
        }

        /// <summary>
        /// 只改等級、強制變成指定等級，清除經驗
        /// 不會處理降級後要做什慛事情
        /// </summary>
        public void SetLevel(int level)
        {
            Level = level;
            Exp = 0;
        }
    }
}

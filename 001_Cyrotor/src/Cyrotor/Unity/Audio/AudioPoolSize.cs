/*
 * Stores a memory pool size as a number plus a unit, so it can be edited in bytes, kilobytes or
 * megabytes. It converts back to a byte count through ComputePoolSize and through the int and uint
 * conversions.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    [Serializable]
    public struct AudioPoolSize
    {
        public enum Unit

        {
            Byte,
            KiloByte,
            MegaByte,
        }

        [SerializeField]
        private int poolSize;
        [SerializeField]
        private Unit sizeUnit;

        /// <summary>
        /// Picks the largest unit that divides the size exactly. For example, 2097152 becomes 2 MB,
        /// while 1572864 becomes 1536 KB because 1536 is not a multiple of 1024. Sizes like 1500, 0
        /// or any negative value stay in bytes.
        /// </summary>
        public AudioPoolSize(int poolSize)
        {
            // best unit selection
            if ((poolSize / 1024 > 0) && (poolSize % 1024 == 0))
            {
                int pre = (poolSize / 1024);
                if ((pre / 1024 > 0) && ((pre % 1024) == 0))
                {
                    int post = pre / 1024;
                    this.sizeUnit = Unit.MegaByte;
                    this.poolSize = post;
                }
                else
                {
                    this.poolSize = pre;
                    this.sizeUnit = Unit.KiloByte;
                }
            }
            else
            {
                this.poolSize = poolSize;
                this.sizeUnit = Unit.Byte;
            }
        }

        public AudioPoolSize(int poolSize, Unit sizeUnit)
        {
            this.poolSize = poolSize;
            this.sizeUnit = sizeUnit;
        }

        public static implicit operator AudioPoolSize(int poolSize)
        {
            return new AudioPoolSize(poolSize);
        }

        public static implicit operator int(AudioPoolSize audioPoolSize)
        {
            return (int)audioPoolSize.ComputePoolSize();
        }

        public static explicit operator uint(AudioPoolSize audioPoolSize)
        {
            return audioPoolSize.ComputePoolSize();
        }

        /// <summary>
        /// Multiplies back by 1024 for each unit step; for example, 3 KB gives 3072.
        /// </summary>
        public uint ComputePoolSize()
        {
            switch (this.sizeUnit)
            {
                case Unit.MegaByte:
                    return (uint)(this.poolSize * 1024 * 1024);
                case Unit.KiloByte:
                    return (uint)(this.poolSize * 1024);
                case Unit.Byte:
                    return (uint)this.poolSize;
                // An unknown unit value is treated as bytes after a warning.
                default:
                    Diagnostics.LogWarning("Unknown size unit.");
                    return (uint)this.poolSize;
            }
        }
    }
}

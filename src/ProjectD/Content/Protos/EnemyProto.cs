/*
 * Describes one enemy by pairing a category with a skin for visuals and a stat block. Both can be
 * set together through MakeEnemyProto or SetEnemyInfo, or swapped separately later. The read-only
 * properties forward to the skin or the stats and fall back to defaults when either is unset. Its
 * fields carry no mapping attributes, so it is assembled in code rather than mapped.
 */
using UnityEngine;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Protos
{
    [Mappable]
	public class EnemyProto
	{
        public string EnemyCategory = string.Empty;

        /// <summary>
        /// Either may stay null; every property checks before reading.
        /// </summary>
        EnemySkin _skin;
        EnemyStat _stat;

        public static EnemyProto MakeEnemyProto(string category, EnemySkin skin, EnemyStat stat)
        {
            EnemyProto proto = new EnemyProto()
            {
                EnemyCategory = category,
                _skin = skin,
                _stat = stat
            };
            return proto;
        }

        public void SetEnemyInfo(EnemySkin skin, EnemyStat stat)
        {
            _skin = skin;
            _stat = stat;
        }

        public void SetEnemySkin(EnemySkin skin)
        {
            _skin = skin;
        }

        public void SetEnemyStat(EnemyStat stat)
        {
            _stat = stat;
        }

        /// <summary>
        /// Without a skin, strings fall back to empty and the scale to Vector3.one, so the body
        /// keeps unit size.
        /// </summary>
        public string SpinePath
        {
            get
            {
                return (_skin != null) ? _skin.SpinePath : string.Empty;
            }
        }

        public string AniPrefix
        {
            get
            {
                return (_skin != null) ? _skin.AniPrefix : string.Empty;
            }
        }

        public Vector3 BodyScale
        {
            get
            {
                return (_skin != null) ? _skin.BodyScale : Vector3.one;
            }
        }

        public string IconFileName
        {
            get
            {
                return (_skin != null) ? _skin.IconFileName : string.Empty;
            }
        }

        /// <summary>
        /// Without stats every value reads as zero, including Exp, whose EnemyStat field otherwise
        /// starts at 100.
        /// </summary>
        public float MaxHp
        {
            get
            {
                return (_stat != null) ? _stat.MaxHp : 0.0f;
            }
        }

        public float MovingSpeed
        {
            get
            {
                return (_stat != null) ? _stat.MovingSpeed : 0.0f;
            }
        }

        public float Exp
        {
            get
            {
                return (_stat != null) ? _stat.Exp : 0.0f;
            }
        }

        public int DropMoney
        {
            get
            {
                return (_stat != null) ? _stat.DropMoney : 0;
            }
        }

        public int Score
        {
            get
            {
                return (_stat != null) ? _stat.Score : 0;
            }
        }
    }
}

/*
 * Holds a character's mapped remaining HP and charged-SP array for parallel expeditions; the
 * character is available only while remaining HP is above zero.
 */
using UnityEngine;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class ParallelExpeditionChar
    {
        [MappingField("remain_hp", MappingFieldOption.Optional)] 
        private float _remainHp;
        public float RemainHp => _remainHp;

        public bool Available => _remainHp > 0;
        
        
        [MappingField("charged_sp", MappingFieldOption.Optional)]
        private int[] _chargedSpArr;
        public int[] ChargedSpArr => _chargedSpArr;
    }  
}

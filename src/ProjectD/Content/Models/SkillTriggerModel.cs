using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Models
{
    /// <summary>
    /// 발동 조건 모델
    /// </summary>
    public class SkillTriggerModel : Document
    {
        public SkillTriggerModel() { }
    }
}

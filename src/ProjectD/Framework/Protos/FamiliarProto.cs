/*
 * Declares an empty class with only a parameterless constructor; FamiliarModel exposes a field of
 * this type through its FamiliarProto property.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Protos
{
    public class FamiliarProto
    {
        public FamiliarProto()
        {
        }
    }
}

/*
 * Represents a dropped item actor. Binding a DropProto puts it in the DROPING state. MakeObjectID
 * builds IDs of the form "<DropID>.<n>" from a counter shared by every DropModel. Without a proto,
 * DropID falls back to its default string.
 */
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    [ObjectMapper.Mappable]
    public class DropModel : ActorModel
    {
        public bool ShowAmountBalloon;

        public void BindDropProto(DropProto dropProto)
        {
            DropProto = dropProto;
            StateID = DropState.DROPING;
        }

        public DropProto DropProto { get; private set; }
        public int DropAmount { get; private set; }

        private static int _newClientObjectID = 1;

        public void MakeObjectID()
        {
            int cid = _newClientObjectID;
            _newClientObjectID++;

            _objectID = string.Format("{0}.{1}", DropID, cid);
        }

        public void SetAmount(int amount)
        {
            DropAmount = amount;
        }

        public string DropID { get { return (DropProto == null) ? "DROP0000" : DropProto.DropID; } }
    }
}

/*
 * Defines mapped table types for runner faces: each entry needs a face type and a duration, and
 * the table maps face ids to entries filled from the required faces field.
 */
using Telreto;
using Telreto.ObjectMapper;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Tables
{
	#region RunnerFace

	[Mappable]
	public class RunnerFace
	{
		[MappingField("face_type", MappingFieldOption.Required)]
		public RunnerFaceType FaceType;

		[MappingField("duration", MappingFieldOption.Required)]
		public float duration;
	}

	#endregion

	#region RunnerFaceTable

	[Mappable]
	public class RunnerFaceTable
	{
		[MappingField("faces", MappingFieldOption.Required)]
		private System.Collections.Generic.Dictionary<string, RunnerFace> _idToFace;

		#region Methods

		public RunnerFace GetFace(string faceId)
		{
			// Returns null when the table has no dictionary or the id is absent.
			if (null != _idToFace && true == _idToFace.ContainsKey(faceId))
			{
				return _idToFace[faceId];
			}
			return null;
		}

		#endregion
	}

	#endregion

}
